/*
 * Boots the Xamarin.Forms application and decides which page it opens with. The static constructor
 * runs first: it seeds a persisted "MandatoryUpdate" flag, sets up a shared Flurl HttpClient
 * factory and attaches the App Center crash-report handlers. The instance constructor resolves the
 * license, cloud and connectivity services and shows a loading placeholder. OnStart then starts
 * App Center, applies the saved theme, subscribes to language and unlock messages and keeps a
 * persisted device ID. It then picks the main page from the license status: an error page, login
 * plus re-registration, the shell, or the registration page. OnSleep and OnResume only switch the
 * shared foreground/background state.
 */
using GenericDataAccess;
using Microsoft.AppCenter;
using MobileDiagnosticApp.Core.Contracts;
using MobileDiagnosticApp.Core.Handlers;
using MobileDiagnosticApp.Core.Models;
using MobileDiagnosticApp.Core.Models.License;
using MobileDiagnosticApp.Core.Models.Phone;
using MobileDiagnosticApp.Core.Services;
using MobileDiagnosticApp.Themes;
using MobileDiagnosticApp.Views;
using Plugin.Connectivity;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

[assembly: XamlCompilation(XamlCompilationOptions.Compile)]

namespace MobileDiagnosticApp
{
    public partial class App : Application
    {
        #region Members

        /// <summary>
        /// Resolved once in the instance constructor through DependencyService and used by OnStart
        /// and the private license helpers.
        /// </summary>
        private readonly ILicenseClientService _licenseClientService;
        private readonly ICloudService _cloudService;
        /// <summary>
        /// Used only by AutoValidateLicense, to tell "no internet at all" apart from "internet up
        /// but license server unreachable".
        /// </summary>
        private readonly IInternetConnectionStatus _internetConnectionStatus;
        /// <summary>
        /// Tag given to every AppCenterLog call in this class, so its log entries can be filtered
        /// together.
        /// </summary>
        private const string LogTag = "MobileDiagnosticApp";
        /// <summary>
        /// Combined with iosKey into the "android=...;ios=..." key string passed to AppCenter.Start
        /// in OnStart.
        /// </summary>
        private const string androidKey = "<APP_CENTER_ANDROID_SECRET>";
        private const string iosKey = "<APP_CENTER_IOS_SECRET>";

        #endregion Members

        #region Constructor

        static App()
        {
            // The property comes back as a string; a null or empty value means it has never been
            // stored.
            var mandatoryUpdateRequired = DependencyService.Get<IRepositoryHelper>().GetProperty("MandatoryUpdate");

            //Initialize application wide HttpClient
            Flurl.Http.FlurlHttp.Configure(settings => settings.HttpClientFactory = new HttpClientFactory());

            if (string.IsNullOrEmpty(mandatoryUpdateRequired))
            {
                // Seeds the flag to "false" so later readers get a defined value; an existing
                // value, including "true", is left as it is.
                DependencyService.Get<IRepositoryHelper>().SetProperty("MandatoryUpdate", "false");
            }

            // Handlers are attached only while App Center is unconfigured; AppCenter.Start in
            // OnStart configures it, so these subscriptions are in place before the service
            // starts.
            if (!AppCenter.Configured)
            {
                Microsoft.AppCenter.Crashes.Crashes.SendingErrorReport += SendingErrorReportHandler;
                Microsoft.AppCenter.Crashes.Crashes.SentErrorReport += SentErrorReportHandler;
                Microsoft.AppCenter.Crashes.Crashes.FailedToSendErrorReport += FailedToSendErrorReportHandler;
                // Supplies the system log text that is attached to each crash report sent.
                Microsoft.AppCenter.Crashes.Crashes.GetErrorAttachments += GetErrorAttachments;
            }
        }

        /// <summary>
        /// Only resolves services and shows a placeholder; the real first page is chosen later in
        /// OnStart.
        /// </summary>
        public App()
        {
            InitializeComponent();

            _licenseClientService = DependencyService.Get<ILicenseClientService>();
            _cloudService = DependencyService.Get<ICloudService>();
            _internetConnectionStatus = DependencyService.Get<IInternetConnectionStatus>();

            // Temporary page, replaced by OnStart once the license check has decided between the
            // shell, a registration page or an error page.
            MainPage = new ContentPage
            {
                Content = new Label
                {
                    Text = "LOADING",
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                }
            };
        }

