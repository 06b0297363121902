/*
 * Implicit states 0 to 4, ending with Completed at 4.
 */
namespace MobileDiagnosticApp.Core.Services
{
    public enum ModuleStates
    {
        ReadModuleData,
        ReadModuleRecord,
        VerifyModuleData,
        UpdateModuleData,
        Completed
    }
}
