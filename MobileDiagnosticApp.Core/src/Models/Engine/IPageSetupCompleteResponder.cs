namespace MobileDiagnosticApp.Core.Models.Engine
{
    /// <summary>
    /// Sender type of the PageSetupCompleteResponder.Message reply that lets EngineService go on
    /// after channel setup.
    /// </summary>
    public interface IPageSetupCompleteResponder
    {
    }
}
