/*
 * Declares engine data access: initialization, CAN and channel setup, current data per engine or
 * for all, user variable reads, fuel counters, and per-page channel configuration edits.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MobileDiagnosticApp.Core.Models.Engine;
using MobileDiagnosticApp.Core.Models.Enums;

namespace MobileDiagnosticApp.Core.Contracts
{
    public interface IEngineService
    {
        int ActiveEngineCount { get; }

        ActiveEngines ActiveEngines { get; }

        Task Initialize();

        Task CheckCANData();

        Task SetChannelConfigs();

        /// <summary>
        /// Takes an engine id and returns one EngineData; the overload without an id returns a list
        /// instead.
        /// </summary>
        EngineData GetCurrentEngineData(int id);

        List<EngineData> GetCurrentEngineData();

        Task ReadAllUserVars();

        Task ReadGeneralUserVars();

        Task ResetTotalFuelBurned();

        void WriteToFuelOnBoard(decimal data);

        ActiveEngines GetCurrentActiveEngines();

        Task EditPageChannelConfigs(int pageId, List<OptionalSensors> currChannels, List<OptionalSensors> overwriteChannels);

        Task RemovePageChannelConfig(int pageId);
    }
}
