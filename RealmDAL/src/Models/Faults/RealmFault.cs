/*
 * Defines a fault record stored in the Realm object database, with one property per stored column
 * and methods that change the stored record inside Realm write transactions. Each property reads
 * and writes a private backing field while the object is unmanaged, and switches to Realm's typed
 * storage accessors, keyed by the property name, once the object is managed. The nested helper
 * class lets Realm create instances, copy backing-field values into storage when an unmanaged
 * fault is added, and read the primary key. Save and Remove pass the object to a repository
 * created on first use. Most of the mutators clear IsSynced and stamp LastModifiedDate with the
 * current UTC time in ticks, so any change leaves the record flagged as not synced with a fresh
 * modification time.
 */
using System;
using System.Reflection;
using Realms;
using Realms.Weaving;
using RealmDAL.Repository;
using GenericDataAccess;
using GenericDataAccess.Faults;

namespace RealmDAL.Models.Faults
{
    /// <summary>
    /// Class for representing a RealmFault object in the database
    /// </summary>
    [Explicit]
    [Preserve(AllMembers = true)]
    [Woven(typeof(RealmFault.RealmHelper))]
    public class RealmFault : RealmObject, IDataObject, IStoredFault, IReflectableType
    {
        /// <summary>
        /// Repository used by Save and Remove; it stays null until one of them first needs it, and
        /// each then creates a new RealmRepository for this fault if none exists yet.
        /// </summary>
        private RealmRepository<RealmFault> _repo;

        /// <summary>
        /// Backing fields hold property values only while the object is unmanaged; once it is
        /// managed the properties bypass these fields, so they keep whatever they held at the
        /// moment CopyToRealm ran.
        /// </summary>
        private string _id;
        private string _baseFaultJSON;
        private string _sessionId;
        private string _faultKey;
        private int _faultId;
        private bool _isUniversalFault;
        private string _softwareVersion;
        private int _failureTypeId;
        private int _actionId;
        private int _shortId;
        private int _longId;
        private int _enginePosition;
        private DateTimeOffset _timeStamp;
        private int _faultCount;
        private double _engineRuntime;
        private int _faultTypeId;
        private string _faultTypeText;
        private string _failureTypeText;
        private string _actionText;
        private string _shortText;
        private string _longText;
        private bool _isTranslationComplete;
        private bool _retrievedFromLog;
        private string _cloudBoatProfileId;
        private bool _isDeleted;
        private long _lastModifiedDate;
        private bool _isSynced;
        private bool _isSilenced;
        private bool _isBlocked;

        /// <summary>
        /// Parameterless constructor kept for Realm, whose helper builds instances through it;
        /// every field starts at its default (null, 0, false).
        /// </summary>
        [Preserve]
        public RealmFault()
        {
        }

        /// <summary>
        /// Primary key of the stored fault; Save fills it with a new GUID string when it is null or
        /// empty, and the helper's TryGetPrimaryKeyValue reports it to Realm.
        /// </summary>
        [Preserve]
        [WovenProperty]
        [PrimaryKey]
        public string Id
        {
            // Every property follows the same split: unmanaged reads return the backing field,
            // managed reads go to Realm storage by property name, so the string passed must match
            // the property's name exactly.
            get
            {
                if (!IsManaged)
                {
                    return _id;
                }

                return GetStringValue("Id");
            }
            // Unmanaged writes update the field and raise PropertyChanged themselves; managed
            // writes go to Realm storage instead.
            set
            {
                if (!IsManaged)
                {
                    _id = value;
                    RaisePropertyChanged("Id");
                }
                else
                {
                    // The unique variant of the string setter is used because this column is the
                    // primary key, unlike the plain SetStringValue used by the other string
                    // properties.
                    SetStringValueUnique("Id", value);
                }
            }
        }

        /// <summary>
        /// Stores the base fault serialized as JSON; UpdateFaultTranslations replaces it together
        /// with the translation fields in one transaction.
        /// </summary>
        [Preserve]
        [WovenProperty]
        public string BaseFaultJSON
        {
            get
            {
                if (!IsManaged)
                {
                    return _baseFaultJSON;
                }

                return GetStringValue("BaseFaultJSON");
            }
            set
            {
                if (!IsManaged)
                {
                    _baseFaultJSON = value;
                    RaisePropertyChanged("BaseFaultJSON");
                }
                else
                {
                    SetStringValue("BaseFaultJSON", value);
                }
            }
        }

