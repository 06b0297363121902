/*
 * Base for page view models. It passes an optional engine id to BaseViewModel and supplies
 * CanIconTapCommand, which asks before disconnecting a connected BLE module. Init and
 * ViewIsAppearing are empty hooks that derived view models may override.
 */
using MobileDiagnosticApp.Controls.Popups;
using MobileDiagnosticApp.Core.Contracts;
using MobileDiagnosticApp.Core.Models;
using MobileDiagnosticApp.Globalization.Resx;
using Rg.Plugins.Popup.Services;
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace MobileDiagnosticApp.ViewModels
{
    public class BasePageViewModel : BaseViewModel
    {
        public BasePageViewModel(int? engineId = null)
            : base(engineId)
        {
        }

        /// <summary>
        /// The expression body builds a new Command on every read. When no module is connected,
        /// executing it does nothing.
        /// </summary>
        public override ICommand CanIconTapCommand => new Command(async () =>
        {
            if (DependencyService.Get<IBLEService>().IsModuleConnected)
            {
                // The module name comes from the current profile. Confirming disconnects first,
                // then clears the offline profile, then navigates to the absolute "//HOME" route;
                // Cancel has no action.
                var alertPage = new ModalAlertPage(AppResources.Disconnect, string.Format(AppResources.DisconnectFromModuleDialog, DependencyService.Get<IProfileService>().CurrentProfile.ModuleName), AppResources.OK, async () =>
                {
                    await DependencyService.Get<IBLEService>().Disconnect(false, true);
                    DependencyService.Get<IProfileService>().SetOfflineProfile(null);
                    GoToPageCommand.Execute("//HOME");
                }, AppResources.Cancel, null);

                await PopupNavigation.Instance.PushAsync(alertPage, true);
            }
        });

        public virtual void Init(object obj)
        {
        }

        public virtual void ViewIsAppearing()
        {
        }
    }
}
