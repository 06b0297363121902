// Stands in for Realm's Realms.Transaction: Commit writes the database file; disposing without
// Commit writes nothing.
using System;

namespace Realms
{
    public class Transaction : IDisposable
    {
        private readonly Realm _realm;

        internal Transaction(Realm realm)
        {
            _realm = realm;
        }

        public void Commit()
        {
            _realm.Store.Save();
        }

        public void Dispose()
        {
        }
    }
}
