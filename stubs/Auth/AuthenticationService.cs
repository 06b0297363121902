// Stand-in for the sign-in service behind IAuthenticationService (an interactive identity-provider
// sign-in, not to be had here). It signs in, without asking, the account named by the environment
// variable MDA_ACCOUNT (an e-mail address): the user's given name is the part before '@', and the
// access token is "local:<account>", the form the cloud replacement server (stubs/CloudServer)
// accepts for an account its data file lists. With no account set, sign-in ends as a user's cancel
// does (MsalClientException "authentication_canceled"). Signing out leaves a context that is not
// logged on.
using System;
using System.Threading.Tasks;
using Microsoft.Identity.Client;
using MobileDiagnosticApp.Core.Services.Auth;

[assembly: Xamarin.Forms.Dependency(typeof(Auth.AuthenticationService))]
namespace Auth
{
    public class AuthenticationService : IAuthenticationService
    {
        UserContext _user = new UserContext();

        public void SetParent(object parent)
        {
        }

        public async Task<UserContext> SignInAsync()
        {
            var account = Environment.GetEnvironmentVariable("MDA_ACCOUNT");
            if (string.IsNullOrWhiteSpace(account))
                throw new MsalClientException(MsalError.AuthenticationCanceledError, "No account is set (MDA_ACCOUNT).");

            _user = new UserContext
            {
                AccessToken = "local:" + account,
                UserIdentifier = account.ToLowerInvariant(),
                IdentityProvider = "local",
                EmailAddress = account,
                GivenName = account.Split('@')[0],
                FamilyName = "",
                IsLoggedOn = true
            };
            return _user;
        }

        public async Task<UserContext> SignOutAsync()
        {
            _user = new UserContext();
            return _user;
        }

        public async Task<UserContext> EditProfileAsync() => _user;

        public async Task<UserContext> ResetPasswordAsync() => _user;
    }
}