        [Preserve]
        [WovenProperty]
        public string SessionId
        {
            get
            {
                if (!IsManaged)
                {
                    return _sessionId;
                }

                return GetStringValue("SessionId");
            }
            set
            {
                if (!IsManaged)
                {
                    _sessionId = value;
                    RaisePropertyChanged("SessionId");
                }
                else
                {
                    SetStringValue("SessionId", value);
                }
            }
        }

        [Preserve]
        [WovenProperty]
        public string FaultKey
        {
            get
            {
                if (!IsManaged)
                {
                    return _faultKey;
                }

                return GetStringValue("FaultKey");
            }
            set
            {
                if (!IsManaged)
                {
                    _faultKey = value;
                    RaisePropertyChanged("FaultKey");
                }
                else
                {
                    SetStringValue("FaultKey", value);
                }
            }
        }


        /// <summary>
        /// Integer columns are read through Realm's integer accessor, which returns a RealmInteger
        /// wrapper rather than a plain int.
        /// </summary>
        [Preserve]
        [WovenProperty]
        public int FaultId
        {
            get
            {
                if (!IsManaged)
                {
                    return _faultId;
                }

                // The cast unwraps the RealmInteger to the plain int that the property exposes;
                // the same pattern is used for every int column and, with long, for
                // LastModifiedDate.
                return (int)GetRealmIntegerValue<int>("FaultId");
            }
            set
            {
                if (!IsManaged)
                {
                    _faultId = value;
                    RaisePropertyChanged("FaultId");
                }
                else
                {
                    SetRealmIntegerValue<int>("FaultId", value);
                }
            }
        }

        [Preserve]
        [WovenProperty]
        public bool IsUniversalFault
        {
            get
            {
                if (!IsManaged)
                {
                    return _isUniversalFault;
                }

                return GetBooleanValue("IsUniversalFault");
            }
            set
            {
                if (!IsManaged)
                {
                    _isUniversalFault = value;
                    RaisePropertyChanged("IsUniversalFault");
                }
                else
                {
                    SetBooleanValue("IsUniversalFault", value);
                }
            }
        }

        [Preserve]
        [WovenProperty]
        public string SoftwareVersion
        {
            get
            {
                if (!IsManaged)
                {
                    return _softwareVersion;
                }

                return GetStringValue("SoftwareVersion");
            }
            set
            {
                if (!IsManaged)
                {
                    _softwareVersion = value;
                    RaisePropertyChanged("SoftwareVersion");
                }
                else
                {
                    SetStringValue("SoftwareVersion", value);
                }
            }
        }

        [Preserve]
        [WovenProperty]
        public int FailureTypeId
        {
            get
            {
                if (!IsManaged)
                {
                    return _failureTypeId;
                }

                return (int)GetRealmIntegerValue<int>("FailureTypeId");
            }
            set
            {
                if (!IsManaged)
                {
                    _failureTypeId = value;
                    RaisePropertyChanged("FailureTypeId");
                }
                else
                {
                    SetRealmIntegerValue<int>("FailureTypeId", value);
                }
            }
        }

        [Preserve]
        [WovenProperty]
        public int ActionId
        {
            get
            {
                if (!IsManaged)
                {
                    return _actionId;
                }

                return (int)GetRealmIntegerValue<int>("ActionId");
            }
            set
            {
                if (!IsManaged)
                {
                    _actionId = value;
                    RaisePropertyChanged("ActionId");
                }
                else
                {
                    SetRealmIntegerValue<int>("ActionId", value);
                }
            }
        }

        [Preserve]
        [WovenProperty]
        public int ShortId
        {
            get
            {
                if (!IsManaged)
                {
                    return _shortId;
                }

                return (int)GetRealmIntegerValue<int>("ShortId");
            }
            set
            {
                if (!IsManaged)
                {
                    _shortId = value;
                    RaisePropertyChanged("ShortId");
                }
                else
                {
                    SetRealmIntegerValue<int>("ShortId", value);
                }
            }
        }

        [Preserve]
        [WovenProperty]
        public int LongId
        {
            get
            {
                if (!IsManaged)
                {
                    return _longId;
                }

                return (int)GetRealmIntegerValue<int>("LongId");
            }
            set
            {
                if (!IsManaged)
                {
                    _longId = value;
                    RaisePropertyChanged("LongId");
                }
                else
                {
                    SetRealmIntegerValue<int>("LongId", value);
                }
            }
        }

