namespace MobileDiagnosticApp.Core.Services.Auth
{
    /// <summary>
    /// The signed-in user as the authentication service returns it; CloudService copies it into
    /// the user profile and sends AccessToken as the bearer token.
    /// </summary>
    public class UserContext
    {
        public string AccessToken { get; set; }
        public string UserIdentifier { get; set; }
        public string IdentityProvider { get; set; }
        public string GivenName { get; set; }
        public string FamilyName { get; set; }
        public string EmailAddress { get; set; }
        public bool IsLoggedOn { get; set; }

        public UserContext() { }
    }
}
