using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Realms;

namespace RealmDAL.Repository
{
    /// <summary>
    /// Create, read and remove for one Realm model type.
    /// </summary>
    public interface IRealmRepository<T> where T : RealmObject, IRealmObject
    {
        void Save(RealmObject realmObject);

        void Remove(RealmObject realmObject);

        List<T> GetAll();

        void RemoveAll();

        IQueryable<T> FindBy(Expression<Func<T, bool>> predicate);

        T FindByKey(string primaryKey);
    }
}