        [Preserve]
        [WovenProperty]
        public int EnginePosition
        {
            get
            {
                if (!IsManaged)
                {
                    return _enginePosition;
                }

                return (int)GetRealmIntegerValue<int>("EnginePosition");
            }
            set
            {
                if (!IsManaged)
                {
                    _enginePosition = value;
                    RaisePropertyChanged("EnginePosition");
                }
                else
                {
                    SetRealmIntegerValue<int>("EnginePosition", value);
                }
            }
        }

        /// <summary>
        /// Time of the fault; IncreaseCount overwrites it with the timestamp of each new
        /// occurrence.
        /// </summary>
        [Preserve]
        [WovenProperty]
        public DateTimeOffset TimeStamp
        {
            get
            {
                if (!IsManaged)
                {
                    return _timeStamp;
                }

                return GetDateTimeOffsetValue("TimeStamp");
            }
            set
            {
                if (!IsManaged)
                {
                    _timeStamp = value;
                    RaisePropertyChanged("TimeStamp");
                }
                else
                {
                    SetDateTimeOffsetValue("TimeStamp", value);
                }
            }
        }

        /// <summary>
        /// Occurrence counter; only IncreaseCount changes it after creation, adding one per call.
        /// </summary>
        [Preserve]
        [WovenProperty]
        public int FaultCount
        {
            get
            {
                if (!IsManaged)
                {
                    return _faultCount;
                }

                return (int)GetRealmIntegerValue<int>("FaultCount");
            }
            set
            {
                if (!IsManaged)
                {
                    _faultCount = value;
                    RaisePropertyChanged("FaultCount");
                }
                else
                {
                    SetRealmIntegerValue<int>("FaultCount", value);
                }
            }
        }

        [Preserve]
        [WovenProperty]
        public double EngineRuntime
        {
            get
            {
                if (!IsManaged)
                {
                    return _engineRuntime;
                }

                return GetDoubleValue("EngineRuntime");
            }
            set
            {
                if (!IsManaged)
                {
                    _engineRuntime = value;
                    RaisePropertyChanged("EngineRuntime");
                }
                else
                {
                    SetDoubleValue("EngineRuntime", value);
                }
            }
        }

        [Preserve]
        [WovenProperty]
        public int FaultTypeId
        {
            get
            {
                if (!IsManaged)
                {
                    return _faultTypeId;
                }

                return (int)GetRealmIntegerValue<int>("FaultTypeId");
            }
            set
            {
                if (!IsManaged)
                {
                    _faultTypeId = value;
                    RaisePropertyChanged("FaultTypeId");
                }
                else
                {
                    SetRealmIntegerValue<int>("FaultTypeId", value);
                }
            }
        }

        [Preserve]
        [WovenProperty]
        public string FaultTypeText
        {
            get
            {
                if (!IsManaged)
                {
                    return _faultTypeText;
                }

                return GetStringValue("FaultTypeText");
            }
            set
            {
                if (!IsManaged)
                {
                    _faultTypeText = value;
                    RaisePropertyChanged("FaultTypeText");
                }
                else
                {
                    SetStringValue("FaultTypeText", value);
                }
            }
        }

        [Preserve]
        [WovenProperty]
        public string FailureTypeText
        {
            get
            {
                if (!IsManaged)
                {
                    return _failureTypeText;
                }

                return GetStringValue("FailureTypeText");
            }
            set
            {
                if (!IsManaged)
                {
                    _failureTypeText = value;
                    RaisePropertyChanged("FailureTypeText");
                }
                else
                {
                    SetStringValue("FailureTypeText", value);
                }
            }
        }

        [Preserve]
        [WovenProperty]
        public string ActionText
        {
            get
            {
                if (!IsManaged)
                {
                    return _actionText;
                }

                return GetStringValue("ActionText");
            }
            set
            {
                if (!IsManaged)
                {
                    _actionText = value;
                    RaisePropertyChanged("ActionText");
                }
                else
                {
                    SetStringValue("ActionText", value);
                }
            }
        }

        [Preserve]
        [WovenProperty]
        public string ShortText
        {
            get
            {
                if (!IsManaged)
                {
                    return _shortText;
                }

                return GetStringValue("ShortText");
            }
            set
            {
                if (!IsManaged)
                {
                    _shortText = value;
                    RaisePropertyChanged("ShortText");
                }
                else
                {
                    SetStringValue("ShortText", value);
                }
            }
        }

