/*
 * Persistent string key-value settings with a process-wide in-memory cache in front of them. Each
 * static method opens its own realm instance from the configuration for this type, disposes it
 * when done, and keeps CachedProperties in step with what it writes or removes. Reads go to the
 * cache first and fall back to a primary-key lookup; writes update an existing record in place or
 * add a new one.
 */
using System.Collections.Generic;
using Realms;


namespace RealmDAL.Models
{
    [Explicit()]
    public class RealmProperty: RealmObject
    {
        [PrimaryKey()]
		[Preserve()]
        public string Key
        {
            get;
            set;
        }

        [Preserve()]
        public string Value
        {
            get;
            set;
        }

        //cache to improve performance
        static Dictionary<string, string> CachedProperties = new Dictionary<string, string>();

        public static string GetProperty(string propertyKey)
        {
            // Dictionary.ContainsKey throws ArgumentNullException on a null key, so a null key
            // fails here before the database is touched.
            if (CachedProperties.ContainsKey(propertyKey))
                return CachedProperties[propertyKey];

            using (var db = Realm.GetInstance(RealmFactory.GetConfiguration(typeof(RealmProperty))))
            {
                var property = db.Find<RealmProperty>(propertyKey);

                // A key that is absent is not cached, so each later lookup for it opens the
                // database again; a stored null Value is cached and returned like any other value.
                if (property != null)
                {
                    CachedProperties.Add(propertyKey, property.Value);
                    return property.Value;
                }
            }

            return null;
        }

        public static void SetProperty(string propertyKey, string value)
        {
            using (var realm = Realm.GetInstance(RealmFactory.GetConfiguration(typeof(RealmProperty))))
            {
                var realmEntity = realm.Find<RealmProperty>(propertyKey);

                if (realmEntity != null)
                {
                    realm.Write(() =>
                    {
                        realmEntity.Value = value;
                    });
                }
                else
                {
                    realm.Write(() =>
                    {
                        realm.Add<RealmProperty>(new RealmProperty { Key = propertyKey, Value = value });
                    });
                }
            }

            // The cache is updated only after the using block has completed, so a write that
            // throws leaves the cached value unchanged.
            if (CachedProperties.ContainsKey(propertyKey))
                CachedProperties[propertyKey] = value;
            else
                CachedProperties.Add(propertyKey, value);
        }

        public static void SetMultipleProperties(Dictionary<string, string> properties)
        {
            using (var realm = Realm.GetInstance(RealmFactory.GetConfiguration(typeof(RealmProperty))))
            {
                // Each entry gets its own write transaction and its own cache update, so if one
                // entry fails, the entries before it stay written and cached.
                foreach (var property in properties)
                {
                    var realmEntity = realm.Find<RealmProperty>(property.Key);

                    if (realmEntity != null)
                    {
                        realm.Write(() =>
                        {
                            realmEntity.Value = property.Value;
                        });
                    }
                    else
                    {
                        realm.Write(() =>
                        {
                            realm.Add<RealmProperty>(new RealmProperty { Key = property.Key, Value = property.Value });
                        });
                    }

                    if (CachedProperties.ContainsKey(property.Key))
                        CachedProperties[property.Key] = property.Value;
                    else
                        CachedProperties.Add(property.Key, property.Value);
                }
            }
        }

        public static void RemoveProperty(string propertyKey)
        {
            // The cache entry is dropped first; a key missing from either the cache or the
            // database is simply skipped there.
            if (CachedProperties.ContainsKey(propertyKey))
                CachedProperties.Remove(propertyKey);

            using (var db = Realm.GetInstance(RealmFactory.GetConfiguration(typeof(RealmProperty))))
            {
                var property = db.Find<RealmProperty>(propertyKey);

                if (property != null)
                {
                    db.Write(() =>
                    {
                        db.Remove(property);
                    });
                }
            }
        }
    }
}
