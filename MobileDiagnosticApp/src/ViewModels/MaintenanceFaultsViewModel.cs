/*
 * Lists the faults recorded for one engine of a session as selectable rows and hands the selection
 * back to the caller. The constructor builds one unselected EngineFault per fault from the session
 * source, and Init can then mark the rows whose keys match a previously chosen collection. Tapping
 * a row flips its IsSelected. Next passes this view model to SaveAndUpdateFaults and then closes
 * the page, so the caller must assign that delegate before Next runs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using GenericDataAccess;
using GenericDataAccess.Faults;
using GenericDataAccess.Maintenance;
using MobileDiagnosticApp.Globalization.Resx;
using MobileDiagnosticApp.Models;
using MobileDiagnosticApp.Views;
using Xamarin.Forms;

namespace MobileDiagnosticApp.ViewModels
{
    public class MaintenanceFaultsViewModel : BasePageViewModel
    {
        private ObservableCollection<EngineFault> _engineFaults;
        private string _sessionDate;
        private Command _itemSelectedCommand;

        /// <summary>
        /// Requires session.Source to be non-null, because GetEngineFaults calls it without a
        /// check.
        /// </summary>
        public MaintenanceFaultsViewModel(DisplaySession session, int engineId)
        {
            NextCommand = new Command(async () => await Next());
            SessionDate = session.ConnectionDate;
            EngineFaults = new ObservableCollection<EngineFault>(GetEngineFaults(session, engineId));
        }

        /// <summary>
        /// obj must be null or an ObservableCollection&lt;EngineFault&gt;; the cast throws for any
        /// other type. Rows are matched by Key rather than by reference, so faults from an earlier
        /// list mark the freshly built rows, and every key passed in must exist in EngineFaults.
        /// </summary>
        public override void Init(object obj)
        {
            base.Init(obj);
            if (obj != null)
            {
                var faults = (ObservableCollection<EngineFault>) obj;

                // If this list is empty, the incoming selection is ignored.
                if (EngineFaults != null && EngineFaults.Count > 0)
                {
                    foreach (var fault in faults)
                    {
                        EngineFaults.FirstOrDefault(t => t.Key == fault.Key).IsSelected = true;
                    }
                }
            }
            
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

        private List<EngineFault> GetEngineFaults(DisplaySession session, int engineId)
        {
            var engineFaults = new List<EngineFault>();
            foreach (var fault in session.Source.GetFaultsForEngineLocation(engineId))
            {
                engineFaults.Add(new EngineFault {Fault = fault, IsSelected = false, Key = fault.FaultKey});
            }
            return engineFaults;
        }

        public Action<object> SaveAndUpdateFaults { get; set; }

        public ObservableCollection<EngineFault> EngineFaults
        {
            get { return _engineFaults; }
            set
            {
                _engineFaults = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Created on first read and reused after that.
        /// </summary>
        public ICommand ItemSelectedCommand
        {
            get
            {
                if (_itemSelectedCommand == null)
                {
                    _itemSelectedCommand = new Command<object>(async (obj) => await HandleItemSelected(obj));
                }

                return _itemSelectedCommand;
            }
        }

        /// <summary>
        /// A null parameter leaves every row unchanged.
        /// </summary>
        private async Task HandleItemSelected(object obj)
        {
            if (obj != null)
            {
                var faultParameter = (EngineFault) obj;
                // Set checked
                faultParameter.IsSelected = !faultParameter.IsSelected;
            }
        }

        /// <summary>
        /// The delegate runs before the pop, while EngineFaults still holds the current selection.
        /// </summary>
        private async Task Next()
        {
            SaveAndUpdateFaults(this);
            await Shell.Current.Navigation.PopAsync();
        }

        public ICommand NextCommand { get; private set; }

        public string Title => AppResources.Maintenance;
    }
}