        [Preserve]
        [WovenProperty]
        public string LongText
        {
            get
            {
                if (!IsManaged)
                {
                    return _longText;
                }

                return GetStringValue("LongText");
            }
            set
            {
                if (!IsManaged)
                {
                    _longText = value;
                    RaisePropertyChanged("LongText");
                }
                else
                {
                    SetStringValue("LongText", value);
                }
            }
        }

        [Preserve]
        [WovenProperty]
        public bool IsTranslationComplete
        {
            get
            {
                if (!IsManaged)
                {
                    return _isTranslationComplete;
                }

                return GetBooleanValue("IsTranslationComplete");
            }
            set
            {
                if (!IsManaged)
                {
                    _isTranslationComplete = value;
                    RaisePropertyChanged("IsTranslationComplete");
                }
                else
                {
                    SetBooleanValue("IsTranslationComplete", value);
                }
            }
        }

        [Preserve]
        [WovenProperty]
        public bool RetrievedFromLog
        {
            get
            {
                if (!IsManaged)
                {
                    return _retrievedFromLog;
                }

                return GetBooleanValue("RetrievedFromLog");
            }
            set
            {
                if (!IsManaged)
                {
                    _retrievedFromLog = value;
                    RaisePropertyChanged("RetrievedFromLog");
                }
                else
                {
                    SetBooleanValue("RetrievedFromLog", value);
                }
            }
        }

        [Preserve]
        [WovenProperty]
        public string CloudBoatProfileId
        {
            get
            {
                if (!IsManaged)
                {
                    return _cloudBoatProfileId;
                }

                return GetStringValue("CloudBoatProfileId");
            }
            set
            {
                if (!IsManaged)
                {
                    _cloudBoatProfileId = value;
                    RaisePropertyChanged("CloudBoatProfileId");
                }
                else
                {
                    SetStringValue("CloudBoatProfileId", value);
                }
            }
        }

        [Preserve]
        [WovenProperty]
        public bool IsDeleted
        {
            get
            {
                if (!IsManaged)
                {
                    return _isDeleted;
                }

                return GetBooleanValue("IsDeleted");
            }
            set
            {
                if (!IsManaged)
                {
                    _isDeleted = value;
                    RaisePropertyChanged("IsDeleted");
                }
                else
                {
                    SetBooleanValue("IsDeleted", value);
                }
            }
        }

        /// <summary>
        /// Modification time as DateTime ticks, 100-nanosecond units, so one second equals
        /// 10,000,000 ticks; most mutators set it to the current UTC time.
        /// </summary>
        [Preserve]
        [WovenProperty]
        public long LastModifiedDate
        {
            get
            {
                if (!IsManaged)
                {
                    return _lastModifiedDate;
                }

                // Stored as a 64-bit RealmInteger and unwrapped to long, because tick values far
                // exceed the int range.
                return (long)GetRealmIntegerValue<long>("LastModifiedDate");
            }
            set
            {
                if (!IsManaged)
                {
                    _lastModifiedDate = value;
                    RaisePropertyChanged("LastModifiedDate");
                }
                else
                {
                    SetRealmIntegerValue<long>("LastModifiedDate", value);
                }
            }
        }

        /// <summary>
        /// Cleared by every mutator except SetCloudBoatProfileId and SetIsSynced, the latter
        /// setting it to the value given.
        /// </summary>
        [Preserve]
        [WovenProperty]
        public bool IsSynced
        {
            get
            {
                if (!IsManaged)
                {
                    return _isSynced;
                }

                return GetBooleanValue("IsSynced");
            }
            set
            {
                if (!IsManaged)
                {
                    _isSynced = value;
                    RaisePropertyChanged("IsSynced");
                }
                else
                {
                    SetBooleanValue("IsSynced", value);
                }
            }
        }

        /// <summary>
        /// SetIsSilenced and SetIsBlocked each reset the other flag, so after either call at most
        /// one of IsSilenced and IsBlocked is true.
        /// </summary>
        [Preserve]
        [WovenProperty]
        public bool IsSilenced
        {
            get
            {
                if (!IsManaged)
                {
                    return _isSilenced;
                }

                return GetBooleanValue("IsSilenced");
            }
            set
            {
                if (!IsManaged)
                {
                    _isSilenced = value;
                    RaisePropertyChanged("IsSilenced");
                }
                else
                {
                    SetBooleanValue("IsSilenced", value);
                }
            }
        }

