namespace MobileDiagnosticApp.Core.Contracts
{
    /// <summary>
    /// Marks a class that reports sync errors (used as a message sender type).
    /// </summary>
    public interface ISyncErrorSender
    {
    }
}
