/*
 * Exposes one reassignable static message string. The instance constructor does nothing.
 */
namespace MobileDiagnosticApp.Core.Models.Engine
{
    public class PageSetupCompleteResponder
    {
        public PageSetupCompleteResponder()
        {
        }

        public static string Message = "PageSetupComplete";
    }
}
