/*
 * Lists stored profile sessions for a session browser, newest LastConnection first, as
 * DisplaySession rows. In maintenance mode a placeholder row with no source session is put at the
 * top so records can be reached by serial number instead of by session. ViewIsAppearing rebuilds
 * the list each time the page appears, and MaintenanceSelectionOverride sends the placeholder and
 * real sessions to different pages.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using GenericDataAccess;
using GenericDataAccess.ConnectedModules;
using GenericDataAccess.Profile;
using MobileDiagnosticApp.Core.AppCenter;
using MobileDiagnosticApp.Core.Contracts;
using MobileDiagnosticApp.Globalization.Resx;
using MobileDiagnosticApp.Models;
using MobileDiagnosticApp.Views;
using Xamarin.Forms;
using BaseViewModel = MobileDiagnosticApp.Core.Models.BaseViewModel;

namespace MobileDiagnosticApp.ViewModels
{
    public class SessionBrowserViewModel : BasePageViewModel
    {
        /// <summary>
        /// Kept so that ViewIsAppearing can put the serial-number placeholder back after reloading.
        /// </summary>
        private bool _isMaintenance;
        
        private ObservableCollection<DisplaySession> _sessions;
        public ObservableCollection<DisplaySession> Sessions
        {
            get => _sessions;
            set
            {
                _sessions = value;
                OnPropertyChanged(nameof(Sessions));
            }
        }

        private bool _showResumeButtons;
        public bool ShowResumeButtons
        {
            get => _showResumeButtons;
            set
            {
                _showResumeButtons = value;
                OnPropertyChanged(nameof(ShowResumeButtons));
            }
        }

        public SessionBrowserViewModel(bool showResumeButtons, bool isMaintenance)
        {
            _isMaintenance = isMaintenance;
            ShowResumeButtons = showResumeButtons;
            
            // Both branches apply the same newest-first order; only maintenance mode adds the
            // placeholder and uses the maintenance title.
            if(!isMaintenance)
            {
                Title = AppResources.Sessions;
                Sessions = new ObservableCollection<DisplaySession>(DependencyService.Get<IRepositoryHelper>()
                    .GetAllFromRepository<IProfileSession>().OrderByDescending(p => p.LastConnection)
                    .Select(ps => new DisplaySession(ps)));
            }
            else
            {
                var list = DependencyService.Get<IRepositoryHelper>()
                    .GetAllFromRepository<IProfileSession>().OrderByDescending(p => p.LastConnection)
                    .Select(ps => new DisplaySession(ps))
                    .ToList();
                // The placeholder is the only row with a null source, and
                // MaintenanceSelectionOverride uses that null to tell it apart from real sessions.
                list.Insert(0, new DisplaySession(null){Name = AppResources.SerialNumber, ConnectionDate = AppResources.RefBySerial});
                Sessions = new ObservableCollection<DisplaySession>(list);
                Title = AppResources.Maintenance;
            }
        }
        
        public async void MaintenanceSelectionOverride(DisplaySession session)
        {
            // A null source means the serial-number placeholder was chosen; any other row opens
            // the maintenance page for that session.
            if(session.Source == null)   //Serial Number
            {
                await Shell.Current.Navigation.PushAsync(new MaintenanceChooseRecordPage(session, 1));
            }
            else
            {
                await Shell.Current.Navigation.PushAsync(new MaintenancePage(session));
            }
        }

        public override void ViewIsAppearing()
        {
            base.ViewIsAppearing();
            // The same collection instance is cleared and refilled rather than replaced, so a view
            // bound to Sessions sees item changes without a Sessions property change.
            Sessions.Clear();
            var list = DependencyService.Get<IRepositoryHelper>()
                .GetAllFromRepository<IProfileSession>().OrderByDescending(p => p.LastConnection)
                .Select(ps => new DisplaySession(ps))
                .ToList();
            // The placeholder is added again here because Clear removed it along with the
            // sessions.
            if(_isMaintenance)
            {
                list.Insert(0, new DisplaySession(null){Name = AppResources.SerialNumber, ConnectionDate = AppResources.RefBySerial});
            }

            foreach(DisplaySession item in list)
            {
                Sessions.Add(item);
            }
        }
    }
}
