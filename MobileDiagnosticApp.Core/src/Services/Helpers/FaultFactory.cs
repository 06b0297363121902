/*
 * Picks the fault type from the raw record length: 4 bytes make a LegacyFault, 9 bytes a
 * UniversalFault.
 */
using MobileDiagnosticApp.Core.Models.Faults;

namespace MobileDiagnosticApp.Core.Services.Helpers
{
    public static class FaultFactory
    {

        public static IFault GetFault(byte[] data)
        {
            IFault fault = null;
            if (data != null && data.Length == 4)
            {
                fault = new LegacyFault(data);
            }
            else if (data != null && data.Length == 9)
            {
                fault = new UniversalFault(data);
            }
            
            // Null data or any other length yields null, so callers must check the result.
            return fault;
        }
    }
}