        /// <summary>
        /// Always ends by replacing MainPage with a fresh AppShell. With resetLocale true, it first
        /// reapplies the device culture, disconnects a connected BLE module and detaches the old
        /// shell's view models from messaging.
        /// </summary>
        private async Task CreateMainPage(bool resetLocale = false)
        {
            // Reset UI to initial state before relaunching the welcome page
            if (resetLocale)
            {
                if (Device.RuntimePlatform == Device.iOS || Device.RuntimePlatform == Device.Android)
                {
                    // Applies the same culture to the resource strings and the platform locale, so
                    // the rebuilt shell shows text in the newly chosen language.
                    var ci = DependencyService.Get<Globalization.ILocalize>().GetCurrentCultureInfo();
                    Globalization.Resx.AppResources.Culture = ci;
                    DependencyService.Get<Globalization.ILocalize>().SetLocale(ci);
                    SystemLog.Instance.Info("User Language and Region has changed: " + ci);
                }

                var bleService = DependencyService.Get<IBLEService>();
                // Disconnects only a module that is currently connected; otherwise the BLE service
                // is left untouched.
                if (bleService.IsModuleConnected)
                {
                    await bleService.Disconnect(false, true);
                }

                // Walks three levels (shell children, their sections, then each content's page)
                // and unsubscribes every BaseViewModel found. Without this, the old view models
                // would keep reacting to MessagingCenter messages after the shell is replaced.
                if (MainPage is AppShell shell)
                {
                    foreach (var item in shell.LogicalChildren)
                    {
                        var bindable = item as BindableObject;
                        var itemViewModel = bindable?.BindingContext as BaseViewModel;
                        itemViewModel?.UnsubscribeFromMessages();

                        if (bindable is ShellItem shellItem)
                        {
                            foreach (var section in shellItem.Items)
                            {
                                var baseViewModel = section.BindingContext as BaseViewModel;
                                baseViewModel?.UnsubscribeFromMessages();

                                foreach (var content in section.Items)
                                {
                                    // The cast exposes the content's Page; null-conditionals skip
                                    // content whose page has not been created or whose context is
                                    // not a BaseViewModel.
                                    var viewModel = ((IShellContentController)content)?.Page?.BindingContext as BaseViewModel;
                                    viewModel?.UnsubscribeFromMessages();
                                }
                            }
                        }
                    }
                }
            }

            MainPage = new AppShell();
        }

        #endregion Constructor

        #region Protected Base Members

