namespace MobileDiagnosticApp.Core.Models.Enumerations
{
    /// <summary>
    /// Byte 0 of a user var reply: 0 starts a reply, later packets count up from 1.
    /// </summary>
    public enum UserVarPage : byte
    {
        Page0 = 0x00
    }
}
