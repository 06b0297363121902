/*
 * Backs a maintenance record page in two modes: viewing an existing record, which can then be
 * switched into editing, and creating a new record for one engine of a diagnostic session. Both
 * constructors set their own fields first and then call Init, which fills the type-to-label map
 * that MaintenanceTypes and SelectedMaintenanceTypeIndex read from. SaveEditCommand drives the
 * flow. On an existing record, the first press only turns on editing and the next press updates,
 * syncs and closes the page. For a new record, the serial number is checked through the cloud
 * service if needed before CreateMaintenanceRecord saves, syncs and closes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using GenericDataAccess;
using GenericDataAccess.Maintenance;
using GenericDataAccess.Profile;
using MobileDiagnosticApp.Controls.Popups;
using MobileDiagnosticApp.Core;
using MobileDiagnosticApp.Core.Contracts;
using MobileDiagnosticApp.Core.Models;
using MobileDiagnosticApp.Core.Services.Sync;
using MobileDiagnosticApp.Globalization.Resx;
using MobileDiagnosticApp.Models;
using MobileDiagnosticApp.Views;
using Plugin.Permissions.Abstractions;
using RealmDAL.Models.Maintenance;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace MobileDiagnosticApp.ViewModels
{
    public class MaintenanceDetailViewModel : BasePageViewModel
    {
        private DisplaySession _selectedSession;
        private IMaintenanceRecord _maintenanceRecord;
        /// <summary>
        /// Defaults to -1 when the caller names no engine. It is passed to GetEngineInfo and stored
        /// as the new record's EngineId.
        /// </summary>
        private int _engineId;
        private string _sessionDate;
        private string _leftBottomButtonText;
        private string _bottomButtonText;
        private List<string> _maintenanceTypes;
        private string _selectedMaintenanceType;
        private string engineName;
        private string _engineSerial;
        private bool _engineSerialVerified;
        private int _selectedMaintenanceTypeIndex;
        private bool _isEditing;
        private string _notes;
        /// <summary>
        /// The keys are enumerated to build MaintenanceTypes, so the order of the Add calls in Init
        /// decides which label sits at each index, and that index is the integer stored as the
        /// record's MaintenanceType.
        /// </summary>
        private Dictionary<GenericDataAccess.Maintenance.MaintenanceType, string> _maintenanceTypeOptions =
            new Dictionary<GenericDataAccess.Maintenance.MaintenanceType, string>();

        /// <summary>
        /// Opens an existing record in view mode: the right button shows Edit, there is no left
        /// button, and serial, notes and type come from the record.
        /// </summary>
        public MaintenanceDetailViewModel(DisplaySession session, IMaintenanceRecord maintenanceRecord)
        {
            _selectedSession = session;
            _maintenanceRecord = maintenanceRecord;

            IsEditing = false;
            // Init receives -1 here, so the EngineName it sets is replaced just below with the
            // name for the record's own EngineId.
            Init(session, -1);

            BottomButtonText = AppResources.Edit.ToUpper();
            LeftBottomButtonText = "";

            EngineSerial = _maintenanceRecord.EngineSerial;
            EngineName = GetEngineNameById(_maintenanceRecord.EngineId);
            Notes = _maintenanceRecord.Notes;
            
            // The type index is applied through the main-thread dispatcher instead of inline. Its
            // setter indexes MaintenanceTypes, which needs the map already filled by Init.
            Device.BeginInvokeOnMainThread(() =>
            {
                SelectedMaintenanceTypeIndex = _maintenanceRecord.MaintenanceType;
            });

        }

        /// <summary>
        /// Starts a new record directly in edit mode with Save and Cancel. If the session has a
        /// data source and the engine reports a non-blank serial, that serial and its verified flag
        /// prefill the form. Otherwise EngineSerial stays null and EngineSerialVerified stays
        /// false, so SaveEdit will verify whatever the user types.
        /// </summary>
        public MaintenanceDetailViewModel(DisplaySession session, int engineId = -1)
        {
            _selectedSession = session;
            _engineId = engineId;
            if (session.Source != null)
            {
                IEngineInfo engine = session.Source.GetEngineInfo(engineId);

                if (!string.IsNullOrWhiteSpace(engine?.SerialNumber))
                {
                    EngineSerial = engine.SerialNumber;
                    EngineSerialVerified = engine.IsVerifiedSerialNumber;
                }
            }
            
            IsEditing = true;
            Init(session, engineId);

            BottomButtonText = AppResources.Save.ToUpper();
            LeftBottomButtonText = AppResources.Cancel.ToUpper();
        }

        /// <summary>
        /// Shared setup for both constructors. It must run only once per instance, because
        /// Dictionary.Add throws on a key already in the map.
        /// </summary>
        private void Init(DisplaySession session, int engineId)
        {
            Title = AppResources.Maintenance;
            SessionDate = session.ConnectionDate;
            EngineName = GetEngineNameById(engineId);

            SaveEditCommand = new Command(async () => await SaveEdit());
            DeleteCommand = new Command(Delete);

            _maintenanceTypeOptions.Add(MaintenanceType.None, AppResources.MaintenanceTypeOther);
            _maintenanceTypeOptions.Add(MaintenanceType.OilChange, AppResources.MaintOil);
            _maintenanceTypeOptions.Add(MaintenanceType.BeltChange, AppResources.MaintBelt);
            _maintenanceTypeOptions.Add(MaintenanceType.Anodes, AppResources.MaintAnodes);
            _maintenanceTypeOptions.Add(MaintenanceType.FuelFilter, AppResources.MaintFuelFilter);
            _maintenanceTypeOptions.Add(MaintenanceType.SparkPlugs, AppResources.MaintSparkPlugs);
            _maintenanceTypeOptions.Add(MaintenanceType.Thermostat, AppResources.MaintThermostat);
            _maintenanceTypeOptions.Add(MaintenanceType.GearcaseLube, AppResources.MaintGearcaseLube);
            _maintenanceTypeOptions.Add(MaintenanceType.ImpellerChange, AppResources.MaintImpeller);
        }

        public string SessionDate
        {
            get { return _sessionDate; }
            set
            {
                _sessionDate = value;
                OnPropertyChanged();
            }
        }

        public string LeftBottomButtonText
        {
            get { return _leftBottomButtonText; }
            set
            {
                _leftBottomButtonText = value;
                OnPropertyChanged();
            }
        }

        public string BottomButtonText
        {
            get { return _bottomButtonText; }
            set
            {
                _bottomButtonText = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The getter rebuilds the list from _maintenanceTypeOptions on every read, so a list
        /// assigned through the setter is not what later reads return. With nine entries, valid
        /// positions are 0 to 8.
        /// </summary>
        public List<string> MaintenanceTypes
        {
            get
            {
                _maintenanceTypes = new List<string>();
                foreach (var type in _maintenanceTypeOptions.Keys)
                {
                    _maintenanceTypes.Add(_maintenanceTypeOptions[type]);
                }

                return _maintenanceTypes;
            }
            set
            {
                _maintenanceTypes = value;
                OnPropertyChanged();
            }
        }

        public string SelectedMaintenanceType
        {
            get { return _selectedMaintenanceType; }
            set
            {
                _selectedMaintenanceType = value;
                OnPropertyChanged();
            }
        }

        public string EngineName
        {
            get { return engineName; }
            set
            {
                engineName = value;
                OnPropertyChanged();
            }
        }

        public string EngineSerial
        {
            get { return _engineSerial; }
            set
            {
                _engineSerial = value;
                OnPropertyChanged();
            }
        }

        public bool EngineSerialVerified
        {
            get { return _engineSerialVerified; }
            set
            {
                _engineSerialVerified = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Also sets SelectedMaintenanceType to the label at that position; for example, index 1
        /// gives the MaintOil text. A value outside 0 to 8 throws from the list indexer.
        /// </summary>
        public int SelectedMaintenanceTypeIndex
        {
            get { return _selectedMaintenanceTypeIndex; }
            set
            {
                _selectedMaintenanceTypeIndex = value;
                SelectedMaintenanceType = MaintenanceTypes[value];
                OnPropertyChanged();
            }
        }
        public bool IsEditing
        {
            get { return _isEditing; }
            set
            {
                _isEditing = value;
                OnPropertyChanged();
            }
        }
        public string Notes
        {
            get { return _notes; }
            set
            {
                _notes = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Three branches, chosen by IsEditing and by whether a record exists: an existing record
        /// in view mode switches to edit mode, an existing record in edit mode is updated and the
        /// page closes, and no record means one is created.
        /// </summary>
        private async Task SaveEdit()
        {
            if (!IsEditing && _maintenanceRecord != null)
            {
                IsEditing = true;
                BottomButtonText = AppResources.Save.ToUpper();
                LeftBottomButtonText = AppResources.Cancel.ToUpper();
            }
            else if (IsEditing && _maintenanceRecord != null)
            {
                //edit
                _maintenanceRecord.UpdateRecord(DateTimeOffset.UtcNow, EngineSerial, SelectedMaintenanceTypeIndex, Notes);
                // Only this record's serial is passed to the sync service after the local update.
                DependencyService.Get<ISyncService>().SyncMaintenance(new List<string>{ EngineSerial });

                await Shell.Current.Navigation.PopAsync();
            }
            else
            {
                // Reached only for new records, where IsEditing is already true from the
                // constructor.
                bool validationResult;
                // A serial already marked verified by the engine skips the cloud check. Any other
                // serial, including one typed by the user, is sent to VerifyEngineSerial.
                if (!EngineSerialVerified)
                {
                    validationResult = await DependencyService.Get<ICloudService>().VerifyEngineSerial(EngineSerial);

                    if (!validationResult)
                    {
                        // On a failed check the user can correct the serial in a popup. Whatever
                        // they confirm is saved with validated false, because validationResult is
                        // still false when the callback runs.
                        await PopupNavigation.Instance.PushAsync(new ModalEntryPage("Unable to verify serial number, please confirm that it is correct before proceeding", "",
                            (s) =>
                            {
                                EngineSerial = s;
                                CreateMaintenanceRecord(validationResult);
                            }, EngineSerial, "Must not be empty"));
                    }
                    else
                    {
                        CreateMaintenanceRecord(validationResult);
                    }
                }
                else
                {
                    validationResult = EngineSerialVerified;
                    CreateMaintenanceRecord(validationResult);
                }
                
            }
        }

        /// <summary>
        /// Bound to DeleteCommand. It only pops the page and does not touch the record or request a
        /// sync.
        /// </summary>
        private async void Delete()
        {
            await Shell.Current.Navigation.PopAsync();
        }

        public ICommand SaveEditCommand { get; private set; }
        public ICommand DeleteCommand { get; set; }

        /// <summary>
        /// Async void, so SaveEdit and the popup callback return before the page pops and cannot
        /// observe its exceptions. The serial-number row has no session (Source is null): its
        /// record has no session or engine data.
        /// </summary>
        private async void CreateMaintenanceRecord(bool validated)
        {
            // Null when the session has no source or the lookup finds no engine. The record then
            // gets null calibration, software and session IDs and 0 engine hours.
            IEngineInfo engine = _selectedSession.Source?.GetEngineInfo(_engineId);
            _maintenanceRecord = new RealmMaintenanceRecord
            {
                CreationDate = DateTimeOffset.UtcNow,
                LastModifiedDate = DateTimeOffset.UtcNow,
                EngineSerial = EngineSerial,
                MaintenanceType = SelectedMaintenanceTypeIndex,
                Notes = Notes,
                Author = DependencyService.Get<ILicenseClientService>().License.DealerNumber,
                EngineCalId = engine?.CalibrationId,
                EngineHours = engine?.Runtime ?? 0,
                EngineSoftwareId = engine?.SoftwareId,
                Replaced = true,
                Source = "MDA",
                SessionId = _selectedSession.Source?.Id,
                EngineId = _engineId,
                SerialNumberVerified = validated
            };

            // Writes the confirmed serial back to the engine when it differs, using the same
            // verified flag, so the session's engine data agrees with the new record.
            if (engine != null && engine.SerialNumber != EngineSerial)
            {
                engine.SetSerialNumber(EngineSerial, validated);
            }
            // Saved locally before the sync request and before the page is popped.
            _maintenanceRecord.Save();
            DependencyService.Get<ISyncService>().SyncMaintenance(new List<string> {EngineSerial});

            await Shell.Current.Navigation.PopAsync();
        }
    }
}
