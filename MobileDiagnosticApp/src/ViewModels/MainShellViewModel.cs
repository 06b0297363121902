/*
 * Applies the device culture to the app's resources on iOS and Android, then copies the cloud
 * service's login state, greeting and email into bindable properties for the shell. The report
 * command uses the profile service's current session, or pushes a session browser whose callback
 * pops itself and continues with the chosen session's Source. A yes/no popup then asks about
 * photos. Yes opens a modal photo picker whose callback pops it and generates the report with the
 * photos; no generates it without photos. The logout command disconnects a connected BLE module,
 * logs out of the cloud and replaces the main page with the welcome page.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using GenericDataAccess;
using MobileDiagnosticApp.Globalization;
using MobileDiagnosticApp.Globalization.Resx;
using Xamarin.Essentials;
using Xamarin.Forms;
using MobileDiagnosticApp.Core.Contracts;
using MobileDiagnosticApp.Core.Models;
using MobileDiagnosticApp.Core.Services;
using MobileDiagnosticApp.Models;
using MobileDiagnosticApp.Views;
using GenericDataAccess.Profile;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Rg.Plugins.Popup.Services;
using MobileDiagnosticApp.Controls.Popups;
using Device = Xamarin.Forms.Device;

namespace MobileDiagnosticApp.ViewModels
{
    public class MainShellViewModel : BaseViewModel
    {
        private string _userGreeting;
        private string _userEmail;

        private bool _isUserLoggedIn;

        private ICloudService _cloud;

        public MainShellViewModel() : base()
        {
            // The culture is read and applied only on iOS and Android, and before the greeting
            // resource is formatted below, so the greeting uses that culture.
            if (Device.RuntimePlatform == Device.iOS || Device.RuntimePlatform == Device.Android) 
            {
                var culture = DependencyService.Get<ILocalize>().GetCurrentCultureInfo();
                AppResources.Culture = culture;
                DependencyService.Get<ILocalize>().SetLocale(culture);
                SystemLog.Instance.Info("User Language and Region has changed: " + culture);
            }

            // These locals keep their defaults if any step in the try throws, for example when the
            // cloud service or its UserProfile is missing. Each property is then set once after
            // the try.
            var isLoggedIn = false;
            var userGreeting = string.Empty;
            var userEmail = string.Empty;

            try
            {
                _cloud = DependencyService.Get<ICloudService>();
                isLoggedIn = _cloud.IsUserAuthenticated;
                // FirstName is formatted into the localized greeting string.
                userGreeting = string.Format(AppResources.UserGreeting, _cloud.UserProfile.FirstName);
                userEmail = _cloud.UserProfile.Email;
            }
            catch (Exception) { }

            IsUserLoggedIn = isLoggedIn;
            UserGreeting = userGreeting;
            UserEmail = userEmail;
        }
        /// <summary>
        /// The flyout is closed before navigating, so the browser page or popup shows over the
        /// content.
        /// </summary>
        public ICommand ReportCommand => new Command(async () =>
        {
            var session = DependencyService.Get<IProfileService>().CurrentSession;
            Shell.Current.FlyoutIsPresented = false;
            if (session == null)
            {
                // The browser is given BrowserCallback, which continues the report flow with the
                // session picked there.
                await Shell.Current.Navigation.PushAsync(new SessionBrowserPage(BrowserCallback));
            }
            else
            {
                PromptForPhotos(session);
            }
        });
        /// <summary>
        /// Pops the session browser before prompting, then passes on the IProfileSession held in
        /// the DisplaySession's Source.
        /// </summary>
        private async void BrowserCallback(DisplaySession session)
        {
            await Shell.Current.Navigation.PopAsync();
            PromptForPhotos(session.Source);
        }

        /// <summary>
        /// The yes action opens the photo picker modally with PhotoCallback as its continuation.
        /// The no action goes straight to generating the report with no photos.
        /// </summary>
        private async void PromptForPhotos(IProfileSession session)
        {
            await PopupNavigation.Instance.PushAsync(new ModalAlertPage(AppResources.AddPhotos, AppResources.AddPhotosToReport, AppResources.Yes, async () =>
            {
                await Shell.Current.Navigation.PushModalAsync(new PhotoSelectionPage(session, PhotoCallback));
            }, AppResources.No, () =>
            {
                GenerateReportAndOpen(session);
            }));
        }

        /// <summary>
        /// Pops the photo picker before generating, so the activity popup and the PDF do not open
        /// behind it.
        /// </summary>
        private async void PhotoCallback(IProfileSession session, List<MediaFile> photoList)
        {
            await Shell.Current.Navigation.PopModalAsync();
            GenerateReportAndOpen(session, photoList);
        }

        /// <summary>
        /// The activity popup is pushed before generation and popped after it; the PDF opens only
        /// after the popup is gone. If generation throws or storage permission is refused, the popup
        /// is popped and no PDF opens; a thrown error is logged.
        /// </summary>
        private async void GenerateReportAndOpen(IProfileSession session, List<MediaFile> optionalPhotos = null)
        {
            await PopupNavigation.Instance.PushAsync(new ModalActivityIndicator());
            string filename;
            try
            {
                filename = await DependencyService.Get<IReportService>().GenerateReport(session, optionalPhotos);
            }
            catch (Exception ex)
            {
                SystemLog.Instance.Error("MainShellViewModel.GenerateReportAndOpen msg: " + ex.Message);
                return;
            }
            finally
            {
                await PopupNavigation.Instance.PopAsync();
            }
            // An empty name means storage permission was refused and no report was written.
            if (!string.IsNullOrEmpty(filename))
                DependencyService.Get<IMethods>().OpenPdf(filename);
        }

        /// <summary>
        /// The BLE module is disconnected only when it reports a connection. Replacing MainPage
        /// with WelcomePage discards the shell and its navigation stack.
        /// </summary>
        public ICommand LogoutCommand => new Command(async () =>
        {
            if (DependencyService.Get<IBLEService>().IsModuleConnected)
            {
                await DependencyService.Get<IBLEService>().Disconnect(false, true);
            }

            await DependencyService.Get<ICloudService>().LogOut();
            Application.Current.MainPage = new WelcomePage();
        });

        /// <summary>
        /// Each of these setters raises a change notification on every assignment, even when the
        /// value is unchanged.
        /// </summary>
        public bool IsUserLoggedIn
        {
            get => _isUserLoggedIn;

            set
            {
                _isUserLoggedIn = value;
                OnPropertyChanged();
            }
        }

        public string UserEmail
        {
            get => _userEmail;
            set
            {
                _userEmail = value;
                OnPropertyChanged();
            }
        }

        public string UserGreeting
        {
            get => _userGreeting;

            set 
            { 
                _userGreeting = value;
                OnPropertyChanged();
            }
        }
    }
}
