/*
 * Defines the stored record for one wireless module's identity, firmware and radio versions, fuel
 * on board and sync state, along with the ownership fields that link it to a profile and a user.
 * Each property reads and writes a private backing field while the object is unmanaged, and
 * switches to the Realm accessors once IsManaged is true. Save and Remove hand the whole object to
 * a RealmRepository that is created on first use. The Set… helpers change one field inside a Realm
 * write transaction, so they need an object that is already attached to a Realm. The nested helper
 * copies the backing fields into the Realm and reports the primary key.
 */
using GenericDataAccess;
using GenericDataAccess.Profile;
using System;
using System.Collections.Generic;
using System.Reflection;
using RealmDAL.Repository;
using Realms;

namespace RealmDAL.Models.Profile
{
    /// <summary>
    /// Realm object type whose public properties act as the persisted columns; Id is its primary
    /// key.
    /// </summary>
    [Explicit]
    [Preserve(true, false)]
    [Woven(typeof(RealmModuleData.RealmHelper))]
    public class RealmModuleData : RealmObject, IRealmObject, IDataObject, IModuleData, IReflectableType
    {
        /// <summary>
        /// Backing fields keep the values until the object is managed. After that the getters
        /// ignore them and read from the Realm.
        /// </summary>
        private string _WirelessModuleSerialNumber;
        private string _WirelessModuleHardwareVersion;
        private string _MainAppVersion;
        private string _BootloaderVersion;
        private string _WirelessModuleSoftwareID;
        private string _WirelessModuleCalibrationID;
        private string _RadioModel;
        private string _RadioVersion;
        private bool _Uploaded;
        private double _FuelOnBoard;
        private string _ProfileId;
        /// <summary>
        /// Not a persisted property. It is created lazily by Save or Remove and then reused for
        /// later calls on this instance.
        /// </summary>
        private RealmRepository<RealmModuleData> _repo;
        private string _Id;
        private string _CloudBoatProfileId;
        private string _UserId;
        private bool _IsDeleted;
        private bool _IsSynced;
        private long _LastModifiedDate;

        [Realms.WovenProperty, Preserve]
        public string WirelessModuleSerialNumber
        {
            // Every property follows this pattern. The getter reads the field while unmanaged and
            // the Realm value once managed. The setter stores into the field and raises
            // PropertyChanged while unmanaged; once managed it writes through the Realm accessor.
            get { return IsManaged ? GetStringValue(nameof(WirelessModuleSerialNumber)) : _WirelessModuleSerialNumber; }
            set { if (!IsManaged) { _WirelessModuleSerialNumber = value; RaisePropertyChanged(nameof(WirelessModuleSerialNumber)); return; } SetStringValue(nameof(WirelessModuleSerialNumber), value); }
        }

        [Realms.WovenProperty, Preserve]
        public string WirelessModuleHardwareVersion
        {
            get { return IsManaged ? GetStringValue(nameof(WirelessModuleHardwareVersion)) : _WirelessModuleHardwareVersion; }
            set { if (!IsManaged) { _WirelessModuleHardwareVersion = value; RaisePropertyChanged(nameof(WirelessModuleHardwareVersion)); return; } SetStringValue(nameof(WirelessModuleHardwareVersion), value); }
        }

        [Realms.WovenProperty, Preserve]
        public string MainAppVersion
        {
            get { return IsManaged ? GetStringValue(nameof(MainAppVersion)) : _MainAppVersion; }
            set { if (!IsManaged) { _MainAppVersion = value; RaisePropertyChanged(nameof(MainAppVersion)); return; } SetStringValue(nameof(MainAppVersion), value); }
        }

        [Realms.WovenProperty, Preserve]
        public string BootloaderVersion
        {
            get { return IsManaged ? GetStringValue(nameof(BootloaderVersion)) : _BootloaderVersion; }
            set { if (!IsManaged) { _BootloaderVersion = value; RaisePropertyChanged(nameof(BootloaderVersion)); return; } SetStringValue(nameof(BootloaderVersion), value); }
        }