        /// <summary>
        /// Runs the startup sequence: App Center, then theme, then message subscriptions, then
        /// device ID, then license routing. Every license branch ends by setting MainPage or
        /// delegating that to AutoValidateLicense.
        /// </summary>
        protected override async void OnStart()
        {
            // PhoneStatus holds shared static state; OnSleep and OnResume toggle the same value
            // afterwards.
            PhoneStatus.ApplicationState = AppState.Foreground;

            // Handlers for status changes (optional)
            AppCenter.LogLevel = LogLevel.Verbose;
            // Set before AppCenter.Start. ShouldProcess accepts every report, and
            // ConfirmationHandler answers with AlwaysSend, so reports go out without a user
            // prompt.
            Microsoft.AppCenter.Crashes.Crashes.ShouldProcessErrorReport = ShouldProcess;
            Microsoft.AppCenter.Crashes.Crashes.ShouldAwaitUserConfirmation = ConfirmationHandler;
            AppCenter.Start($"android={androidKey};ios={iosKey}", typeof(Microsoft.AppCenter.Analytics.Analytics), typeof(Microsoft.AppCenter.Crashes.Crashes));
            // These awaited continuations only log: the install ID, whether the last session
            // crashed, and that crash's exception (null when there was no report).
            await AppCenter.GetInstallIdAsync().ContinueWith(installId => { AppCenterLog.Info(LogTag, "AppCenter.InstallId=" + installId.Result); });
            await Microsoft.AppCenter.Crashes.Crashes.HasCrashedInLastSessionAsync().ContinueWith(hasCrashed => { AppCenterLog.Info(LogTag, "Crashes.HasCrashedInLastSession=" + hasCrashed.Result); });
            await Microsoft.AppCenter.Crashes.Crashes.GetLastSessionCrashReportAsync().ContinueWith(report => { AppCenterLog.Info(LogTag, "Crashes.LastSessionCrashReport.Exception=" + report.Result?.Exception); });

            var theme = DependencyService.Get<IUserSettings>().ThemeSelection;
            var dictionary = Current.Resources.MergedDictionaries;
            // "Light" or "Dark(Experimental)" clears the merged dictionaries and adds that theme.
            // Any other non-empty value leaves them unchanged. A null or empty setting adds
            // LightTheme without clearing.
            if (!string.IsNullOrEmpty(theme) && dictionary != null)
            {
                if (theme == "Light")
                {
                    dictionary.Clear();
                    dictionary.Add(new LightTheme());
                }
                if (theme == "Dark(Experimental)")
                {
                    dictionary.Clear();
                    dictionary.Add(new DarkTheme());
                }
            }
            else
            {
                dictionary.Add(new LightTheme());
            }

            // A language change rebuilds the shell with the locale reset. The welcome page's
            // "UnlockApp" message rebuilds it without the reset.
            MessagingCenter.Subscribe<UserSettings, string>(this, UserSettings.Messages.LanguageUpdated, async (sender, arg) =>
            {
                await CreateMainPage(true);
            });

            MessagingCenter.Subscribe<ViewModels.WelcomePageViewModel>(this, "UnlockApp", async (sender) =>
            {
                await CreateMainPage();
            });

            //preserve device ID
            var deviceId = Xamarin.Essentials.Preferences.Get("my_deviceId", string.Empty);
            // A GUID is generated only on the first launch (or if the stored value is blank) and
            // persisted under "my_deviceId", so later launches reuse the same ID.
            if (string.IsNullOrWhiteSpace(deviceId))
            {
                deviceId = Guid.NewGuid().ToString();
                Xamarin.Essentials.Preferences.Set("my_deviceId", deviceId);
            }

            try
            {
                // The license status decides the route. Manipulated or over-used licenses show an
                // error page. Expired or usage-interval statuses log in and re-register. A
                // registered device logs in and opens the shell. Anything else goes to
                // registration.
                License license = _licenseClientService.License;

                // DealerRegistrationFailed_LicenseOverUsed or DealerRegistrationFailed_LicenseManipulated
                if (license.Status == Mercury.Licensing.Infrastructure.Models.LicenseStatus.DealerRegistrationFailed_LicenseManipulated ||
                    license.Status == Mercury.Licensing.Infrastructure.Models.LicenseStatus.DealerRegistrationFailed_LicenseOverUsed)
                {
                    MainPage = new RegistrationErrorPage("License Manipulation Error");
                }
                // App needs to check with Mercury Servers
                else if (license.Status == Mercury.Licensing.Infrastructure.Models.LicenseStatus.ValidationNotPerformed_LicenseExpired ||
                    license.Status == Mercury.Licensing.Infrastructure.Models.LicenseStatus.ValidationNotPerformed_UsageInterval)
                {
                    // Login must succeed before re-registration; on failure the error page is
                    // shown and the method returns without trying to register.
                    var (success, _) = await _cloudService.LoginAsync();
                    if (!success)
                    {
                        MainPage = new RegistrationErrorPage("Login Failed");
                        return;
                    }

                    // AutoValidateLicense sets MainPage itself on every path, so nothing follows
                    // it here.
                    await AutoValidateLicense(license);
                }
                // Device already registered, is a valid license
                else if (_licenseClientService.IsRegistered)
                {
                    var (success, _) = await _cloudService.LoginAsync();
                    if (!success)
                    {
                        MainPage = new RegistrationErrorPage("Login Failed");
                        return;
                    }

                    // validate license
                    Task.Run(() => LicenseValidationAsync(license));
                    // Re-registration has been started on a background task that is not awaited,
                    // so the shell appears at once and the registration result does not change the
                    // page here.
                    MainPage = new AppShell();
                }
                else
                {
                    // Normal registration
                    MainPage = new RegistrationPage();
                }
            }
            catch (Exception)
            {
                // Any exception thrown in the license or login path, including from the awaited
                // calls, ends up on this generic registration error page.
                SystemLog.Instance.Error($"Application.OnStart: Error validating license.");
                MainPage = new RegistrationErrorPage("License Registration Failed");
            }
        }

        protected override void OnSleep()
        {
            // Marks the app as backgrounded in the shared PhoneStatus state that OnStart and
            // OnResume set to foreground.
            PhoneStatus.ApplicationState = AppState.Background;
        }

        protected override void OnResume()
        {
            PhoneStatus.ApplicationState = AppState.Foreground;
        }
        #endregion Protected Base Members

        #region Private Helpers

