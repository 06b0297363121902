namespace MobileDiagnosticApp.Core.Models.Engine
{
    /// <summary>
    /// Selects whether a data item is read as a live channel or as a configuration user variable.
    /// </summary>
    public enum DataItemAccessPoint : ushort
    {
        None = 0x0,
        
        /// <summary>
        /// Live data
        /// </summary>
        Channel = 0x1,

        /// <summary>
        /// Configuration data
        /// </summary>
        UserVar = 0x2,
    }
}
