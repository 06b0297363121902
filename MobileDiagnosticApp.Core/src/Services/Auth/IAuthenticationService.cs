using System.Threading.Tasks;

namespace MobileDiagnosticApp.Core.Services.Auth
{
    /// <summary>
    /// Contract for interactive sign-in with Microsoft Identity.
    /// </summary>
    public interface IAuthenticationService
    {
        /// <summary>
        /// Set the parent before any interactive call so the login UI has a host.
        /// </summary>
        void SetParent(object parent);

        /// <summary>
        /// Redirects the user to Azure login screen and returns back
        /// </summary>
        /// <returns></returns>
        Task<UserContext> SignInAsync();

        /// <summary>
        /// Performs sign out of the user from MS AuthN library
        /// </summary>
        /// <returns></returns>
        Task<UserContext> SignOutAsync();

        /// <summary>
        /// Performs edit profile of the user from MS AuthN library
        /// </summary>
        /// <returns></returns>
        Task<UserContext> EditProfileAsync();

        /// <summary>
        /// Performs reset password of the user from MS AuthN library
        /// </summary>
        /// <returns></returns>
        Task<UserContext> ResetPasswordAsync();
    }
}
