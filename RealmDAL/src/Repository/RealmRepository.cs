using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Realms;

namespace RealmDAL.Repository
{
    /// <summary>
    /// Each instance opens its own Realm on the constructing thread, so it and the objects it
    /// returns should be used on that thread.
    /// </summary>
    public class RealmRepository<T> : IRealmRepository<T> where T : RealmObject, IRealmObject
    {
        private readonly Realm _realm;
        private RealmConfiguration _config;

        public Realm Realm
        {
            get { return _realm; }
        }

        public RealmConfiguration RealmConfig
        {
            get { return _config; }
        }

        public RealmRepository()
        {
            _config = RealmFactory.GetConfiguration(typeof(T));

            _realm = Realm.GetInstance(_config);
        }

        /// <summary>
        ///     Save new object to the Realm
        /// </summary>
        /// <param name="realmObject">The Object to save</param>
        public virtual void Save(RealmObject realmObject)
        {
            // An object already managed must be written through its own Realm; only new, unmanaged
            // objects go into this repository's Realm.
            Realm realm = realmObject.Realm ?? _realm;
            using (Transaction transaction = realm.BeginWrite())
            {
                // Passing true updates an existing object with the same primary key instead of
                // throwing on a duplicate.
                realm.Add(realmObject, true);
                transaction.Commit();
            }
        }

        /// <summary>
        ///     Removes the given object from Realm
        /// </summary>
        /// <param name="realmObject">Realm Object to Remove</param>
        public virtual void Remove(RealmObject realmObject)
        {
            // An object already managed is removed through its own Realm, the one whose write
            // transaction is open.
            Realm realm = realmObject.Realm ?? _realm;
            using (Transaction transaction = realm.BeginWrite())
            {
                realm.Remove(realmObject);
                transaction.Commit();
            }
        }

        /// <summary>
        ///     Get All objects of type T from Realm Database
        /// </summary>
        /// <returns>List of type T Realm Objects</returns>
        public virtual List<T> GetAll()
        {
            // ToList copies the results into a list, so later writes do not change what the caller
            // holds.
            return _realm.All<T>().ToList();
        }

        /// <summary>
        ///     Removes all objects of type T from Realm Databse
        /// </summary>
        public virtual void RemoveAll()
        {
            _realm.Write(() =>
            {
                // delete all objects from the realm
                _realm.RemoveAll<T>();
            });
        }

        /// <summary>
        ///     Find Realm TObjects by param criteria
        /// </summary>
        /// <param name="predicate">Criteria to find the object</param>
        /// <returns>Queryable typed list for results</returns>
        public virtual IQueryable<T> FindBy(Expression<Func<T, bool>> predicate)
        {
            // Returns a live query; it runs when enumerated, and only on the Realm's own thread.
            return _realm.All<T>().Where(predicate);
        }

        /// <summary>
        ///     Find an object by the primary key value
        /// </summary>
        /// <param name="primaryKey">Primary key value</param>
        /// <returns>Typed Realm Object or null if not found</returns>
        public virtual T FindByKey(string primaryKey)
        {
            // Returns null when no object has this key.
            return _realm.Find<T>(primaryKey);
        }
    }
}
