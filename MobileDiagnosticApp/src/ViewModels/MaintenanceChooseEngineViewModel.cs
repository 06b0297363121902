/*
 * Lists the engines active in a maintenance session, each with the number of locally stored
 * maintenance records whose engine serial matches that engine's serial in the session Source.
 * Selecting an engine either opens that engine's record list (history mode) or opens a new
 * maintenance detail page. In history mode, an engine with no records does nothing when tapped.
 * ChooseEngineOption is the row model, and its CellDisplay adds the record count only in history
 * mode.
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
    public class MaintenanceChooseEngineViewModel : BasePageViewModel
    {
        private ObservableCollection<ChooseEngineOption> _engines;
        private DisplaySession _session;
        private Dictionary<int, string> _engineOptions;
        private bool _isViewHistory;
        private string _sessionDate;

        public MaintenanceChooseEngineViewModel(DisplaySession session, bool isViewHistory = false)
        {
            Title = AppResources.Maintenance;
            _session = session;
            _isViewHistory = isViewHistory;

            SessionDate = _session.ConnectionDate;

            // Keys are only the engine numbers from 1 to 4 whose active flag is set; a session
            // with none active gives an empty Engines list.
            _engineOptions = new Dictionary<int, string>();
            if (_session.Eng1Active)
                _engineOptions.Add(1, BaseViewModel.GetEngineNameById(1));

            if (_session.Eng2Active)
                _engineOptions.Add(2, BaseViewModel.GetEngineNameById(2));

            if (_session.Eng3Active)
                _engineOptions.Add(3, BaseViewModel.GetEngineNameById(3));

            if (_session.Eng4Active)
                _engineOptions.Add(4, BaseViewModel.GetEngineNameById(4));

            Engines = new ObservableCollection<ChooseEngineOption>();

            // All maintenance records are loaded once and filtered in memory for each engine by
            // comparing EngineSerial with the serial number that session.Source reports for that
            // engine number.
            var record = DependencyService.Get<IRepositoryHelper>().GetAllFromRepository<IMaintenanceRecord>();
            var list = new List<IMaintenanceRecord>();
            foreach (var engineId in _engineOptions.Keys)
            {
                // forEngine is a deferred query that is run by Count() below. For example, two
                // records carrying engine 1's serial give that row a count of 2.
                var forEngine = record.Where(r => r.EngineSerial == session.Source.GetEngineInfo(engineId).SerialNumber);
                list.AddRange(record.Where(r => r.EngineSerial == session.Source.GetEngineInfo(engineId).SerialNumber));
                Engines.Add(new ChooseEngineOption
                {
                    EngineName = _engineOptions[engineId],
                    RecordCountForEngine = forEngine.Count(),
                    EngineId = engineId,
                    IsViewHistory = _isViewHistory
                });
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

        public ObservableCollection<ChooseEngineOption> Engines
        {
            get => _engines;
            set
            {
                _engines = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The command is built on first access and cached, so every binding read gets the same
        /// instance.
        /// </summary>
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
        /// obj is the tapped ChooseEngineOption and is cast directly; a null selection is ignored.
        /// </summary>
        private async Task HandleItemSelected(object obj)
        {
            if (obj != null)
            {
                var selectedEngine = (ChooseEngineOption)obj;
                // In history mode, an engine with a zero count has nothing to browse, so the tap
                // is ignored before any navigation.
                if (_isViewHistory && selectedEngine.RecordCountForEngine == 0)
                    return;

                var engineId = selectedEngine.EngineId;
                // History mode opens the record list for the engine; otherwise a detail page for
                // the engine is opened with no existing record.
                if (_isViewHistory)
                {
                    await Shell.Current.Navigation.PushAsync(new MaintenanceChooseRecordPage(_session, engineId));
                }
                else
                {
                    await Shell.Current.Navigation.PushAsync(new MaintenanceDetailPage(_session, engineId));
                }
            }
        }
    }

    public class ChooseEngineOption
    {
        public string EngineName { get; set; }
        public int RecordCountForEngine { get; set; }
        public int EngineId { get; set; }
        public bool IsViewHistory { get; set; }

        /// <summary>
        /// With EngineName "A" and a count of 3, history mode shows "A - 3" and the other mode
        /// shows "A".
        /// </summary>
        public string CellDisplay
        {
            get
            {
                if (IsViewHistory)
                    return string.Format("{0} - {1}", EngineName, RecordCountForEngine);
                return EngineName;
            }
        }
    }
}