        /// <summary>
        /// Checks connectivity first, then re-registers with the stored dealer number and license
        /// key. An "Unlocked" result opens the shell; any other status reopens the registration
        /// page carrying that status.
        /// </summary>
        private async Task AutoValidateLicense(License license)
        {
            var connectionStatus = await _internetConnectionStatus.IsInternetConnected(true);
            if (!connectionStatus.IsInternetConnectionOnline)
            {
                MainPage = new RegistrationErrorPage("No connection to the internet.");
                return;
            }

            // Reached only when the internet is online, so this separates an unreachable license
            // server from having no connection.
            if (connectionStatus.ConnectionStatus == InternetConnectionStatusEnum.MercuryServerOffline)
            {
                MainPage = new RegistrationErrorPage("Can not reach Mercury Servers.");
                return;
            }

            // Reassigns license to the returned object, so the status test below reflects this
            // fresh registration rather than the stored status.
            license = await _licenseClientService.RegisterLicense(license.DealerNumber, license.LicenseKey).ConfigureAwait(continueOnCapturedContext: false);
            if (license.Status == Mercury.Licensing.Infrastructure.Models.LicenseStatus.DealerRegistrationSuccess_Unlocked)
            {
                MainPage = new AppShell();
            }
            else
            {
                // Launch registration page and let user try again or re-enter license info
                MainPage = new RegistrationPage(license.Status);
            }
        }

        /// <summary>
        /// Returns an already-completed task when the device is offline, so registration is skipped
        /// silently; otherwise it returns the registration task itself.
        /// </summary>
        private Task LicenseValidationAsync(License license)
        {
            if (!CrossConnectivity.Current.IsConnected) return Task.CompletedTask;

            return _licenseClientService.RegisterLicense(license.DealerNumber, license.LicenseKey);
        }

        /// <summary>
        /// Logs the managed exception if the report has one; otherwise, on Android, it logs the
        /// crashing thread's name.
        /// </summary>
        static void SendingErrorReportHandler(object sender, Microsoft.AppCenter.Crashes.SendingErrorReportEventArgs e)
        {
            AppCenterLog.Info(LogTag, "Sending error report");
            var report = e.Report;

            if (report.Exception != null)
                AppCenterLog.Info(LogTag, report.Exception.ToString());
            else if (report.AndroidDetails != null)
                AppCenterLog.Info(LogTag, report.AndroidDetails.ThreadName);
        }

        /// <summary>
        /// Wraps the whole system log in a single text attachment with a null file name and returns
        /// it for every report.
        /// </summary>
        static IEnumerable<Microsoft.AppCenter.Crashes.ErrorAttachmentLog> GetErrorAttachments(Microsoft.AppCenter.Crashes.ErrorReport report)
        {
            var text = DependencyService.Get<ICrashHelper>().GetSystemLog();

            return new Microsoft.AppCenter.Crashes.ErrorAttachmentLog[] { Microsoft.AppCenter.Crashes.ErrorAttachmentLog.AttachmentWithText(text, null) };
        }

        /// <summary>
        /// Unlike the sending handler, it logs "No system exception was found" when the exception
        /// is missing, and logs the Android thread name independently of the exception.
        /// </summary>
        static void SentErrorReportHandler(object sender, Microsoft.AppCenter.Crashes.SentErrorReportEventArgs e)
        {
            AppCenterLog.Info(LogTag, "Sent error report");
            var report = e.Report;

            if (report.Exception != null)
                AppCenterLog.Info(LogTag, report.Exception.ToString());
            else
                AppCenterLog.Info(LogTag, "No system exception was found");
            if (report.AndroidDetails != null)
                AppCenterLog.Info(LogTag, report.AndroidDetails.ThreadName);
        }

        /// <summary>
        /// Logs the report as the other handlers do; the failure's own exception is only noted as
        /// present, and its details are not written.
        /// </summary>
        static void FailedToSendErrorReportHandler(object sender, Microsoft.AppCenter.Crashes.FailedToSendErrorReportEventArgs e)
        {
            AppCenterLog.Info(LogTag, "Failed to send error report");
            var report = e.Report;

            if (report.Exception != null)
                AppCenterLog.Info(LogTag, report.Exception.ToString());
            else if (report.AndroidDetails != null)
                AppCenterLog.Info(LogTag, report.AndroidDetails.ThreadName);
            if (e.Exception != null)
                AppCenterLog.Info(LogTag, "There is an exception associated with the failure");
        }

        /// <summary>
        /// Returns true for every report, so App Center processes all of them; the log line only
        /// records that the callback ran.
        /// </summary>
        private bool ShouldProcess(Microsoft.AppCenter.Crashes.ErrorReport report)
        {
            AppCenterLog.Info(LogTag, "Determining whether to process error report");
            return true;
        }

        /// <summary>
        /// Records AlwaysSend with App Center and returns true, so the user is never asked and
        /// every pending report is sent.
        /// </summary>
        private bool ConfirmationHandler()
        {
            Microsoft.AppCenter.Crashes.Crashes.NotifyUserConfirmation(Microsoft.AppCenter.Crashes.UserConfirmation.AlwaysSend);
            return true;
        }
        #endregion
    }
}