        [Preserve]
        [WovenProperty]
        public bool IsBlocked
        {
            get
            {
                if (!IsManaged)
                {
                    return _isBlocked;
                }

                return GetBooleanValue("IsBlocked");
            }
            set
            {
                if (!IsManaged)
                {
                    _isBlocked = value;
                    RaisePropertyChanged("IsBlocked");
                }
                else
                {
                    SetBooleanValue("IsBlocked", value);
                }
            }
        }

        /// <summary>
        /// Increases the fault count
        /// </summary>
        /// <param name="newTimestamp">The new Timestamp</param>
        public void IncreaseCount(DateTimeOffset newTimestamp)
        {
            // Only a null Id leads to Save here, which assigns an Id and hands the object to the
            // repository before the write below uses this object's Realm.
            if (Id == null)
            {
                Save();
            }

            // All four changes run in one write transaction, so they are stored together or not at
            // all.
            Realm.Write(() =>
            {
                TimeStamp = newTimestamp;
                IsSynced = false;
                // Reads the stored count and writes it back plus one inside the same transaction;
                // starting from 3 the stored value becomes 4.
                FaultCount++;
                // Current time converted to UTC, taken as ticks; the same expression is used by
                // every mutator that stamps a time.
                LastModifiedDate = DateTime.Now.ToUniversalTime().Ticks;
            });
        }

        /// <summary>
        /// Sets if the fault is silenced
        /// </summary>
        /// <param name="value">The new value</param>
        public void SetIsSilenced(bool value)
        {
            // Sets the silenced flag and clears the blocked flag in one transaction; for example
            // SetIsSilenced(true) on a blocked fault leaves IsSilenced true and IsBlocked false,
            // and SetIsSilenced(false) leaves both false.
            Realm.Write(() =>
            {
                IsSilenced = value;
                IsBlocked = false;
                IsSynced = false;
                LastModifiedDate = DateTime.Now.ToUniversalTime().Ticks;
            });
        }

        /// <summary>
        /// Sets if the fault is blocked
        /// </summary>
        /// <param name="value">The new value</param>
        public void SetIsBlocked(bool value)
        {
            // Mirror of SetIsSilenced: SetIsBlocked(true) leaves IsBlocked true and IsSilenced
            // false, and SetIsBlocked(false) leaves both false.
            Realm.Write(() =>
            {
                IsBlocked = value;
                IsSilenced = false;
                IsSynced = false;
                LastModifiedDate = DateTime.Now.ToUniversalTime().Ticks;
            });
        }

        /// <summary>
        /// Updates the fault with the new translations and JSON
        /// </summary>
        /// <param name="baseFaultJSON">The base fault json</param>
        /// <param name="faultTypeId">The fault type id</param>
        /// <param name="failureTypeId">The failure type id</param>
        /// <param name="actionId">The action id</param>
        /// <param name="shortDescriptionId">The short description id</param>
        /// <param name="longDescriptionId">The long description id</param>
        /// <param name="faultTypeText">The fault type text</param>
        /// <param name="failureTypeText">The failure type text</param>
        /// <param name="actionText">The action text</param>
        /// <param name="shortText">The short description text</param>
        /// <param name="longText">The long description text</param>
        /// <param name="translationComplete">Is translation complete</param>
        public void UpdateFaultTranslations(string baseFaultJSON, int faultTypeId, int failureTypeId, int actionId, int shortDescriptionId, int longDescriptionId, string faultTypeText, string failureTypeText, string actionText, string shortText, string longText, bool translationComplete)
        {
            // Replaces the JSON, all five id columns and all five text columns and the completion
            // flag in a single transaction, so a reader sees either the old set or the new set,
            // never a mix.
            Realm.Write(() =>
            {
                BaseFaultJSON = baseFaultJSON;
                IsSynced = false;
                LastModifiedDate = DateTime.Now.ToUniversalTime().Ticks;
                FaultTypeId = faultTypeId;
                FailureTypeId = failureTypeId;
                ActionId = actionId;
                // The short and long description ids from the parameters are stored in the ShortId
                // and LongId columns.
                ShortId = shortDescriptionId;
                LongId = longDescriptionId;
                FaultTypeText = faultTypeText;
                FailureTypeText = failureTypeText;
                ActionText = actionText;
                ShortText = shortText;
                LongText = longText;
                IsTranslationComplete = translationComplete;
            });
        }

