/*
 * Declares control of the connected module: sending module and DFM commands, reading and verifying
 * module ID data, turning broadcasting on and off, managing current and default pages and page
 * configs, and downloading logs. It also exposes flags for download progress and broadcast
 * outcomes.
 */
using GenericDataAccess.Profile;
using MobileDiagnosticApp.Core.Models.BLE;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MobileDiagnosticApp.Core.Contracts
{
    public interface IModuleService
    {
        bool DownloadInProgress { get; }

        bool BroadcastOnSuccess { get; }

        bool BroadcastOffSuccess { get; }

        bool UserSentCommand { get; set; }

        bool ConnectionDataReadComplete { get; set; }

        IModuleData ConnectedModule { get; }

        Dictionary<int, List<uint>> DefaultPageItems { get; set; }

        void Setup();

        /// <summary>
        /// Unlike ExecuteModuleCommand, which returns nothing, this returns a bool and takes a
        /// timeOut that is 1000 when omitted.
        /// </summary>
        bool ExecuteUserCommand(ModuleCommands command, byte? c1, byte? c2, byte? c4 = null, uint? c5 = null,
                                int timeOut = 1000);

        void ExecuteModuleCommand(ModuleCommands command, byte? c1, byte? c2,
                                byte? c4 = null, uint? c5 = null);

        void ExecuteDFMCommand(ModuleCommands command, byte engine, byte request, byte function, byte lsb, byte msb);

        Task GetModuleIDData();

        Task VerifyModuleIDData();

        Task TurnOnBroadCasting();

        Task TurnOffBroadCasting();

        Task GetCurrentPage();

        Task<bool> SetCurrentPage(int pageId, bool isInit = false);

        Task SavePageConfig();

        /// <summary>
        /// maxPageId is 0 when omitted.
        /// </summary>
        Task GetDefaultPageConfig(int minPageId, int maxPageId = 0);

        Task DownloadLog(ModuleCommands command, int engine);

        void LogDownloadCompleted();
    }
}
