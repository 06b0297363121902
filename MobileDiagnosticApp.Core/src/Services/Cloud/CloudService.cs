/*
 * Connects the app to its cloud backend for sign-in, licensing, fault translation, update checks
 * and maintenance records. Sign-in goes through the injected authentication service, and the
 * resulting user context is held in one shared field. Every call that needs a token goes through
 * GetAccessToken, which signs in again and replaces that field before the request is sent.
 * Requests use Flurl against a base URL from CloudConstants; most HTTP failures are logged and
 * returned as null or false, while the fault methods turn them into a response carrying a
 * user-facing message. Changes in auth state are broadcast over MessagingCenter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Plugin.Connectivity;
using Flurl.Http;
using Microsoft.AppCenter.Crashes;
using Microsoft.Identity.Client;
using MobileDiagnosticApp.Globalization;
using MobileDiagnosticApp.Cloud.Models.UserProfile;
using MobileDiagnosticApp.Core.Contracts;
using MobileDiagnosticApp.Core.Models.Cloud;
using MobileDiagnosticApp.Core.Models.Faults;
using MobileDiagnosticApp.Core.Services.Auth;
using System.Net;
using MobileDiagnosticApp.Core.Models.Maintenance;
using MobileDiagnosticApp.Core.AppCenter;
using MobileDiagnosticApp.Cloud.Models.Updates.Responses;
using Mercury.Licensing.Infrastructure.Models;
using MobileDiagnosticApp.Core.Models.License;
using Newtonsoft.Json;
using GenericDataAccess;
using GenericDataAccess.Faults;
using MobileDiagnosticApp.Globalization.Resx;

[assembly: Xamarin.Forms.Dependency(typeof(MobileDiagnosticApp.Core.Services.Cloud.CloudService))]
namespace MobileDiagnosticApp.Core.Services.Cloud
{
    /// <summary>
    /// Preserve keeps every member from being stripped by the Xamarin linker, since the class is
    /// created through DependencyService by reflection rather than referenced directly.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class CloudService : ICloudService, ISyncErrorSender
    {
        #region Members

        /// <summary>
        /// Key under which the signed-in user's identifier is stored through the repository helper,
        /// so UserId can fall back to it when the current context has no identifier.
        /// </summary>
        private const string CloudUseridKey = "CloudUserID";
        /// <summary>
        /// Sent as the last path segment of the update-check request, e.g.
        /// ".../UpdateService/v1/Updates/18".
        /// </summary>
        private const int APP_VERSION = 18;
        private const string APP_VERSION_TEXT = "1.0.8.0a";
        /// <summary>
        /// Used only to persist and read the user identifier under CloudUseridKey.
        /// </summary>
        private readonly IRepositoryHelper _helper;
        private readonly IAuthenticationService _authenticationService;
        /// <summary>
        /// Replaced by every sign-in, password reset, sign-out and token fetch; it starts as an
        /// empty context so property reads have an object before the first sign-in completes.
        /// </summary>
        private UserContext _userContext;
        /// <summary>
        /// Every endpoint path is appended directly to this value, e.g. "License/Register", so it
        /// has to end with a path separator for the URLs to be well formed.
        /// </summary>
        private static readonly string MercuryCloudUrl = CloudConstants.MercuryCloudUrl;

        #endregion

        /// <summary>
        /// Both services are resolved through DependencyService, so their implementations must be
        /// registered before this class is first requested; UserProfile starts empty so readers get
        /// an object before any login.
        /// </summary>
        public CloudService()
        {
            _helper = DependencyService.Get<IRepositoryHelper>();
            _authenticationService = DependencyService.Get<IAuthenticationService>();
            _userContext = new UserContext();
            UserProfile = new UserProfileData();
        }

        #region Public Members

        public string AppVersion => APP_VERSION_TEXT;

        /// <summary>
        /// Returns a pair of success flag and status text, where the text is "success", "cancel" or
        /// "error"; callers can tell a user cancel apart from a failure by that text.
        /// </summary>
        public async Task<(bool, string)> LoginAsync()
        {
            // sanity check to ensure we have internet connectivity
            if (!CrossConnectivity.Current.IsConnected)
            {
                // Without connectivity the auth service is never called, and the result is
                // ("false", "error") with no metrics event.
                SystemLog.Instance.Error($"CloudService.LaunchLoginAsync: No Internet connection detected.");
                return (false, "error");
            }
            try
            {
                // A successful sign-in replaces the shared context; UpdateUserInfo then rebuilds
                // the profile and persists the identifier before SetAuthState runs further down.
                _userContext = await _authenticationService.SignInAsync();

                UpdateUserInfo(_userContext, true);
            }
            catch (Exception e)
            {
                // When the failure message carries this code, the exception is handled by starting
                // the reset-password flow instead; if that flow completes, the call counts as a
                // successful login.
                if (e.Message.Contains("AADB2C90118"))
                {
                    try
                    {
                        if (Device.RuntimePlatform == "iOS")
                        {
                            // On iOS the code waits 100 ms before opening the reset flow; other
                            // platforms start it at once.
                            await Task.Delay(100);
                        }

                        _userContext = await _authenticationService.ResetPasswordAsync();
                        UpdateUserInfo(_userContext, false);
                        // This branch returns early and skips the SetAuthState call at the end of
                        // the method, so it must broadcast the new auth state itself.
                        SetAuthState();

                        MetricsManager.TrackEvent(eEventCategory.Cloud, "Login Success");
                        return (true, "success");
                    }
                    catch (Exception resetException)
                    {
                        MetricsManager.TrackEvent(eEventCategory.Cloud, "Login Failure");
                        // A cancel from the reset flow is recognised either by a code in the
                        // message or by the MSAL error code, and is reported as "cancel" without
                        // being logged as an error.
                        if (resetException.Message.Contains("AADB2C90091")
                            || (resetException as MsalException)?.ErrorCode == "authentication_canceled")
                        {
                            return (false, "cancel");
                        }

                        SystemLog.Instance.Error($"CloudService.LaunchLoginAsync-PasswordReset: {resetException.Message}");
                        return (false, "error");
                    }
                }

                // A plain user cancel returns "cancel" without a failure event or crash report;
                // every other exception is tracked, sent to Crashes and logged.
                if (e is MsalException)
                {
                    var msalException = (MsalException)e;
                    if (msalException.ErrorCode == "authentication_canceled")
                    {
                        return (false, "cancel");
                    }
                }
                MetricsManager.TrackEvent(eEventCategory.Cloud, "Login Failure");
                Crashes.TrackError(e);
                SystemLog.Instance.Error($"CloudService.LaunchLoginAsync: {e.Message}");
                return (false, "error");
            }

            // Reached only when sign-in did not throw; IsUserAuthenticated is taken from
            // IsLoggedOn of the new context and broadcast to subscribers.
            SetAuthState();

            MetricsManager.TrackEvent(eEventCategory.Cloud, "Login Success");
            return (true, "success");
        }

        /// <summary>
        /// Builds a fresh profile from the given context each time, with SpamMe fixed to false and
        /// LastModifiedDate set to the current UTC time in ticks.
        /// </summary>
        public void UpdateUserInfo(UserContext user, bool checkForNewLogin = false)
        {
            UserProfile = new UserProfileData
            {
                Email = user.EmailAddress,
                FirstName = user.GivenName,
                LastName = user.FamilyName,
                SpamMe = false,
                UserId = user.UserIdentifier,
                Provider = user.IdentityProvider,
                LastModifiedDate = DateTime.UtcNow.Ticks
            };

            // Persists the identifier held in the _userContext field, which is what UserId falls
            // back to when the context has none.
            _helper.SetProperty(CloudUseridKey, _userContext.UserIdentifier);
        }

        /// <summary>
        /// Changed only by SetAuthState, so it reflects the context as of the last login, password
        /// reset or logout rather than the latest token fetch.
        /// </summary>
        public bool IsUserAuthenticated { get; private set; }

        /// <summary>
        /// Tries the live context first, then the persisted value, then an empty string; after
        /// LogOut the persisted value is "" so this yields "" unless a new context supplies an
        /// identifier.
        /// </summary>
        public string UserId => _userContext.UserIdentifier ?? _helper.GetProperty(CloudUseridKey) ?? "";

        public UserProfileData UserProfile { get; private set; }

        public string UserProvider => _userContext.IdentityProvider ?? "";

        /// <summary>
        /// Each call runs SignInAsync again and overwrites the shared context; it returns null on
        /// no connectivity or on any exception, and callers treat null as "not signed in". It does
        /// not call SetAuthState, so IsUserAuthenticated is left as it was.
        /// </summary>
        private async Task<string> GetAccessToken()
        {
            try
            {
                if (!CrossConnectivity.Current.IsConnected)
                {
                    SystemLog.Instance.Error("CloudService.GetAccessToken: No Internet connection detected.");
                    return null;
                }

                _userContext = await _authenticationService.SignInAsync();
                return _userContext.AccessToken;
            }
            catch (Exception e)
            {
                SystemLog.Instance.Error("CloudService.GetAccessToken: Login required.");
                return null;
            }
        }

        /// <summary>
        /// Order matters: the context is replaced first, the persisted identifier is cleared so
        /// UserId has nothing to fall back to, then SetAuthState broadcasts the logged-out state
        /// before the sync timer reset message is sent.
        /// </summary>
        public async Task LogOut()
        {
            _userContext = await _authenticationService.SignOutAsync();
            _helper.SetProperty(CloudUseridKey, "");
            SetAuthState();

            MetricsManager.TrackEvent(eEventCategory.Cloud, "Logout");
            //Send message to reset timer based on user is logged out
            MessagingCenter.Send<ICloudService>(this, SyncConstants.RESET_SYNC_TIMER);
        }

        /// <summary>
        /// Passes the parent straight to the authentication service.
        /// </summary>
        public void SetParent(object parent)
        {
            _authenticationService.SetParent(parent);
        }

        /// <summary>
        /// A null context counts as not authenticated; the flag is broadcast under
        /// "CloudAuthUpdate" each time, even when it has not changed.
        /// </summary>
        private void SetAuthState()
        {
            IsUserAuthenticated = _userContext?.IsLoggedOn ?? false;
            MessagingCenter.Send<ICloudService, bool>(this, "CloudAuthUpdate", IsUserAuthenticated);
        }

        #endregion

        #region Licensing

        /// <summary>
        /// Needs no user token, only the API key header; a blank dealer number returns null before
        /// any request, while both values are placed into the query string as given.
        /// </summary>
        public async Task<DealerInfoResponse> GetDealerInfo(string dealerNumber, string activationKey)
        {
            if (string.IsNullOrWhiteSpace(dealerNumber))
            {
                return null;
            }

            try
            {
                // The timeout handler is listed first because FlurlHttpTimeoutException derives
                // from FlurlHttpException; both cases end in the null return below, and other
                // exception types are not caught here.
                return await $"{MercuryCloudUrl}License/DealerInfo?dealerNumber={dealerNumber}&activationKey={activationKey}"
                    .WithHeader("X-Mda-ApiKey", CloudConstants.MercuryMdaApiKey)
                    .GetAsync()
                    .ReceiveJson<DealerInfoResponse>();
            }
            catch (FlurlHttpTimeoutException e)
            {
                SystemLog.Instance.Error($"CloudService.GetDealerInfo msg: Request Timeout");
            }
            catch (FlurlHttpException e)
            {
                SystemLog.Instance.Error($"CloudService.GetDealerInfo msg: {e.Message}");
            }
            return null;
        }

        /// <summary>
        /// Requires a token from GetAccessToken; returns null when no token is available or the
        /// request fails with a Flurl exception, otherwise the deserialized server response.
        /// </summary>
        public async Task<LicenseResponse> RegisterLicense(LicenseRequest licenseRequest)
        {
            var accessToken = await GetAccessToken();
            if (accessToken == null)
            {
                SystemLog.Instance.Error("CloudService.RegisterLicense: No Access Token.");
                return null;
            }

            try
            {
                return await $"{MercuryCloudUrl}License/Register"
                      .WithOAuthBearerToken(accessToken)
                      .PostJsonAsync(licenseRequest)
                      .ReceiveJson<LicenseResponse>();
            }
            catch (FlurlHttpTimeoutException e)
            {
                SystemLog.Instance.Error($"CloudService.RegisterLicense msg: Request Timeout");
            }
            catch (FlurlHttpException e)
            {
                SystemLog.Instance.Error($"CloudService.RegisterLicense msg: {e.Message}");
            }
            return null;
        }

        /// <summary>
        /// Returns the server's boolean, but also false for a missing token or a failed request, so
        /// false alone does not show whether the server was reached.
        /// </summary>
        public async Task<bool> ReleaseLicense(LicenseRequest licenseRequest)
        {
            var accessToken = await GetAccessToken();
            if (accessToken == null)
            {
                SystemLog.Instance.Error("CloudService.ReleaseLicense: No Access Token.");
                return false;
            }

            try
            {
                return await $"{MercuryCloudUrl}License/Release"
                      .WithOAuthBearerToken(accessToken)
                      .PostJsonAsync(licenseRequest)
                      .ReceiveJson<bool>();
            }
            catch (FlurlHttpTimeoutException e)
            {
                SystemLog.Instance.Error($"CloudService.ReleaseLicense msg: Request Timeout");
            }
            catch (FlurlHttpException e)
            {
                SystemLog.Instance.Error($"CloudService.ReleaseLicense msg: {e.Message}");
            }
            return false;
        }

        #endregion

        #region Faults

        /// <summary>
        /// GetFaultDetail returns a Fault on every path, so the software version is always stamped
        /// onto an object before it is returned.
        /// </summary>
        public async Task<Fault> DecodeFault(IFault fault, string softwareVersion)
        {
            var cloudFault = await GetFaultDetail(fault, softwareVersion);
            cloudFault.SoftwareVersion = softwareVersion;

            return cloudFault;
        }

        /// <summary>
        /// Builds a translated Fault from the cloud, falling back to a response that carries only a
        /// user-facing message; markProcessed starts true and is cleared on every fallback or error
        /// code.
        /// </summary>
        private async Task<Fault> GetFaultDetail(IFault fault, string softwareVersion)
        {
            var markProcessed = true;
            DecodeFaultResponse response;
            // Null for non-universal faults; the URL below uses null-conditional access, so those
            // fields would then appear as empty values.
            var uFault = fault as UniversalFault;
            var userLang = DependencyService.Get<Globalization.ILocalize>().GetLanguageAndCulture();
            // Both parts are lower-cased for the query, e.g. ("EN", "US") becomes language=en and
            // country=us; a null part stays null and leaves its query value empty.
            var lang = userLang.Item1?.ToLower();
            var locale = userLang.Item2?.ToLower();

            // Fetched before the try block because GetAccessToken catches its own errors and
            // signals failure with null.
            var accessToken = await GetAccessToken();

            try
            {
                // Both checks are needed: IsUserAuthenticated comes from the last SetAuthState,
                // while the token comes from the sign-in just performed.
                if (IsUserAuthenticated && accessToken != null)
                {
                    // Universal faults are looked up by their id, failure type, action and
                    // description ids; legacy faults by fault id and the software version passed
                    // in.
                    var url = fault.FaultType == FaultType.Universal
                        ? $"{MercuryCloudUrl}Faults/Universal?faultId={uFault?.FaultId}&type={uFault?.FailureTypeId}&actionId={uFault?.ActionId}&short={uFault?.ShortId}&long={uFault?.LongId}&language={lang}&country={locale}"
                        : $"{MercuryCloudUrl}Faults/Legacy?faultId={fault.FaultId}&software={softwareVersion}&language={lang}&country={locale}";

                    response = await url
                        .WithOAuthBearerToken(accessToken)
                        .GetJsonAsync<DecodeFaultResponse>();
                    SystemLog.Instance.Debug(url);
                    MetricsManager.TrackEvent(eEventCategory.Cloud, "Fault Translation Success");
                }
                else
                {
                    // Without a session the fault gets a prompt to log in instead of a
                    // translation, and is left unprocessed.
                    response = new DecodeFaultResponse()
                    {
                        ActionDescription = AppResources.FaultLogInToAccessDetailedInfo
                    };
                    markProcessed = false;
                    MetricsManager.TrackEvent(eEventCategory.Cloud, "Fault Translation Failure - Login");
                }
            }
            catch (FlurlHttpException e)
            {
                response = new DecodeFaultResponse();

                // 502 or 404 is shown as the service being down; 401 logs the user out and asks
                // for a new login; any other status, or no response at all, is shown as a
                // connectivity problem.
                if (e.Call.Response?.StatusCode == HttpStatusCode.BadGateway
                    || e.Call.Response?.StatusCode == HttpStatusCode.NotFound)
                {
                    response.ActionDescription = AppResources.FaultServiceIsDownTryLater;
                    MetricsManager.TrackEvent(eEventCategory.Cloud, "Fault Translation Failure");
                }
                else if (e.Call.Response?.StatusCode == HttpStatusCode.Unauthorized)
                {
                    await LogOut();
                    response.ActionDescription = AppResources.FaultLogInToAccessDetailedInfo;
                }
                else
                {
                    response.ActionDescription = AppResources.PleaseCheckYourInternetConnection;
                    MetricsManager.TrackEvent(eEventCategory.Cloud, "Fault Translation Failure - Internet");
                }

                markProcessed = false;
                SystemLog.Instance.Error($"{AppResources.FaultErrorOtherGettingInfoFromCloud}{e.Message}");
            }
            catch (Exception e)
            {
                response = new DecodeFaultResponse()
                {
                    ActionDescription = AppResources.FaultUnkownErrorAttemptingToRetrieve
                };
                markProcessed = false;
                SystemLog.Instance.Error($"{AppResources.FaultErrorOtherGettingInfoFromCloud}{e.Message}");

                MetricsManager.TrackEvent(eEventCategory.Cloud, "Fault Translation Failure - Unknown");
            }

            // A Code of 200 or 0 counts as success; 2000 means no detailed info exists, and any
            // other code becomes a generic message, e.g. 500 gives "An error (500) occurred
            // attempting to retrieve fault details.  Please try again later."
            if (response != null) {
                if (response.Code != 200 && response.Code != 0)
                {
                    if (response.Code == 2000)
                    {
                        response.ActionDescription = AppResources.FaultCheckWithTechnicianForMoreInfo;
                        response.LongDescription = AppResources.FaultNoDetailedInfoFound + " " + AppResources.Error + ": 2000";
                        markProcessed = false;
                    }
                    else
                    {
                        response.ActionDescription = $"An error ({response.Code}) occurred attempting to retrieve fault details.  Please try again later.";
                        markProcessed = false;
                    }
                }

                // The flag passed here is false for every fallback and error code, so only a clean
                // lookup produces a processed fault.
                return new Fault(fault, response, markProcessed);
            }

            // Used when no response object exists; the Fault is then built from the original fault
            // alone.
            return new Fault(fault);
        }

        /// <summary>
        /// Same lookup and error handling as GetFaultDetail, but the fault is rebuilt from its
        /// stored JSON and the outcome is written back into the stored fault instead of being
        /// returned.
        /// </summary>
        public async Task RefreshFault(IStoredFault storedFault)
        {
            var markProcessed = true;
            DecodeFaultResponse response;
            var userLang = DependencyService.Get<Globalization.ILocalize>().GetLanguageAndCulture();
            var lang = userLang.Item1?.ToLower();
            var locale = userLang.Item2?.ToLower();

            // GetAccessToken swallows its own failures, so this call never throws and only null
            // signals that no token is available.
            var accessToken = await GetAccessToken();

            try
            {
                if (IsUserAuthenticated && accessToken != null)
                {
                    string url;

                    if (storedFault.IsUniversalFault)
                    {
                        // BaseFaultJSON is deserialized as the type that IsUniversalFault selects;
                        // the legacy URL uses the stored software version rather than a parameter.
                        var uFault = JsonConvert.DeserializeObject<UniversalFault>(storedFault.BaseFaultJSON);
                        url = $"{MercuryCloudUrl}Faults/Universal?faultId={uFault.FaultId}&type={uFault.FailureTypeId}&actionId={uFault.ActionId}&short={uFault.ShortId}&long={uFault.LongId}&language={lang}&country={locale}";
                    }
                    else
                    {
                        var legacyFault = JsonConvert.DeserializeObject<LegacyFault>(storedFault.BaseFaultJSON);
                        url = $"{MercuryCloudUrl}Faults/Legacy?faultId={legacyFault.FaultId}&software={storedFault.SoftwareVersion}&language={lang}&country={locale}";
                    }

                    // A failed request leaves this assignment undone and jumps to the catch
                    // blocks, which each build their own fallback response.
                    response = await url
                        .WithOAuthBearerToken(accessToken)
                        .GetJsonAsync<DecodeFaultResponse>();
                    MetricsManager.TrackEvent(eEventCategory.Cloud, "Fault Translation Success");
                }
                else
                {
                    response = new DecodeFaultResponse()
                    {
                        ActionDescription = AppResources.FaultLogInToAccessDetailedInfo
                    };
                    markProcessed = false;
                    MetricsManager.TrackEvent(eEventCategory.Cloud, "Fault Translation Failure - Login");
                }
            }
            catch (FlurlHttpException e)
            {
                response = new DecodeFaultResponse();

                if (e.Call.Response?.StatusCode == HttpStatusCode.BadGateway
                    || e.Call.Response?.StatusCode == HttpStatusCode.NotFound)
                {
                    response.ActionDescription = AppResources.FaultServiceIsDownTryLater;
                    MetricsManager.TrackEvent(eEventCategory.Cloud, "Fault Translation Failure");
                }
                else if (e.Call.Response?.StatusCode == HttpStatusCode.Unauthorized)
                {
                    // Logging out here also resets IsUserAuthenticated, so later fault lookups
                    // take the "log in" branch until the user signs in again.
                    await LogOut();
                    response.ActionDescription = AppResources.FaultLogInToAccessDetailedInfo;
                    MetricsManager.TrackEvent(eEventCategory.Cloud, "Fault Translation Failure - Login");
                }
                else
                {
                    response.ActionDescription = AppResources.PleaseCheckYourInternetConnection;
                    MetricsManager.TrackEvent(eEventCategory.Cloud, "Fault Translation Failure - Internet");
                }

                markProcessed = false;
                SystemLog.Instance.Error($"{AppResources.FaultErrorOtherGettingInfoFromCloud}{e.Message}");
            }
            catch (Exception e)
            {
                // Catches anything the Flurl handler did not, including a JSON deserialization
                // failure of the stored fault.
                response = new DecodeFaultResponse()
                {
                    ActionDescription = AppResources.FaultUnkownErrorAttemptingToRetrieve
                };
                markProcessed = false;
                SystemLog.Instance.Error($"{AppResources.FaultErrorOtherGettingInfoFromCloud}{e.Message}");

                MetricsManager.TrackEvent(eEventCategory.Cloud, "Fault Translation Failure - Unknown");
            }
            
            if (response != null)
            {
                if (response.Code != 200 && response.Code != 0)
                {
                    if (response.Code == 2000)
                    {
                        response.ActionDescription = AppResources.FaultCheckWithTechnicianForMoreInfo;
                        response.LongDescription = AppResources.FaultNoDetailedInfoFound + " " + AppResources.Error + ": 2000";
                        markProcessed = false;
                    }
                    else
                    {
                        response.ActionDescription = $"An error ({response.Code}) occurred attempting to retrieve fault details.  Please try again later.";
                        markProcessed = false;
                    }
                }
                else
                {
                    // confirm translation response
                    if (response.FaultTypeId == 0)
                        markProcessed = false;
                    // Together with the check above, any zero id or empty text in an otherwise
                    // successful response leaves the stored fault marked as not processed.
                    if (response.FailureTypeId == 0)
                        markProcessed = false;
                    if (response.ActionId == 0)
                        markProcessed = false;
                    if (response.ShortDescriptionId == 0)
                        markProcessed = false;
                    if (response.LongDescriptionId == 0)
                        markProcessed = false;
                    if (string.IsNullOrEmpty(response.FaultTypeDescription))
                        markProcessed = false;
                    if (string.IsNullOrEmpty(response.FailureTypeDescription))
                        markProcessed = false;
                    if (string.IsNullOrEmpty(response.ActionDescription))
                        markProcessed = false;
                    if (string.IsNullOrEmpty(response.ShortDescription))
                        markProcessed = false;
                    if (string.IsNullOrEmpty(response.LongDescription))
                        markProcessed = false;
                }

                // Runs for failures too, so the stored fault then receives the fallback message
                // and the ids carried by that fallback response, together with markProcessed set
                // to false.
                storedFault.UpdateFaultTranslations(storedFault.BaseFaultJSON, response.FaultTypeId,
                response.FailureTypeId, response.ActionId, response.ShortDescriptionId, response.LongDescriptionId,
                response.FaultTypeDescription, response.FailureTypeDescription, response.ActionDescription, 
                response.ShortDescription, response.LongDescription, markProcessed);
            }
        }
    #endregion

    #region Updates
    
    /// <summary>
    /// Checks App Service for updates
    /// </summary>
    public async Task<UpdateCheckResponse> CheckForUpdates()
        {
            // Needs neither a token nor the API key; the connectivity check sits inside the try,
            // and any failure is logged and returned as null.
            try
            {
                //sanity check to ensure we have internet connectivity
                if (!CrossConnectivity.Current.IsConnected)
                {
                    SystemLog.Instance.Error($"CloudService.CheckForUpdates msg: No Internet connection detected.");
                    return null;
                }

                return await $"{MercuryCloudUrl}UpdateService/v1/Updates/{APP_VERSION}"
                      .GetJsonAsync<UpdateCheckResponse>();
            }
            catch (FlurlHttpTimeoutException)
            {
                SystemLog.Instance.Error($"CloudService.CheckForUpdates msg: Request Timeout");
            }
            catch (FlurlHttpException e)
            {
                SystemLog.Instance.Error($"CloudService.CheckForUpdates msg: {e.Message}");
            }
            return null;
        }
        #endregion

        #region Maintenance
        /// <summary>
        /// Requires a token; returns the server's list for the serial number, or null when there is
        /// no token or the request fails, so callers must handle null separately from an empty
        /// list.
        /// </summary>
        public async Task<IList<MaintenanceEntry>> GetMaintenanceByEngineSerial(string engineSerialNumber)
        {
            var accessToken = await GetAccessToken();
            if (accessToken == null)
            {
                SystemLog.Instance.Error("CloudService.GetMaintenanceByEngineSerial: No Access Token.");
                return null;
            }

            try
            {
                return await $"{MercuryCloudUrl}Maintenance/GetByEngineSerialNumber?engineSerialNumber={engineSerialNumber}"
                    .WithOAuthBearerToken(accessToken)
                    .GetAsync()
                    .ReceiveJson<IList<MaintenanceEntry>>();
            }
            catch (FlurlHttpTimeoutException)
            {
                SystemLog.Instance.Error("CloudService.GetMaintenanceByEngineSerial msg: Request Timeout");
            }
            catch (FlurlHttpException e)
            {
                SystemLog.Instance.Error($"CloudService.GetMaintenanceByEngineSerial msg: {e.Message}");
            }
            return null;
        }

        /// <summary>
        /// Posts the request and returns the list the server sends back; null means no token or a
        /// failed request.
        /// </summary>
        public async Task<IList<MaintenanceEntry>> SyncMaintenance(MaintenanceSyncRequest request)
        {
            var accessToken = await GetAccessToken();
            if (accessToken == null)
            {
                SystemLog.Instance.Error("CloudService.SyncMaintenance: No Access Token.");
                return null;
            }

            try
            {
                return await $"{MercuryCloudUrl}Maintenance/Sync"
                    .WithOAuthBearerToken(accessToken)
                    .PostJsonAsync(request)
                    .ReceiveJson<IList<MaintenanceEntry>>();
            }
            catch (FlurlHttpTimeoutException)
            {
                SystemLog.Instance.Error("CloudService.SyncMaintenance msg: Request Timeout");
            }
            catch (FlurlHttpException e)
            {
                SystemLog.Instance.Error($"CloudService.SyncMaintenance msg: {e.Message}");
            }
            return null;
        }

        /// <summary>
        /// False covers both an invalid serial number and any failure to reach the server, since
        /// every error path also returns false.
        /// </summary>
        public async Task<bool> VerifyEngineSerial(string engineSerialNumber)
        {
            var accessToken = await GetAccessToken();
            if (accessToken == null)
            {
                SystemLog.Instance.Error("CloudService.VerifyEngineSerial: No Access Token.");
                return false;
            }

            try
            {
                return await $"{MercuryCloudUrl}Maintenance/ValidateEngineSerialNumber?engineSerialNumber={engineSerialNumber}"
                    .WithOAuthBearerToken(accessToken)
                    .GetAsync()
                    .ReceiveJson<bool>();
            }
            catch (FlurlHttpTimeoutException e)
            {
                SystemLog.Instance.Error($"CloudService.VerifyEngineSerial msg: Request Timeout");
            }
            catch (FlurlHttpException e)
            {
                SystemLog.Instance.Error($"CloudService.VerifyEngineSerial msg: {e.Message}");
            }
            return false;
        }
        #endregion
    }
}