        /// <summary>
        /// Saves the fault
        /// </summary>
        public void Save()
        {
            // Assigns a GUID string as primary key when none is set, including the empty-string
            // case, so a fault that already has an Id keeps it on every later save.
            if (string.IsNullOrEmpty(Id))
            {
                Id = Guid.NewGuid().ToString();
            }

            // Creates the repository on first use; later calls reuse the same instance held in
            // _repo.
            if (_repo == null)
            {
                _repo = new RealmRepository<RealmFault>();
            }

            // The repository receives the object with its Id already set, since the key was filled
            // in above.
            _repo.Save(this);
        }

        /// <summary>
        /// Removes the fault
        /// </summary>
        public void Remove()
        {
            // Remove creates the repository the same way as Save if neither has run before on this
            // object.
            if (_repo == null)
            {
                _repo = new RealmRepository<RealmFault>();
            }

            _repo.Remove(this);
        }

        /// <summary>
        /// Sets the cloud boat profile id
        /// </summary>
        /// <param name="value">The new value</param>
        public void SetCloudBoatProfileId(string value)
        {
            // Changes only the profile id: unlike the other mutators it leaves IsSynced and
            // LastModifiedDate as they were.
            Realm.Write(() =>
            {
                CloudBoatProfileId = value;
            });
        }

        /// <summary>
        /// Sets is deleted
        /// </summary>
        /// <param name="value">The new value</param>
        public void SetIsDeleted(bool value)
        {
            // Marks the record deleted or undeleted as a flag; the stored object is kept, and the
            // change clears IsSynced and stamps the time like other edits.
            Realm.Write(() =>
            {
                IsDeleted = value;
                IsSynced = false;
                LastModifiedDate = DateTime.Now.ToUniversalTime().Ticks;
            });
        }

        /// <summary>
        /// Sets the last modified date
        /// </summary>
        /// <param name="value">The new value</param>
        public void SetLastModifiedDate(long value)
        {
            // Uses the caller's tick value instead of the current time, but still clears IsSynced.
            Realm.Write(() =>
            {
                IsSynced = false;
                LastModifiedDate = value;
            });
        }

        /// <summary>
        /// Sets is synced
        /// </summary>
        /// <param name="value">The new value</param>
        public void SetIsSynced(bool value)
        {
            // Sets the sync flag to the value given and stamps the current time, so marking a
            // fault synced also updates LastModifiedDate.
            Realm.Write(() =>
            {
                IsSynced = value;
                LastModifiedDate = DateTime.Now.ToUniversalTime().Ticks;
            });
        }

        /// <summary>
        /// Supplies reflection type info through TypeInfoHelper for RealmFault, as IReflectableType
        /// requires.
        /// </summary>
        public TypeInfo GetTypeInfo()
        {
            return TypeInfoHelper.GetInfo<RealmFault>();
        }

        /// <summary>
        /// Helper named in the Woven attribute on the class; it lets Realm create faults, copy an
        /// unmanaged fault's fields into storage, and read its primary key.
        /// </summary>
        private class RealmHelper : IRealmObjectHelper
        {
            [Preserve]
            public RealmHelper()
            {
            }

            /// <summary>
            /// Returns a fresh unmanaged fault with all fields at their defaults.
            /// </summary>
            public RealmObject CreateInstance()
            {
                return new RealmFault();
            }