        [Realms.WovenProperty, Preserve]
        public string WirelessModuleSoftwareID
        {
            get { return IsManaged ? GetStringValue(nameof(WirelessModuleSoftwareID)) : _WirelessModuleSoftwareID; }
            set { if (!IsManaged) { _WirelessModuleSoftwareID = value; RaisePropertyChanged(nameof(WirelessModuleSoftwareID)); return; } SetStringValue(nameof(WirelessModuleSoftwareID), value); }
        }

        [Realms.WovenProperty, Preserve]
        public string WirelessModuleCalibrationID
        {
            get { return IsManaged ? GetStringValue(nameof(WirelessModuleCalibrationID)) : _WirelessModuleCalibrationID; }
            set { if (!IsManaged) { _WirelessModuleCalibrationID = value; RaisePropertyChanged(nameof(WirelessModuleCalibrationID)); return; } SetStringValue(nameof(WirelessModuleCalibrationID), value); }
        }

        [Realms.WovenProperty, Preserve]
        public string RadioModel
        {
            get { return IsManaged ? GetStringValue(nameof(RadioModel)) : _RadioModel; }
            set { if (!IsManaged) { _RadioModel = value; RaisePropertyChanged(nameof(RadioModel)); return; } SetStringValue(nameof(RadioModel), value); }
        }

        [Realms.WovenProperty, Preserve]
        public string RadioVersion
        {
            get { return IsManaged ? GetStringValue(nameof(RadioVersion)) : _RadioVersion; }
            set { if (!IsManaged) { _RadioVersion = value; RaisePropertyChanged(nameof(RadioVersion)); return; } SetStringValue(nameof(RadioVersion), value); }
        }

        [Realms.WovenProperty, Preserve]
        public bool Uploaded
        {
            get { return IsManaged ? GetBooleanValue(nameof(Uploaded)) : _Uploaded; }
            set { if (!IsManaged) { _Uploaded = value; RaisePropertyChanged(nameof(Uploaded)); return; } SetBooleanValue(nameof(Uploaded), value); }
        }

        [Realms.WovenProperty, Preserve]
        public double FuelOnBoard
        {
            get { return IsManaged ? GetDoubleValue(nameof(FuelOnBoard)) : _FuelOnBoard; }
            set { if (!IsManaged) { _FuelOnBoard = value; RaisePropertyChanged(nameof(FuelOnBoard)); return; } SetDoubleValue(nameof(FuelOnBoard), value); }
        }

        /// <summary>
        /// Sets ProfileId directly with no write transaction, so on a managed object the caller
        /// must already be inside one.
        /// </summary>
        public void SetOwningProfile(string profileId)
        {
            this.ProfileId = profileId;
        }

        [Realms.WovenProperty, Preserve]
        public string ProfileId
        {
            get { return IsManaged ? GetStringValue(nameof(ProfileId)) : _ProfileId; }
            set { if (!IsManaged) { _ProfileId = value; RaisePropertyChanged(nameof(ProfileId)); return; } SetStringValue(nameof(ProfileId), value); }
        }

        [Preserve]
        public RealmModuleData()
        {
            // At construction the object is unmanaged, so this assigns the backing field and
            // raises PropertyChanged.
            this.Uploaded = false;
        }

        public void Save()
        {
            // The repository is built on first use, so an instance that is never saved or removed
            // never creates one.
            if (_repo == null)
            {
                _repo = new RealmRepository<RealmModuleData>();
            }

            // A null or empty Id gets a new GUID string before saving, so every saved record has a
            // non-empty primary key. An Id that is already set is kept.
            if (string.IsNullOrEmpty(this.Id))
                this.Id = Guid.NewGuid().ToString();
            _repo.Save(this);
        }

        public void Remove()
        {
            if (_repo == null)
            {
                _repo = new RealmRepository<RealmModuleData>();
            }
            _repo.Remove(this);
        }

