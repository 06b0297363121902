/*
 * Shows one engine's maintenance records for a session, newest first. The constructor looks up the
 * engine's serial number in the session Source. Each time the view appears, entries fetched from
 * the cloud for that serial are mapped, saved locally and read back with all stored records, then
 * filtered by serial, sorted by creation date descending and bound to MaintenanceRecords. Tapping
 * a record opens its detail page, and AddNewCommand opens a blank detail page for the same session
 * and engine. IsBusy is raised while records load.
 */
using MobileDiagnosticApp.Globalization.Resx;
using MobileDiagnosticApp.Models;
using MobileDiagnosticApp.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Rg.Plugins.Popup.Services;
using Device = Xamarin.Forms.Device;
using Xamarin.Forms;
using MobileDiagnosticApp.Core.Contracts;
using Xamarin.Essentials;
using MobileDiagnosticApp.Controls.Popups;
using GenericDataAccess;
using GenericDataAccess.Maintenance;
using MobileDiagnosticApp.Core.Models;
using MobileDiagnosticApp.Core.Models.Maintenance;
using System.Linq;

namespace MobileDiagnosticApp.ViewModels
{
    public class MaintenanceChooseRecordViewModel : BasePageViewModel
    {
        private Dictionary<MaintenanceType, string> _maintenanceTypeOptions;
        private ObservableCollection<IMaintenanceRecord> _maintenanceRecords;
        private DisplaySession _session;
        private int _engineId;

        private string _serialNumber;
        private string _engineTypeName;
        private string _sessionDate;

        public ICommand AddNewCommand { get; set; }

        /// <summary>
        /// The records are those of the engine's serial number in the session; the serial-number
        /// row of the maintenance browser has no session source, so its list starts empty.
        /// </summary>
        public MaintenanceChooseRecordViewModel(DisplaySession session, int engineId)
        {
            Title = AppResources.Maintenance;
            _session = session;
            _engineId = engineId;
            // The null-conditionals give null when Source or the engine info is missing, and
            // ViewIsAppearing then skips loading altogether.
            _serialNumber = session.Source?.GetEngineInfo(engineId)?.SerialNumber;
            SessionDate = session.ConnectionDate;
            EngineTypeName = GetEngineNameById(engineId);
            AddNewCommand = new Command(AddNew);
        }

        public string EngineTypeName
        {
            get => _engineTypeName;
            set
            {
                _engineTypeName = value;
                OnPropertyChanged();
            }
        }

        public string SessionDate
        {
            get => _sessionDate;
            set
            {
                _sessionDate = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Cloud entries are saved to the local repository before it is read back. The returned
        /// list therefore holds newly downloaded entries along with records already stored for the
        /// serial.
        /// </summary>
        private async Task<List<IMaintenanceRecord>> GetMaintenanceRecords(string serialNumber)
        {
            IsBusy = true;
            var cloudService = DependencyService.Get<ICloudService>();
            var results = await cloudService.GetMaintenanceByEngineSerial(serialNumber);
            // null (offline, not signed in or a failed request) leaves the local records alone.
            foreach (var result in results ?? new List<MaintenanceEntry>())
            {
                var mainRecord = MaintenanceRecordMapper.MapToMaintenanceRecord(result);
                mainRecord.Save();
            }

            var record = DependencyService.Get<IRepositoryHelper>().GetAllFromRepository<IMaintenanceRecord>();
            // Filtering and sorting run only on a non-empty list. A null result becomes an empty
            // list, so the caller can always build a collection from it.
            if (record != null && record.Count > 0)
            {
                // Newest first: a record created on a later date is listed above one created
                // earlier.
                record = record.Where(t => t.EngineSerial == serialNumber).OrderByDescending(t => t.CreationDate).ToList();
            }
            if (record == null)
            {
                record = new List<IMaintenanceRecord>();
            }
            IsBusy = false;
            return record;
        }

        /// <summary>
        /// No record is passed, so the detail page starts a new entry for this session and engine.
        /// </summary>
        private async void AddNew()
        {
            await Shell.Current.Navigation.PushAsync(new MaintenanceDetailPage(_session, _engineId));
        }

        public ObservableCollection<IMaintenanceRecord> MaintenanceRecords
        {
            get => _maintenanceRecords;
            set
            {
                _maintenanceRecords = value;
                OnPropertyChanged();
            }
        }

        private Command _itemSelectedCommand;
        public ICommand ItemSelectedCommand
        {
            get
            {
                if (_itemSelectedCommand == null)
                {
                    _itemSelectedCommand = new Command(async (object obj) =>
                    {
                        await HandleItemSelected(obj);
                    });
                }

                return _itemSelectedCommand;
            }
        }

        /// <summary>
        /// obj is the tapped IMaintenanceRecord, and the detail page opens on that existing record;
        /// a null selection is ignored.
        /// </summary>
        private async Task HandleItemSelected(object obj)
        {
            if (obj != null)
            {
                var selectedRecord= (IMaintenanceRecord)obj;
                await Shell.Current.Navigation.PushAsync(new MaintenanceDetailPage(_session, selectedRecord));
            }
        }

        /// <summary>
        /// Records are reloaded on every appearance, so entries saved on a detail page show up
        /// after navigating back. The whole collection is replaced, which raises one change
        /// notification.
        /// </summary>
        public override async void ViewIsAppearing()
        {
            base.ViewIsAppearing();
            if (!string.IsNullOrWhiteSpace(_serialNumber))
            {
                var records = await GetMaintenanceRecords(_serialNumber);
                MaintenanceRecords = new ObservableCollection<IMaintenanceRecord>(records);
            }
        }
    }
}
