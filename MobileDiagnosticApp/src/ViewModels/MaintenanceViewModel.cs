/*
 * Opens the two maintenance paths for one session: adding a new entry and viewing past records.
 * Each command first checks the session's engine count. With more than one engine it pushes the
 * engine chooser, and a flag tells the chooser which path to continue. Otherwise it picks one
 * engine id from the session's active flags and pushes the record list or the detail page
 * directly. The session is stored at construction and read again each time a command runs.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using MobileDiagnosticApp.Controls.Popups;
using MobileDiagnosticApp.Core;
using MobileDiagnosticApp.Core.Contracts;
using MobileDiagnosticApp.Core.Models;
using MobileDiagnosticApp.Core.Services.Sync;
using MobileDiagnosticApp.Globalization.Resx;
using MobileDiagnosticApp.Models;
using MobileDiagnosticApp.Views;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MobileDiagnosticApp.ViewModels
{
    public class MaintenanceViewModel : BasePageViewModel
    {
        private DisplaySession _selectedSession;
        private string _sessionDate;
        private bool _canAddEntry = true;

        public MaintenanceViewModel(DisplaySession session)
        {
            Title = AppResources.Maintenance;
            // The commands are created before _selectedSession is assigned, which works because
            // they read it only when executed.
            AddNewEntryCommand = new Command(async () => await AddNewEntry());
            ViewHistoryCommand = new Command(async () => await ViewHistory());
            _selectedSession = session;
            // The date string is copied once here, so the page keeps the connection date it had
            // when the view model was built.
            SessionDate = _selectedSession.ConnectionDate;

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

        public bool CanAddEntry
        {
            get { return _canAddEntry; }
            set
            {
                _canAddEntry = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Only the way the single engine id is chosen differs from AddNewEntry. With no active
        /// engine flag set, history opens for engine 1, while a new entry gets engine 0.
        /// </summary>
        private async Task ViewHistory()
        {
            // With more than one engine the user picks one. The true flag opens that page for
            // history, and false opens it for a new entry.
            if (_selectedSession.EngineCount > 1)
            {
                await Shell.Current.Navigation.PushAsync(new MaintenanceChooseEnginePage(_selectedSession, true));
            }
            else
            {
                // Defaults to engine 1 without checking Eng1Active. The first active flag among
                // engines 2, 3 and 4 wins, in that order.
                int id = 1;
                if (_selectedSession.Eng2Active)
                {
                    id = 2;
                }
                else if (_selectedSession.Eng3Active)
                {
                    id = 3;
                }
                else if (_selectedSession.Eng4Active)
                {
                    id = 4;
                }

                await Shell.Current.Navigation.PushAsync(new MaintenanceChooseRecordPage(_selectedSession, id));
            }
        }

        public ICommand ViewHistoryCommand { get; private set; }
        

        private async Task AddNewEntry()
        {
            if (_selectedSession.EngineCount > 1)
            {
                await Shell.Current.Navigation.PushAsync(new MaintenanceChooseEnginePage(_selectedSession, false));
            }
            else
            {
                // The first active engine from 1 to 4 wins. If none is active, the detail page
                // gets engine id 0.
                int id = 0;
                if (_selectedSession.Eng1Active)
                {
                    id = 1;
                }
                else if (_selectedSession.Eng2Active)
                {
                    id = 2;
                }
                else if (_selectedSession.Eng3Active)
                {
                    id = 3;
                }
                else if (_selectedSession.Eng4Active)
                {
                    id = 4;
                }


                // For example, a single-engine session with only Eng3Active set opens the detail
                // page for engine 3. With Eng1Active and Eng2Active both set, it opens engine 1.
                await Shell.Current.Navigation.PushAsync(new MaintenanceDetailPage(_selectedSession, id));
            }
        }

        public ICommand AddNewEntryCommand { get; private set; }
    }
}
