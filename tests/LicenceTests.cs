/*
 * Drives the app's licence flow through start-up, registration, validation and release against the
 * cloud replacement server, which refuses every key. Each test points HOME at its own temp folder
 * and clears the stored licence and dealer details on entry and exit, so start-up reads only what
 * the test stored through Store. Start builds a fresh App, sends it the start event and waits
 * until the licence check has replaced the plain loading page. Assertions then read the page's
 * labels through Texts, or the view model's ErrorMessage. One test also runs the launcher as a
 * separate process against a local HttpListener that answers every registration with an unlocked
 * status.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Mercury.Licensing.Infrastructure.Models;
using MobileDiagnosticApp;
using MobileDiagnosticApp.Core.Contracts;
using MobileDiagnosticApp.Core.Services.License;
using MobileDiagnosticApp.Globalization;
using MobileDiagnosticApp.ViewModels;
using MobileDiagnosticApp.Views;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xunit;
using CoreLicense = MobileDiagnosticApp.Core.Models.License.License;

// The licence flow against the cloud replacement server, which refuses every key, and the refusing
// licensing stand-in. The licence lives in the Realm files under HOME, a temp folder for each test.
[Collection("XamarinForms")]
public class LicenceTests : IDisposable
{
    const string Dealer = "10001";
    const string Key = "AAAAA-BBBBB-CCCCC-DDDDD-EEEEE";
    readonly string _oldHome = Environment.GetEnvironmentVariable("HOME");
    readonly string _home = Directory.CreateTempSubdirectory("licence-home-").FullName;
    /// <summary>
    /// The licence client the app uses, fetched once; the tests compare its License with what the
    /// app showed or stored.
    /// </summary>
    readonly ILicenseClientService _client;

    public LicenceTests()
    {
        NoModule.InitPhone();
        // HOME is moved before Clear runs, so the clearing and every later Store act on this
        // test's Realm files.
        Environment.SetEnvironmentVariable("HOME", _home);
        // MDA_ACCOUNT names the signed-in account; tests that set it to null run signed out.
        Environment.SetEnvironmentVariable("MDA_ACCOUNT", "technician@example.com");
        CloudServer.Start();
        _client = DependencyService.Get<ILicenseClientService>();
        // Cleared on entry as well, so each test starts with neither a licence nor dealer details
        // stored.
        Clear();
    }

    // The stored properties are also cached for the process: none of a test's licence is left behind.
    static void Clear()
    {
        new LicenseStorageService().Clear();
        new DealerInfoStorageService().Clear();
    }

    public void Dispose()
    {
        // Clear runs before HOME is restored, so it empties this test's files and cache, not those
        // under the old HOME.
        Clear();
        Environment.SetEnvironmentVariable("MDA_ACCOUNT", null);
        Environment.SetEnvironmentVariable("HOME", _oldHome);
        Directory.Delete(_home, true);
    }

    /// <summary>
    /// Stores a complete licence with the given status and a validation date of now; Start and the
    /// client read it back.
    /// </summary>
    static void Store(LicenseStatus status) => new LicenseStorageService().Save(new CoreLicense
    {
        DealerNumber = Dealer, LicenseKey = Key, ActivationKey = "ACT", HardwareId = "HW", LastValidationDate = DateTime.Now, Status = status
    });

    /// <summary>
    /// Collects the text of every Label in the element's logical tree, depth first, a label's own
    /// text before its children's; other elements and null texts add nothing.
    /// </summary>
    static IEnumerable<string> Texts(Element element) =>
        new[] { (element as Label)?.Text }.Concat(((IElementController)element).LogicalChildren.SelectMany(Texts)).Where(t => t != null);

    static async Task Until(Func<bool> done)
    {
        // Polls every 50 ms for at most 200 tries, about 10 s, then asserts once more so a timeout
        // fails the test instead of returning quietly.
        for (var i = 0; i < 200 && !done(); i++)
            await Task.Delay(50);
        Assert.True(done());
    }

    // OnStart replaces the LOADING page once the licence check has decided.
    static async Task<Page> Start()
    {
        var app = new App();
        // A new App each time is made current before its start event, so the licence check reads
        // what the test has just stored.
        Application.Current = app;
        app.SendStart();
        // The loading page is a plain ContentPage; any subclass, such as RegistrationPage, means
        // the check has decided.
        await Until(() => app.MainPage.GetType() != typeof(ContentPage));
        return app.MainPage;
    }

    /// <summary>
    /// RegistrationViewModel is tried first; any other binding context is cast to
    /// RegistrationErrorViewmodel and throws if it is neither.
    /// </summary>
    static string ErrorMessage(Page page) => (page.BindingContext as RegistrationViewModel)?.ErrorMessage ?? ((RegistrationErrorViewmodel)page.BindingContext).ErrorMessage;

    [Fact]
    public async Task TheAppStartsOnRegistrationAndNextShowsTheRefusal()
    {
        var page = Assert.IsType<RegistrationPage>(await Start());
        var registration = (RegistrationViewModel)page.BindingContext;
        registration.DealerNumber = Dealer;
        registration.LicenseKey = Key;
        registration.NextCommand.Execute(null);
        // Waits until the error is set and no popup remains over the page before its labels are
        // read.
        await Until(() => registration.ErrorMessage != null && PopupNavigation.Instance.PopupStack.Count == 0);

        Assert.Contains("InvalidLicenseKey", Texts(page));
        Assert.Same(page, Application.Current.MainPage);
        // The refused answer is kept: the client's licence holds the dealer typed in and the
        // server's status.
        Assert.Equal((Dealer, LicenseStatus.InvalidLicenseKey), (_client.License.DealerNumber, _client.License.Status));
    }

    [Fact]
    public async Task AManipulatedOrOverUsedLicenceEndsOnTheErrorPage()
    {
        Store(LicenseStatus.DealerRegistrationFailed_LicenseManipulated);
        Assert.Contains("License Manipulation Error", Texts(Assert.IsType<RegistrationErrorPage>(await Start())));
    }

    [Fact]
    public async Task AnExpiredLicenceSignsInAndIsValidatedAgain()
    {
        Store(LicenseStatus.ValidationNotPerformed_LicenseExpired);
        // Signed out, the expired licence cannot be validated again, so the error page reports the
        // failed sign-in.
        Environment.SetEnvironmentVariable("MDA_ACCOUNT", null);
        Assert.Equal("Login Failed", ErrorMessage(Assert.IsType<RegistrationErrorPage>(await Start())));

        // Signed in, the licence goes to the cloud again, which refuses it: registration shows why.
        Environment.SetEnvironmentVariable("MDA_ACCOUNT", "technician@example.com");
        Assert.Equal("InvalidLicenseKey", ErrorMessage(Assert.IsType<RegistrationPage>(await Start())));
        // The second start signed in with the account set again.
        Assert.True(DependencyService.Get<ICloudService>().IsUserAuthenticated);
        Assert.Equal(LicenseStatus.InvalidLicenseKey, _client.License.Status);
    }

    [Fact]
    public async Task TheLicencePageShowsTheStoredLicenceAndItsCommandsGoToTheCloud()
    {
        Store(LicenseStatus.DealerRegistrationSuccess_Unlocked);
        // An App is made current but not sent its start event, so OnStart's licence check does not
        // run and the stored unlocked licence stays.
        Application.Current = new App();
        var about = new AboutViewModel();
        var texts = Texts(new LicensePage { BindingContext = about }).ToList();
        Assert.Contains(Dealer, texts);
        Assert.Contains(Key, texts);
        // The stored licence came with no dealer details, so DealerName is null until Validate
        // stores them.
        Assert.Null(about.DealerName);

        // Release is refused: the app stays, and so does the licence.
        var shown = Application.Current.MainPage;
        about.ReleaseCommand.Execute(null);
        // An empty popup stack marks the end of the command's work.
        await Until(() => PopupNavigation.Instance.PopupStack.Count == 0);
        Assert.Same(shown, Application.Current.MainPage);
        Assert.Equal(Dealer, _client.License.DealerNumber);

        // Validate registers again: refused, and the dealer's details are stored with the answer.
        var told = new List<string>();
        // Records each property the view model raises, to check the page is told of the new
        // validation date and key.
        about.PropertyChanged += (s, e) => told.Add(e.PropertyName);
        about.ValidateCommand.Execute(null);
        await Until(() => PopupNavigation.Instance.PopupStack.Count == 0);
        Assert.Contains(nameof(AboutViewModel.ValidationDate), told);
        Assert.Contains(nameof(AboutViewModel.LicenseKey), told);
        Assert.Equal(LicenseStatus.InvalidLicenseKey, _client.License.Status);
        // A fresh view model reads the dealer name from storage, which shows the server's dealer
        // details were saved.
        Assert.Equal("Harbour Marine Service", new AboutViewModel().DealerName);
    }

    [Fact]
    public async Task RegisteringThroughTheCloudIsRefusedAndTheAnswerKept()
    {
        // RegisterLicense returns the refused licence with the typed dealer and key, keeps it as
        // the client's current licence, and sets no validation date.
        var license = await _client.RegisterLicense(Dealer, Key);
        Assert.Equal((Dealer, Key, LicenseStatus.InvalidLicenseKey), (license.DealerNumber, license.LicenseKey, license.Status));
        Assert.Equal((Dealer, LicenseStatus.InvalidLicenseKey), (_client.License.DealerNumber, _client.License.Status));
        Assert.False(_client.IsRegistered);
        Assert.Equal("Harbour Marine Service", DependencyService.Get<ILocalStorageService<DealerInfoResponse>>().Load().DealerName);
        Assert.Equal(default, _client.License.LastValidationDate);

        // A server that answers "unlocked" (a listener of the test's own, set as the cloud address of
        // the app started as the README starts it): Next still shows the licensing check's refusal.
        using (var listener = new HttpListener())
        {
            // A free loopback port for a listener of the test's own, which plays the cloud server
            // for a separate app process.
            var url = $"http://127.0.0.1:{CloudServer.FreePort()}/";
            listener.Prefixes.Add(url);
            listener.Start();
            var registrations = 0;
            // Serves requests in a loop that is never awaited: each register call gets the
            // unlocked status and an activation key as JSON, any other path a 404.
            _ = Task.Run(async () =>
            {
                while (true)
                {
                    var context = await listener.GetContextAsync();
                    if (context.Request.Url.AbsolutePath.EndsWith("/License/Register"))
                    {
                        registrations++;
                        context.Response.ContentType = "application/json";
                        await context.Response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes($"{{\"Status\":{(int)LicenseStatus.DealerRegistrationSuccess_Unlocked},\"ActivationKey\":\"UNLOCKED\"}}"));
                    }
                    else
                        context.Response.StatusCode = 404;
                    context.Response.Close();
                }
            });
            // The launcher's path is read from the test assembly's metadata under the key
            // LauncherDll.
            var launcher = typeof(LicenceTests).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Single(m => m.Key == "LauncherDll").Value;
            // Runs the launcher under DOTNET_HOST_PATH, or dotnet when that is unset, with its own
            // HOME under this test's folder, the listener's address as cloud URL and the account
            // set.
            var phone = Process.Start(new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
            {
                ArgumentList = { launcher, "--seconds", "60" },
                Environment = { ["HOME"] = Directory.CreateDirectory(Path.Combine(_home, "phone")).FullName, ["MDA_CLOUD_URL"] = url + "api/v1/", ["MDA_ACCOUNT"] = "technician@example.com" },
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            });
            var screen = new StringBuilder();
            // Output lines arrive on another thread, so the buffer is locked both when appending
            // and when read through Screen.
            phone.OutputDataReceived += (sender, line) => { lock (screen) screen.AppendLine(line.Data); };
            phone.BeginOutputReadLine();
            phone.BeginErrorReadLine();
            string Screen() { lock (screen) return screen.ToString(); }
            try
            {
                // The phone prints its screen as text; the test waits for the registration page,
                // then types and taps through standard input.
                await Until(() => Screen().Contains("RegistrationPage"));
                phone.StandardInput.WriteLine("type Enter dealer number=" + Dealer);
                phone.StandardInput.WriteLine("type Enter license key=" + Key);
                phone.StandardInput.WriteLine("tap Next");
                await Until(() => Screen().Contains("label   InvalidLicenseKey"));
                // Exactly one register call reaches the listener, and the app never moves on to
                // the home page.
                Assert.Equal(1, registrations);
                Assert.DoesNotContain("HomePage", Screen());
            }
            finally
            {
                // The phone is told to quit and killed if it has not exited within 10 seconds,
                // before the listener is disposed.
                phone.StandardInput.WriteLine("quit");
                if (!phone.WaitForExit(10000))
                    phone.Kill();
            }
        }

        // The server refuses the release too: the licence stays as it was.
        Assert.False(await _client.ReleaseLicense());
        // A refused release leaves the stored dealer in place.
        Assert.Equal(Dealer, _client.License.DealerNumber);

        // Not signed in: no answer, and the stored licence is kept.
        Environment.SetEnvironmentVariable("MDA_ACCOUNT", null);
        Assert.Equal(LicenseStatus.InvalidLicenseKey, (await _client.RegisterLicense("10002", Key)).Status);
        // The answer's status is InvalidLicenseKey while the stored dealer stays 10001, so the new
        // dealer number is not stored.
        Assert.Equal(Dealer, _client.License.DealerNumber);
    }

    [Fact]
    public void AnUnlockedLicenceIsCheckedAgainOfflineAndTheRefusingKeyCheckStops()
    {
        Store(LicenseStatus.DealerRegistrationSuccess_Unlocked);
        Assert.Equal(LicenseStatus.InvalidLicenseKey, _client.License.Status);
        Assert.False(_client.IsRegistered);
        // VerifyLicenseKey returns both the verdict and the status that goes with it.
        Assert.Equal((false, LicenseStatus.InvalidLicenseKey), _client.VerifyLicenseKey(Key));
        Assert.False(_client.IsValidLicenseKey(Key));

        // Any other stored answer of the server stands as it is.
        Store(LicenseStatus.DealerRegistrationFailed_LicenseOverUsed);
        // Over-used is not checked again and reads back unchanged.
        Assert.Equal(LicenseStatus.DealerRegistrationFailed_LicenseOverUsed, _client.License.Status);
    }
}
