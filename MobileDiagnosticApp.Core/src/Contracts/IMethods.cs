/*
 * Platform calls: close the app, documents path, open a PDF.
 */
using System.Threading.Tasks;

namespace MobileDiagnosticApp.Core.Contracts
{
    public interface IMethods
    {
        Task CloseApplication();

        string GetDocumentsPath();

        void OpenPdf(string path);
    }
}
