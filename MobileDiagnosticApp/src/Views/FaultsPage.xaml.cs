/*
 * Shows a list of faults through a FaultsViewModel and opens a detail page when a fault is tapped.
 * On a tap, the cloud service is checked first: if no user is authenticated, a login popup is
 * offered instead of navigating. Appearing and disappearing are passed on to the view model, which
 * each constructor with arguments creates and binds.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using MobileDiagnosticApp.Core;
using MobileDiagnosticApp.Core.Contracts;
using MobileDiagnosticApp.Core.AppCenter;
using MobileDiagnosticApp.Globalization.Resx;
using MobileDiagnosticApp.Models;
using MobileDiagnosticApp.ViewModels;
using MobileDiagnosticApp.Controls.Popups;

using Rg.Plugins.Popup.Services;

namespace MobileDiagnosticApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FaultsPage : BasePage
    {
        #region View Models
        /// <summary>
        /// Set only by the constructors that take arguments; the lifecycle overrides call into it.
        /// </summary>
        private FaultsViewModel _viewModel;
        #endregion
        public FaultsPage(int engineId, bool isActive) : base(true)
        {
            InitializeComponent();
            this.BindingContext = _viewModel = new FaultsViewModel(engineId, isActive);
        }

        public FaultsPage(string sessionId, int engineId) : base(false)
        {
            InitializeComponent();
            this.BindingContext = _viewModel = new FaultsViewModel(sessionId, engineId);
        }

        public FaultsPage(string sessionId) : base(true)
        {
            InitializeComponent();
            this.BindingContext = _viewModel = new FaultsViewModel(sessionId);
            // Only this session-only variant hides the Shell tab bar for the page.
            Shell.SetTabBarIsVisible(this, false);
        }

        public FaultsPage()
        {
        }
        async void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection at the end raises this event again with a null item, which
            // this check ignores.
            if (e.SelectedItem != null)
            {
                var cloud = DependencyService.Get<ICloudService>();
                if (!cloud.IsUserAuthenticated) // If the User doesnt have permission, show a modalPopup that will offer logging in
                {
                    ModalAlertPage Modal = new ModalAlertPage(AppResources.FaultDetail, AppResources.FaultLogInToAccessDetailedInfo, AppResources.LogInButton, async () =>
                    {
                        // The indicator covers the wait for LoginAsync and is taken down once it
                        // returns, whatever the result.
                        await PopupNavigation.Instance.PushAsync(new ModalActivityIndicator(), true);
                        (bool success, string message) = await cloud.LoginAsync();
                        // The check avoids popping when the popup stack is already empty.
                        if (PopupNavigation.Instance.PopupStack.Any())
                            await PopupNavigation.Instance.PopAsync(false);

                        // Only a failure whose message is "error" shows the timeout alert; other
                        // failures close without notice.
                        if (!success && message == "error")
                            await PopupNavigation.Instance.PushAsync(new ModalAlertPage(AppResources.Error, AppResources.LoginAttemptTimedOutCheckInternetConnection,
                                AppResources.OK, null, false), true);

                    }, AppResources.Cancel, null);
                    await PopupNavigation.Instance.PushAsync(Modal, true);
                }
                else
                {
                    // The selected item is cast to DisplayFault, so the list must hold that type.
                    await Shell.Current.Navigation.PushAsync(new FaultDetailPage((DisplayFault)e.SelectedItem));
                    MetricsManager.TrackEvent(eEventCategory.Other, "Fault Detail Page Requested");
                }
            }
            // Manually deselect item.
            ((ListView)sender).SelectedItem = null;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _viewModel.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            _viewModel.OnDisappearing();
        }
    }
}