            /// <summary>
            /// Copies every backing field except the primary key into Realm storage through the
            /// property setters; the instance is expected to be managed at this point, because
            /// otherwise the setters would only write the fields back into themselves.
            /// </summary>
            [Preserve]
            public void CopyToRealm(RealmObject instance, bool update, bool skipDefaults)
            {
                // The cast throws InvalidCastException if Realm hands over any other RealmObject
                // type.
                var fault = (RealmFault)instance;

                // With skipDefaults false every field is written; with it true, null strings, zero
                // numbers and false flags are skipped, so a fault whose _baseFaultJSON is null
                // leaves that column untouched.
                if (!skipDefaults || fault._baseFaultJSON != null)
                {
                    fault.BaseFaultJSON = fault._baseFaultJSON;
                }

                if (!skipDefaults || fault._sessionId != null)
                {
                    fault.SessionId = fault._sessionId;
                }

                if (!skipDefaults || fault._faultKey != null)
                {
                    fault.FaultKey = fault._faultKey;
                }

                // For numbers the default is 0: with skipDefaults true a _faultId of 0 is not
                // written, while 7 is.
                if (!skipDefaults || fault._faultId != 0)
                {
                    fault.FaultId = fault._faultId;
                }

                // For flags the default is false, so with skipDefaults true only a true value is
                // written.
                if (!skipDefaults || fault._isUniversalFault)
                {
                    fault.IsUniversalFault = fault._isUniversalFault;
                }

                if (!skipDefaults || fault._softwareVersion != null)
                {
                    fault.SoftwareVersion = fault._softwareVersion;
                }

                if (!skipDefaults || fault._failureTypeId != 0)
                {
                    fault.FailureTypeId = fault._failureTypeId;
                }

                if (!skipDefaults || fault._actionId != 0)
                {
                    fault.ActionId = fault._actionId;
                }

                if (!skipDefaults || fault._shortId != 0)
                {
                    fault.ShortId = fault._shortId;
                }

                if (!skipDefaults || fault._longId != 0)
                {
                    fault.LongId = fault._longId;
                }

                if (!skipDefaults || fault._enginePosition != 0)
                {
                    fault.EnginePosition = fault._enginePosition;
                }

                // TimeStamp has no default check and is written in every call whatever
                // skipDefaults says, so an unset timestamp stores the default DateTimeOffset.
                fault.TimeStamp = fault._timeStamp;

                if (!skipDefaults || fault._faultCount != 0)
                {
                    fault.FaultCount = fault._faultCount;
                }

                // A runtime of 0.0 counts as a default and is skipped when skipDefaults is true.
                if (!skipDefaults || fault._engineRuntime != 0d)
                {
                    fault.EngineRuntime = fault._engineRuntime;
                }

                if (!skipDefaults || fault._faultTypeId != 0)
                {
                    fault.FaultTypeId = fault._faultTypeId;
                }

                if (!skipDefaults || fault._faultTypeText != null)
                {
                    fault.FaultTypeText = fault._faultTypeText;
                }

                if (!skipDefaults || fault._failureTypeText != null)
                {
                    fault.FailureTypeText = fault._failureTypeText;
                }

                if (!skipDefaults || fault._actionText != null)
                {
                    fault.ActionText = fault._actionText;
                }

                if (!skipDefaults || fault._shortText != null)
                {
                    fault.ShortText = fault._shortText;
                }

                if (!skipDefaults || fault._longText != null)
                {
                    fault.LongText = fault._longText;
                }

                if (!skipDefaults || fault._isTranslationComplete)
                {
                    fault.IsTranslationComplete = fault._isTranslationComplete;
                }

                if (!skipDefaults || fault._retrievedFromLog)
                {
                    fault.RetrievedFromLog = fault._retrievedFromLog;
                }

                if (!skipDefaults || fault._cloudBoatProfileId != null)
                {
                    fault.CloudBoatProfileId = fault._cloudBoatProfileId;
                }

                if (!skipDefaults || fault._isDeleted)
                {
                    fault.IsDeleted = fault._isDeleted;
                }

                // A LastModifiedDate of 0 ticks counts as a default and is skipped when
                // skipDefaults is true.
                if (!skipDefaults || fault._lastModifiedDate != 0L)
                {
                    fault.LastModifiedDate = fault._lastModifiedDate;
                }

                if (!skipDefaults || fault._isSynced)
                {
                    fault.IsSynced = fault._isSynced;
                }

                if (!skipDefaults || fault._isSilenced)
                {
                    fault.IsSilenced = fault._isSilenced;
                }

                if (!skipDefaults || fault._isBlocked)
                {
                    fault.IsBlocked = fault._isBlocked;
                }
            }

            /// <summary>
            /// Gives Realm the primary key value of an instance, which is how Id reaches storage,
            /// since CopyToRealm does not write it.
            /// </summary>
            [Preserve]
            public bool TryGetPrimaryKeyValue(RealmObject instance, out object value)
            {
                var fault = (RealmFault)instance;
                value = fault.Id;
                // Always reports that a key exists, even when Id is still null.
                return true;
            }
        }
    }
}
