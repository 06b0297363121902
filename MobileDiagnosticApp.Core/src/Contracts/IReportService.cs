/*
 * Generates a session report as a string; the photo list may be omitted and is then null.
 */
using GenericDataAccess.Profile;
using Plugin.Media.Abstractions;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MobileDiagnosticApp.Core.Contracts
{
    public interface IReportService
    {
        Task<string> GenerateReport(IProfileSession session, List<MediaFile> optionalPhotos = null);
    }
}
