/*
 * Result codes 0 to 5 for a user variable operation; 0 is Success.
 */
namespace MobileDiagnosticApp.Core.Services.Helpers
{
    public enum UserVarResponse
    {
        Success = 0x0,
        Failure = 0x1,
        Unknown = 0x2,
        WrongSize = 0x3,
        OutofOrder = 0x4,
        CanFormat = 0x5,
    }
}