        [Realms.WovenProperty]
        [Preserve]
        [PrimaryKey]
        public string Id
        {
            get { return IsManaged ? GetStringValue(nameof(Id)) : _Id; }
            // The primary key goes through SetStringValueUnique instead of SetStringValue, unlike
            // every other string property.
            set { if (!IsManaged) { _Id = value; RaisePropertyChanged(nameof(Id)); return; } SetStringValueUnique(nameof(Id), value); }
        }

        [Realms.WovenProperty]
        [Preserve]
        public string CloudBoatProfileId
        {
            get { return IsManaged ? GetStringValue(nameof(CloudBoatProfileId)) : _CloudBoatProfileId; }
            set { if (!IsManaged) { _CloudBoatProfileId = value; RaisePropertyChanged(nameof(CloudBoatProfileId)); return; } SetStringValue(nameof(CloudBoatProfileId), value); }
        }

        public void SetCloudBoatProfileId(string value)
        {
            // Wraps the assignment in a write transaction. Unlike the user, deletion and sync
            // setters below, this one leaves LastModifiedDate unchanged.
            this.Realm.Write(() => { this.CloudBoatProfileId = value; });
        }

        [Realms.WovenProperty]
        [Preserve]
        public string UserId
        {
            get { return IsManaged ? GetStringValue(nameof(UserId)) : _UserId; }
            set { if (!IsManaged) { _UserId = value; RaisePropertyChanged(nameof(UserId)); return; } SetStringValue(nameof(UserId), value); }
        }

        [Realms.WovenProperty, Preserve]
        public bool IsDeleted
        {
            get { return IsManaged ? GetBooleanValue(nameof(IsDeleted)) : _IsDeleted; }
            set { if (!IsManaged) { _IsDeleted = value; RaisePropertyChanged(nameof(IsDeleted)); return; } SetBooleanValue(nameof(IsDeleted), value); }
        }

        [Realms.WovenProperty, Preserve]
        public bool IsSynced
        {
            get { return IsManaged ? GetBooleanValue(nameof(IsSynced)) : _IsSynced; }
            set { if (!IsManaged) { _IsSynced = value; RaisePropertyChanged(nameof(IsSynced)); return; } SetBooleanValue(nameof(IsSynced), value); }
        }

        [Realms.WovenProperty, Preserve]
        public long LastModifiedDate
        {
            // The managed value is read as a Realm integer and cast back to long.
            get { return IsManaged ? (long)GetRealmIntegerValue<long>(nameof(LastModifiedDate)) : _LastModifiedDate; }
            set { if (!IsManaged) { _LastModifiedDate = value; RaisePropertyChanged(nameof(LastModifiedDate)); return; } SetRealmIntegerValue<long>(nameof(LastModifiedDate), value); }
        }

        public void SetUserId(string value)
        {
            // The new value and the timestamp are set in the same transaction. The timestamp is
            // the current UTC time in ticks of 100 nanoseconds, so values one second apart differ
            // by 10,000,000.
            this.Realm.Write(() => { this.UserId = value; this.LastModifiedDate = DateTime.Now.ToUniversalTime().Ticks; });
        }

        public void SetIsDeleted(bool value)
        {
            // Marks the record deleted instead of removing it, and stamps LastModifiedDate in the
            // same transaction.
            this.Realm.Write(() => { this.IsDeleted = value; this.LastModifiedDate = DateTime.Now.ToUniversalTime().Ticks; });
        }

        public void SetIsSynced(bool value)
        {
            // Records the sync flag and refreshes LastModifiedDate in the same transaction.
            this.Realm.Write(() => { this.IsSynced = value; this.LastModifiedDate = DateTime.Now.ToUniversalTime().Ticks; });
        }

        public void SetLastModifiedDate(long value)
        {
            // Stores the caller's value as given. Nothing else changes, and no current time is
            // applied.
            this.Realm.Write(() => { this.LastModifiedDate = value; });
        }

        /// <summary>
        /// Reflection info comes from TypeInfoHelper instead of the runtime type.
        /// </summary>
        public TypeInfo GetTypeInfo() => TypeInfoHelper.GetInfo<RealmModuleData>();

