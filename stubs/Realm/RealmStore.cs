// Part of the Realm stand-in (no Realm type of its own): the objects of one database file, kept
// once per process and saved to the file as JSON, one array per model type. A list of objects is
// saved as their primary keys.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace Realms
{
    internal class RealmStore
    {
        private static readonly Dictionary<string, RealmStore> Stores = new Dictionary<string, RealmStore>();
        private static readonly ConcurrentDictionary<Type, PropertyInfo> KeyProperties = new ConcurrentDictionary<Type, PropertyInfo>();
        private static readonly ConcurrentDictionary<Type, FieldInfo[]> ListFieldsByType = new ConcurrentDictionary<Type, FieldInfo[]>();
        private static readonly JsonSerializer Serializer = JsonSerializer.Create(new JsonSerializerSettings { ContractResolver = new StoredPropertiesResolver() });

        private readonly string _path;
        private readonly Dictionary<Type, Dictionary<string, RealmObject>> _tables = new Dictionary<Type, Dictionary<string, RealmObject>>();
        private bool _loaded;

        private RealmStore(string path)
        {
            _path = path;
        }

        internal static RealmStore Open(string path, Realm realm)
        {
            RealmStore store;
            lock (Stores)
            {
                if (!Stores.TryGetValue(path, out store))
                {
                    Stores[path] = store = new RealmStore(path);
                }
            }

            // Objects built while loading may open this file again (RealmRuntimeBand does): the lock
            // lets that thread back in and keeps others out until the file is read.
            lock (store)
            {
                if (!store._loaded)
                {
                    store._loaded = true;
                    store.Load(realm);
                }
            }

            return store;
        }

        internal Dictionary<string, RealmObject> Table(Type type)
        {
            if (!_tables.TryGetValue(type, out var table))
            {
                _tables[type] = table = new Dictionary<string, RealmObject>();
            }

            return table;
        }

        internal static string KeyOf(RealmObject obj)
        {
            var property = KeyProperties.GetOrAdd(obj.GetType(), t => t.GetProperties().First(p => p.IsDefined(typeof(PrimaryKeyAttribute), true)));
            return property.GetValue(obj)?.ToString();
        }

        /// <summary>
        /// The fields behind the type's lists of stored objects.
        /// </summary>
        internal static FieldInfo[] ListFields(Type type)
        {
            return ListFieldsByType.GetOrAdd(type, t => t.GetFields(BindingFlags.Instance | BindingFlags.NonPublic)
                .Where(f => f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(IList<>)
                    && typeof(RealmObject).IsAssignableFrom(f.FieldType.GetGenericArguments()[0]))
                .ToArray());
        }

        private static string ListName(FieldInfo field)
        {
            // "<RuntimeBands>k__BackingField" is saved as "RuntimeBands".
            return field.Name.StartsWith("<") ? field.Name.Substring(1, field.Name.IndexOf('>') - 1) : field.Name;
        }

        /// <summary>
        /// Takes removed objects out of every list that holds them; a null key means all of the type.
        /// </summary>
        internal void Unlink(Type type, string key)
        {
            foreach (var table in _tables)
            {
                foreach (var field in ListFields(table.Key).Where(f => f.FieldType.GetGenericArguments()[0] == type))
                {
                    foreach (var owner in table.Value.Values)
                    {
                        var list = (IList)field.GetValue(owner);
                        for (int i = list.Count - 1; i >= 0; i--)
                        {
                            if (key == null || KeyOf((RealmObject)list[i]) == key)
                            {
                                list.RemoveAt(i);
                            }
                        }
                    }
                }
            }
        }

        internal void Save()
        {
            lock (this)
            {
                var root = new JObject();
                foreach (var table in _tables)
                {
                    var rows = new JArray();
                    foreach (var obj in table.Value.Values)
                    {
                        var row = JObject.FromObject(obj, Serializer);
                        foreach (var field in ListFields(table.Key))
                        {
                            row[ListName(field)] = new JArray(((IEnumerable)field.GetValue(obj)).Cast<RealmObject>().Select(KeyOf));
                        }

                        rows.Add(row);
                    }

                    root[table.Key.FullName + ", " + table.Key.Assembly.GetName().Name] = rows;
                }

                Directory.CreateDirectory(Path.GetDirectoryName(_path));
                File.WriteAllText(_path, root.ToString());
            }
        }

        private void Load(Realm realm)
        {
            if (!File.Exists(_path))
            {
                return;
            }

            JObject root;
            using (var reader = new JsonTextReader(new StringReader(File.ReadAllText(_path))) { DateParseHandling = DateParseHandling.None })
            {
                root = JObject.Load(reader);
            }

            var rows = new List<KeyValuePair<RealmObject, JObject>>();
            foreach (var table in root.Properties())
            {
                var type = Type.GetType(table.Name, true);
                foreach (JObject row in table.Value)
                {
                    var obj = (RealmObject)row.ToObject(type, Serializer);
                    obj.Realm = realm;
                    Table(type)[KeyOf(obj)] = obj;
                    rows.Add(new KeyValuePair<RealmObject, JObject>(obj, row));
                }
            }

            // Lists are filled once every table is read, since they may name objects of a later one.
            foreach (var row in rows)
            {
                foreach (var field in ListFields(row.Key.GetType()))
                {
                    var list = (IList)field.GetValue(row.Key);
                    var targets = Table(field.FieldType.GetGenericArguments()[0]);
                    foreach (var key in row.Value[ListName(field)] ?? new JArray())
                    {
                        if (targets.TryGetValue((string)key, out var item))
                        {
                            list.Add(item);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Saves only properties with a public getter and setter, so computed getters (which query
        /// other objects) and Realm/IsManaged stay out of the file.
        /// </summary>
        private class StoredPropertiesResolver : DefaultContractResolver
        {
            protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
            {
                return base.CreateProperties(type, memberSerialization).Where(p => p.Readable && p.Writable).ToList();
            }
        }
    }
}
