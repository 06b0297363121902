// Stands in for Realm's Realms.Realm: one opened database file. Every Realm on the same file
// shares its objects (one instance per primary key and type); a committed write saves them.
using System;
using System.Linq;

namespace Realms
{
    public class Realm : IDisposable
    {
        private Realm(RealmConfiguration config)
        {
            Store = RealmStore.Open((config ?? new RealmConfiguration()).DatabasePath, this);
        }

        internal RealmStore Store { get; }

        public static Realm GetInstance(RealmConfiguration config)
        {
            return new Realm(config);
        }

        /// <summary>
        /// The file is rewritten whole on every commit, so there is nothing left to compact.
        /// </summary>
        public static bool Compact(RealmConfiguration config)
        {
            return true;
        }

        public IQueryable<T> All<T>() where T : RealmObject
        {
            lock (Store)
            {
                return Store.Table(typeof(T)).Values.Cast<T>().ToList().AsQueryable();
            }
        }

        public T Find<T>(string primaryKey) where T : RealmObject
        {
            lock (Store)
            {
                return primaryKey != null && Store.Table(typeof(T)).TryGetValue(primaryKey, out var obj) ? (T)obj : null;
            }
        }

        /// <summary>
        /// A key already held by another object is refused unless update is set; with update the
        /// given object takes the stored one's place.
        /// </summary>
        public T Add<T>(T obj, bool update = false) where T : RealmObject
        {
            lock (Store)
            {
                var table = Store.Table(obj.GetType());
                var key = RealmStore.KeyOf(obj);
                if (!update && table.TryGetValue(key, out var stored) && stored != obj)
                {
                    throw new InvalidOperationException($"A {obj.GetType().Name} with primary key '{key}' already exists.");
                }

                table[key] = obj;
                obj.Realm = this;
                return obj;
            }
        }

        public void Remove(RealmObject obj)
        {
            lock (Store)
            {
                var key = RealmStore.KeyOf(obj);
                Store.Table(obj.GetType()).Remove(key);
                Store.Unlink(obj.GetType(), key);
                obj.Realm = null;
            }
        }

        public void RemoveAll<T>() where T : RealmObject
        {
            lock (Store)
            {
                foreach (var obj in Store.Table(typeof(T)).Values)
                {
                    obj.Realm = null;
                }

                Store.Table(typeof(T)).Clear();
                Store.Unlink(typeof(T), null);
            }
        }

        public void Write(Action action)
        {
            action();
            Store.Save();
        }

        public Transaction BeginWrite()
        {
            return new Transaction(this);
        }

        public void Dispose()
        {
        }
    }
}
