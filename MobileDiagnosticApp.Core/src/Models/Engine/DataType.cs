/*
 * Implicit values 0 to 3, with Null as the default value.
 */
namespace MobileDiagnosticApp.Core.Models.Engine
{
    public enum DataType
    {
        Null,
        String,
        Hex,
        Decimal
    }
}
