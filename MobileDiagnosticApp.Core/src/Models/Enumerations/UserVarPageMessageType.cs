namespace MobileDiagnosticApp.Core.Models.Enumerations
{
    /// <summary>
    /// Byte 3 of a user var reply, matching the request's read (0) / write (1) byte: a read is
    /// answered with an Indication carrying the value, a write with a Response carrying a status.
    /// </summary>
    public enum UserVarPageMessageType : byte
    {
        Indication = 0x00,
        Response = 0x01
    }
}
