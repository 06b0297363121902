/*
 * Maps between numeric engine IDs 1–4 and Engine positions, and reads the software identifier of
 * the engine a fault belongs to. The lookup turns the fault's position into an ID through the
 * reverse mapping, then reads that engine's info from the current profile session got through
 * DependencyService.
 */
using GenericDataAccess;
using System;
using Xamarin.Forms;
using MobileDiagnosticApp.Core.Models.Faults;
using MobileDiagnosticApp.Core.Contracts;

namespace MobileDiagnosticApp.Core.Services.Helpers
{
    public static class FaultHelper
    {
        public static Engine GetFaultEnginePosition(int engineId)
        {
            switch (engineId)
            {
                case 1:
                    return Engine.Engine1;
                case 2:
                    return Engine.Engine2;
                case 3:
                    return Engine.Engine3;
                case 4:
                    return Engine.Engine4;
                default:
                    // Any ID outside 1–4 throws, so callers must validate first.
                    throw new Exception("Invalid EngineId passed: Fault Engine Position does not exist");
            }
        }

        public static int GetFaultEngineIdByPosition(Engine pos)
        {
            switch (pos)
            {
                case Engine.Engine1:
                    return 1;
                case Engine.Engine2:
                    return 2;
                case Engine.Engine3:
                    return 3;
                case Engine.Engine4:
                    return 4;
                default:
                    // Any position other than Engine1–Engine4 throws instead of giving a fallback
                    // ID.
                    throw new Exception("Invalid EngineId passed: Fault Engine Position does not exist");
            }
        }

        public static string GetSoftwareVersionForFault(IFault fault)
        {
            GenericDataAccess.Profile.IProfileSession session = DependencyService.Get<IProfileService>().CurrentSession;
            // An unmapped position throws here, before the session is used.
            var engineId = FaultHelper.GetFaultEngineIdByPosition(fault.Position);

            switch (engineId)
            {
                case 1:
                    // Each step is null-conditional, so a missing session, engine info or
                    // SoftwareId gives null; NUL characters are removed and the result trimmed, so
                    // "AB12\0\0 " becomes "AB12".
                    return session?.GetEngineInfo(1)?.SoftwareId?.Replace("\0", "")?.Trim();
                case 2:
                    return session?.GetEngineInfo(2)?.SoftwareId?.Replace("\0", "")?.Trim();
                case 3:
                    return session?.GetEngineInfo(3)?.SoftwareId?.Replace("\0", "")?.Trim();
                case 4:
                    return session?.GetEngineInfo(4)?.SoftwareId?.Replace("\0", "")?.Trim();
                default:
                    return String.Empty;
            }
        }

    }
}
