/*
 * A Realm-stored object with a string key that saves and removes itself through a repository
 * created in its constructor.
 */
using System;
using Realms;
using RealmDAL.Repository;

namespace RealmDAL.Models
{
   [Preserve(AllMembers = true)]
   class RealmExampleObject : RealmObject, IRealmObject
   {
      [PrimaryKey]
      [Preserve]
      public string Id { get; set; }

      private RealmRepository<RealmExampleObject> _repo;

      [Preserve]
      public RealmExampleObject ()
      {
         _repo = new RealmRepository<RealmExampleObject>();
      }

      public void Save()
      {
         // A null or empty Id gets a fresh GUID string first, so the primary key is set before
         // saving.
         if ( string.IsNullOrEmpty(Id) )
         {
            Id = Guid.NewGuid().ToString();
         }
         _repo.Save(this);
      }

      public void Remove()
      {
         _repo.Remove(this);
      }
   }
}
