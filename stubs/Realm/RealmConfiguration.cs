// Stands in for Realm's Realms.RealmConfiguration and Migration: which file a Realm opens.
// A relative path lies in the personal folder, as on the phone (created on the first write).
// Schema version, key and migration are kept but not used: the stand-in stores plain JSON.
using System;
using System.IO;

namespace Realms
{
    public class RealmConfiguration
    {
        public delegate void MigrationCallbackDelegate(Migration migration, ulong oldSchemaVersion);

        public RealmConfiguration(string optionalPath = null)
        {
            DatabasePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.DoNotVerify), optionalPath ?? "default.realm");
        }

        public string DatabasePath { get; }

        public ulong SchemaVersion { get; set; }

        public byte[] EncryptionKey { get; set; }

        public Type[] ObjectClasses { get; set; }

        public MigrationCallbackDelegate MigrationCallback { get; set; }
    }

    public class Migration
    {
    }
}