        /// <summary>
        /// Named in the class's Woven attribute. It creates instances and moves unmanaged values
        /// into the Realm.
        /// </summary>
        class RealmHelper : Realms.Weaving.IRealmObjectHelper
        {
            RealmObject Realms.Weaving.IRealmObjectHelper.CreateInstance() => new RealmModuleData();

            [Preserve]
            void Realms.Weaving.IRealmObjectHelper.CopyToRealm(RealmObject instance, bool update, bool skipDefaults)
            {
                // Each assignment goes through the public property, whose setter uses the field or
                // the Realm depending on IsManaged. Id is not copied here; the primary key is read
                // separately through TryGetPrimaryKeyValue.
                var typedInstance = (RealmModuleData)instance;
                // When skipDefaults is false every field is written. When it is true, a field is
                // written only if it differs from its default (null, false, 0.0 or 0L).
                if (!skipDefaults || typedInstance._WirelessModuleSerialNumber != null) { typedInstance.WirelessModuleSerialNumber = typedInstance._WirelessModuleSerialNumber; }
                if (!skipDefaults || typedInstance._WirelessModuleHardwareVersion != null) { typedInstance.WirelessModuleHardwareVersion = typedInstance._WirelessModuleHardwareVersion; }
                if (!skipDefaults || typedInstance._MainAppVersion != null) { typedInstance.MainAppVersion = typedInstance._MainAppVersion; }
                if (!skipDefaults || typedInstance._BootloaderVersion != null) { typedInstance.BootloaderVersion = typedInstance._BootloaderVersion; }
                if (!skipDefaults || typedInstance._WirelessModuleSoftwareID != null) { typedInstance.WirelessModuleSoftwareID = typedInstance._WirelessModuleSoftwareID; }
                if (!skipDefaults || typedInstance._WirelessModuleCalibrationID != null) { typedInstance.WirelessModuleCalibrationID = typedInstance._WirelessModuleCalibrationID; }
                if (!skipDefaults || typedInstance._RadioModel != null) { typedInstance.RadioModel = typedInstance._RadioModel; }
                if (!skipDefaults || typedInstance._RadioVersion != null) { typedInstance.RadioVersion = typedInstance._RadioVersion; }
                if (!skipDefaults || typedInstance._Uploaded != false) { typedInstance.Uploaded = typedInstance._Uploaded; }
                // With skipDefaults true, a FuelOnBoard of 0.0 is skipped and 12.5 is written. A
                // stored value that should really be zero is therefore written only when
                // skipDefaults is false.
                if (!skipDefaults || typedInstance._FuelOnBoard != 0.0) { typedInstance.FuelOnBoard = typedInstance._FuelOnBoard; }
                if (!skipDefaults || typedInstance._ProfileId != null) { typedInstance.ProfileId = typedInstance._ProfileId; }
                if (!skipDefaults || typedInstance._CloudBoatProfileId != null) { typedInstance.CloudBoatProfileId = typedInstance._CloudBoatProfileId; }
                if (!skipDefaults || typedInstance._UserId != null) { typedInstance.UserId = typedInstance._UserId; }
                if (!skipDefaults || typedInstance._IsDeleted != false) { typedInstance.IsDeleted = typedInstance._IsDeleted; }
                if (!skipDefaults || typedInstance._IsSynced != false) { typedInstance.IsSynced = typedInstance._IsSynced; }
                // Zero counts as the default here, so with skipDefaults true an unset timestamp
                // leaves the stored value untouched.
                if (!skipDefaults || typedInstance._LastModifiedDate != 0L) { typedInstance.LastModifiedDate = typedInstance._LastModifiedDate; }
            }

            [Preserve]
            bool Realms.Weaving.IRealmObjectHelper.TryGetPrimaryKeyValue(RealmObject instance, out object value)
            {
                var typedInstance = (RealmModuleData)instance;
                // The value returned is whatever Id holds, and may be null if Save has not
                // assigned one.
                value = typedInstance.Id;
                // Always reports that a key exists, even when the Id is null.
                return true;
            }

            [Preserve]
            public RealmHelper()
            {
            }
        }
    }
}
