/*
 * Sync bookkeeping for a boat profile: owner id, soft-delete flag, synced flag and two
 * modification timestamps, each changed inside a write transaction on the realm the object belongs
 * to. The owner and flag setters also stamp LastModifiedDate with the current UTC tick count,
 * while the two timestamp setters store exactly the value they are given. Soft-deleting a profile
 * cascades to its module data.
 */
using System;
using Realms;
using System.Linq;
using RealmDAL.Repository;

namespace RealmDAL.Models.Profile
{
    public partial class RealmBoatProfile
    {
		[Preserve()]
        public string UserId{ get; set; }

		[Preserve()]
		public bool IsDeleted { get; set; }

		[Preserve()]
		public bool IsSynced { get; set; }

		[Preserve()]
		 public DateTimeOffset LastModified { get; set; }

		[Preserve()]
		public long LastModifiedDate { get; set; }


        public void SetUserId(string value)
        {
            Realm.Write(() =>
            {
                UserId = value;
                var now = DateTime.Now;
                now = now.ToUniversalTime();
                // Stored as a UTC tick count, so values recorded in different time zones compare
                // directly.
                LastModifiedDate = now.Ticks;
            });
        }

        public void SetIsDeleted(bool value)
        {
            Realm.Write(()=>
            {
                IsDeleted = value;
                var now = DateTime.Now;
                now = now.ToUniversalTime();
                LastModifiedDate = now.Ticks;
            });

            // The cascade runs after the profile's own transaction has finished, and only when
            // deleting; passing false does not restore the module data.
            if (value)
            {
                var repo = new RealmRepository<RealmModuleData>();
                var list = repo.FindBy(f => f.ProfileId == Id);

                foreach (var model in list.ToList())
                {
                    model.SetIsDeleted(true);
                    model.SetIsSynced(false);
                }
            }
        }

        public void SetIsSynced(bool value)
        {
            Realm.Write(() =>
            {
                IsSynced = value;
                var now = DateTime.Now;
                now = now.ToUniversalTime();
                LastModifiedDate = now.Ticks;
            });
        }

        public void SetLastModified(DateTimeOffset value)
        {
            Realm.Write(()=> { LastModified = value; });
        }

        public void SetLastModifiedDate(long value)
        {
            Realm.Write(()=>{ LastModifiedDate = value; });
        }
    }
}
