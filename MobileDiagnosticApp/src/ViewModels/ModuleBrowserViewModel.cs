/*
 * Lists the stored boat profiles as display modules, most recent connection first, and lets the
 * user forget one after confirming in a popup. The list is built in the constructor and rebuilt in
 * place whenever the view appears or a module is forgotten. Forgetting disconnects first if the
 * module belongs to the current profile and is connected, then broadcasts the module name, removes
 * the stored profile and refreshes the list.
 */
using GenericDataAccess;
using GenericDataAccess.Profile;

using MobileDiagnosticApp.Controls.Popups;
using MobileDiagnosticApp.Core.Contracts;
using MobileDiagnosticApp.Globalization.Resx;
using MobileDiagnosticApp.Models;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;

using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace MobileDiagnosticApp.ViewModels
{
    public class ModuleBrowserViewModel : BasePageViewModel
    {
        ObservableCollection<DisplayModule> _modules;
        public ICommand ForgetCommand { get; }

        public ObservableCollection<DisplayModule> Modules
        {
            get => _modules;
            set
            {
                _modules = value;
                OnPropertyChanged(nameof(Modules));
            }
        }

        bool _showResumeButtons;
        public bool ShowResumeButtons
        {
            get => _showResumeButtons;
            set
            {
                _showResumeButtons = value;
                OnPropertyChanged(nameof(ShowResumeButtons));
            }
        }

        public ModuleBrowserViewModel(bool showResumeButtons) : base()
        {
            ShowResumeButtons = showResumeButtons;
            Title = AppResources.Modules;
            // Modules is assigned a collection only here; later refreshes clear and refill this
            // same instance.
            Modules = new ObservableCollection<DisplayModule>(DependencyService.Get<IRepositoryHelper>().GetAllFromRepository<IBoatProfile>().OrderByDescending(p => p.LastConnection).Select(ps => new DisplayModule(ps)));
            
            ForgetCommand = new Command(async (sender) =>
            {
                // The command parameter must be a DisplayModule; anything else, including null, is
                // ignored.
                if(!(sender is DisplayModule module))
                    return;

                await PopupNavigation.Instance.PushAsync(new ModalAlertPage(module.ModuleName, AppResources.ForgetThisModule, AppResources.OK, async () =>
                {
                    var ps = DependencyService.Get<IProfileService>();
                    var bles = DependencyService.Get<IBLEService>();
                    // A disconnect is needed only when the forgotten module is the current
                    // profile's module and BLE is connected; the offline profile is cleared after
                    // the disconnect finishes.
                    if (ps.CurrentProfile?.ModuleName == module.ModuleName && bles.IsModuleConnected)
                    {
                        await bles.Disconnect(showAlert:false);
                        ps.SetOfflineProfile(null);
                    }

                    // Subscribers receive the module name before its stored profile is removed.
                    MessagingCenter.Send(this, "FORGET_MODULE", module.ModuleName);

                    module.Source.Remove();
                    
                    UpdateModuleList();
                }, AppResources.Cancel, null), true);
            });
        }

        public override void ViewIsAppearing()
        {
            base.ViewIsAppearing();

            // Re-reading on every appearance shows profile changes made on other pages, in current
            // connection order.
            UpdateModuleList();
        }

        void UpdateModuleList()
        {
            // Clearing and re-adding keeps the same collection, so bound views update through
            // collection notifications rather than a Modules property change.
            Modules.Clear();
            foreach (var mod in DependencyService.Get<IRepositoryHelper>().GetAllFromRepository<IBoatProfile>().OrderByDescending(p => p.LastConnection).Select(ps => new DisplayModule(ps)))
            {
                Modules.Add(mod);
            }
        }
    }
}
