/*
 * A Realm-stored record of one engine's identifiers, runtime, runtime bands and sync state,
 * exposed through IEngineInfo. Save and Remove go through a RealmRepository that is created on
 * first use, while the Set methods change the object inside Realm.Write transactions. Most setters
 * also stamp LastModifiedDate with the current UTC ticks; those that change engine data also set
 * IsSynced to false.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Realms;
using GenericDataAccess.Profile;
using GenericDataAccess;
using RealmDAL.Repository;
using System.Linq;

namespace RealmDAL.Models.Profile
{
    public class RealmEngineInfo : RealmObject, IEngineInfo
    {
        [Realms.PrimaryKey]
		[Preserve(AllMembers = true)]
        public string Id
		{
			get;set;
		}
		[Preserve(AllMembers = true)]
        public string SoftwareId
        {
            get; set;
        }

		[Preserve(AllMembers = true)]
		public string CalibrationId
		{
			get; set;
		}

		[Preserve(AllMembers = true)]
		public string SerialNumber
		{
			get; set;
		}

		[Preserve(AllMembers = true)]
		public bool IsVerifiedSerialNumber
		{
			get; set;
		}

		[Preserve(AllMembers = true)]
		public double Runtime
		{
			get; set;
		}
		
		[Preserve(AllMembers = true)]
		public string SessionId
		{
			get; set;
		}

		[Preserve(AllMembers = true)]
		public int EngineId
		{
			get; set;
		}

		[Preserve(AllMembers = true)]
		public DateTimeOffset FaultLogTimestamp
		{
			get; set;
		}
		/// <summary>
		/// This property has no setter, so the list comes from Realm. GetRuntimeBands copies its
		/// items into a new List, so adding to or removing from the result leaves the stored list
		/// unchanged.
		/// </summary>
		[Preserve(AllMembers = true)]
		public IList<RealmRuntimeBand> RuntimeBands
		{
			get;
		}

		public List<IRuntimeBand> GetRuntimeBands()
		{
			return new List<IRuntimeBand>(RuntimeBands);
		}

		/// <summary>
		/// Created by whichever of Save or Remove runs first, then reused by both.
		/// </summary>
		private RealmRepository<RealmEngineInfo> _repo;
		

        [Preserve]
        public RealmEngineInfo()
        {
			
        }

        public void Save()
        {
            if (_repo == null)
                _repo = new RealmRepository<RealmEngineInfo>();

            // An Id is assigned only while it is empty, so saving again keeps the same primary key
            // instead of making a second record.
            if (string.IsNullOrEmpty(Id))
            {
                Id = Guid.NewGuid().ToString();
            }

            _repo.Save(this);
        }

        public void Remove()
        {
            if (_repo == null)
                _repo = new RealmRepository<RealmEngineInfo>();

            _repo.Remove(this);
        }

        #region IDataObject implementation

		[Preserve(AllMembers = true)]
        public string UserId
        {
            get; set;
        }

		[Preserve(AllMembers = true)]
        public bool IsDeleted
        {
            get; set;
        }

		[Preserve(AllMembers = true)]
        public bool IsSynced
        {
            get; set;
        }

		[Preserve(AllMembers = true)]
        public long LastModifiedDate
        {
            get; set;
        }

        #endregion


		#region Realm Stuff

		public void SetCalibrationId(string calId)
		{
			// The setters write through the object's own Realm, so the object must already be
			// managed, for example saved or read from a realm. On a new unsaved instance, Realm is
			// null.
			Realm.Write(() =>
			{
				// Leading and trailing null characters are stripped, so "AB12\0\0" is stored as
				// "AB12". A null id stays null.
				this.CalibrationId = calId?.Trim('\0');
				LastModifiedDate = DateTime.Now.ToUniversalTime().Ticks;
				IsSynced = false;
			});
		}

		public void SetSoftwareId(string swId)
		{
			Realm.Write(() =>
			{
				this.SoftwareId = swId?.Trim('\0');
				LastModifiedDate = DateTime.Now.ToUniversalTime().Ticks;
				IsSynced = false;
			});
		}

		public void SetSerialNumber(string serial, bool isVerifiedSerial = false)
		{
			Realm.Write(() =>
			{
				this.SerialNumber = serial;
				IsVerifiedSerialNumber = isVerifiedSerial;
				LastModifiedDate = DateTime.Now.ToUniversalTime().Ticks;
				IsSynced = false;
			});
		}

		public void SetRuntime(double time)
		{
			Realm.Write(() =>
			{
				this.Runtime = time;
				LastModifiedDate = DateTime.Now.ToUniversalTime().Ticks;
				IsSynced = false;
			});
		}

		public void AddRuntimeBand(IRuntimeBand band)
		{
			Realm.Write(() =>
			{
				// Bands are matched by Index. A band with the same Index is deleted from the realm
				// before the new one is appended, so each Index appears at most once.
				RealmRuntimeBand existing = RuntimeBands.FirstOrDefault((b) => { return b.Index == band.Index; });
				if (existing != null)
				{
					// Remove the existing band so we can replace it
					Realm.Remove(existing);
				}

				// Add the new band
				RuntimeBands.Add(band as RealmRuntimeBand);
			});
		}

		public void SetFaultLogTimestamp(DateTimeOffset timestamp)
		{
			// Unlike the other data setters, this one changes neither LastModifiedDate nor
			// IsSynced.
			Realm.Write(() =>
			{
				this.FaultLogTimestamp = timestamp;
			});
		}

		public void SetUserId(string value)
		{
			Realm.Write(() =>
			{
				this.UserId = value;
				LastModifiedDate = DateTime.Now.ToUniversalTime().Ticks;
			});
		}

		public void SetIsDeleted(bool value)
		{
			Realm.Write(() =>
			{
				this.IsDeleted = value;
				LastModifiedDate = DateTime.Now.ToUniversalTime().Ticks;
			});
		}

		public void SetIsSynced(bool value)
		{
			Realm.Write(() =>
			{
				// The timestamp is bumped even when the record is being marked as synced.
				this.IsSynced = value;
				LastModifiedDate = DateTime.Now.ToUniversalTime().Ticks;
			});
		}

		public void SetLastModifiedDate(long value)
		{
			Realm.Write(() =>
			{
				// The given value is stored as is, and IsSynced is left unchanged.
				this.LastModifiedDate = value;
			});
		}

		public TypeInfo GetTypeInfo()
		{
			return Realms.TypeInfoHelper.GetInfo<RealmEngineInfo>();
		}

		#endregion
    }
}
