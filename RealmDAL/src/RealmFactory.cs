/*
 * Maps each model type to the Realm configuration for its database file and holds the shared
 * encryption key. Related profile types are grouped into one file. Callers such as the repository
 * pass the model type they store and open a Realm with the returned configuration. Each call
 * builds a new configuration object.
 */
using System;
using Realms;

namespace RealmDAL {
    public class RealmFactory {
        /// <summary>
        /// Compares the exact runtime type, so a subclass of a listed model, or an interface, falls
        /// through every branch and the method returns null.
        /// </summary>
        public static RealmConfiguration GetConfiguration (Type type)
        {
            RealmConfiguration config = null;

            if (type == typeof(Models.RealmProperty))
            {
                // Properties live in their own file without encryption; the empty
                // MigrationCallback does nothing beyond Realm's own handling when the schema
                // version changes.
                config = new RealmConfiguration ("properties.realm") {
                    SchemaVersion = 1,
                    EncryptionKey = null,
                    ObjectClasses = new [] {
                        typeof(Models.RealmProperty)
                    },
                    MigrationCallback = (m, n) => { }
                };
            }
            else if (type == typeof(Models.Profile.RealmBoatProfile) || type == typeof(Models.Profile.RealmEngineInfo) ||
                type == typeof(Models.Profile.RealmProfileSession) || type == typeof(Models.Profile.RealmRuntimeBand))
            {
                // All four profile-related types share profiles.realm, so asking for any one of
                // them yields the same path, schema version and class list.
                config = new RealmConfiguration ("profiles.realm") {
                    SchemaVersion = 7,
                    EncryptionKey = EncryptionKey,
                    ObjectClasses = new [] {
                        typeof(Models.Profile.RealmBoatProfile), typeof(Models.Profile.RealmEngineInfo), typeof(Models.Profile.RealmProfileSession),
                        typeof(Models.Profile.RealmRuntimeBand),
                    },
                    MigrationCallback = (m, n) => { }
                };
            }
            else if (type == typeof(Models.Profile.RealmModuleData))
            {
                config = new RealmConfiguration("subprofile.realm") {
                    SchemaVersion = 1,
                    EncryptionKey = RealmFactory.EncryptionKey,
                    ObjectClasses = new [] {
                        typeof(Models.Profile.RealmModuleData)
                    },
                    MigrationCallback = (m, n) => { }
                };
            }
            else if(type == typeof(Models.ConnectedModules.RealmDeviceInfo))
            {
                config = new RealmConfiguration("connectedmodules.realm") {
                    SchemaVersion = 1,
                    EncryptionKey = EncryptionKey,
                    ObjectClasses = new [] {
                        typeof(Models.ConnectedModules.RealmDeviceInfo)
                    },
                    MigrationCallback = (m, n) => { }
                };
            }
            else if(type == typeof(Models.Faults.RealmFault))
            {
                // Unlike the branches above, the fault and maintenance configurations set no
                // MigrationCallback.
                config = new RealmConfiguration("fault.realm") {
                    SchemaVersion = 3,
                    EncryptionKey = EncryptionKey,
                    ObjectClasses = new [] {
                        typeof(Models.Faults.RealmFault)
                    }
                };
            }
            else if(type == typeof(Models.Maintenance.RealmMaintenanceRecord))
            {
                config = new RealmConfiguration("maintenance.realm") {
                    SchemaVersion = 11,
                    EncryptionKey = EncryptionKey,
                    ObjectClasses = new [] {
                        typeof(Models.Maintenance.RealmMaintenanceRecord)
                    }
                };
            }

            // Null here means the type has no known file.
            return config;
        }

        /// <summary>
        /// Static and shared by every file except properties.realm, which sets EncryptionKey to
        /// null and so stays unencrypted.
        /// </summary>
        public static byte[] EncryptionKey = Convert.FromBase64String("ReplaceWithBase64EncodedEncryptionKeyReplaceWithBase64EncodedEncryptionKeyPlaceholderA==");
    }
}
