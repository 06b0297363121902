/*
 * Declares active fault tracking per engine id, turning fault alerts on or off, refreshing, and
 * checking whether a fault key is ignored or blocked for an engine.
 */
using MobileDiagnosticApp.Core.Models.Faults;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MobileDiagnosticApp.Core.Contracts
{
    public interface IFaultService
    {
        bool ClearLog { get; }

        void EnableFaultAlerts(bool notify);

        List<Fault> GetActiveFaults();

        List<Fault> GetActiveFaultsByEngineId(int engineId);

        bool CheckActiveFaultsByEngineId(int engineId);

        void ClearActiveFaultsByEngine(int engineId);

        void ClearAllActiveFaults();

        Task RefreshFaultData();

        bool CheckFaultIgnored(string key, int engineId);

        bool CheckFaultBlocked(string key, int engineId);

        /// <summary>
        /// Its string result has the same type as the key taken by CheckFaultIgnored,
        /// CheckFaultBlocked and RemoveActiveFault.
        /// </summary>
        string GetFaultKey(IFault storedFault);

        bool HasActiveFaults { get; }

        void RemoveActiveFault(string faultKey, int engineId);
    }
}
