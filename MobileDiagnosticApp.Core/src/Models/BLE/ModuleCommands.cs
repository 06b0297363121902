/*
 * Byte command codes taken by IModuleService. Members through RebootModule get implicit values
 * counting up from CommandVersion at 0, so their order fixes each code. The last four jump to
 * explicit values.
 */
namespace MobileDiagnosticApp.Core.Models.BLE
{
    public enum ModuleCommands : byte
    {
        CommandVersion = 0x0,
        GetMainAppVersion,
        GetBootloaderVersion,
        GetWirelessModuleSoftwareID,
        GetWirelessModuleCalibrationID,
        GetRadioModel,
        GetRadioVersion,
        ResetFaultLog,
        ResetStartLog,
        DownloadFaultLog,
        DownloadStartLog,
        GetFaultLogLength,
        GetStartLogLength,
        /// <summary>
        /// By position this is 13 (0x0D); adding or moving a member above it changes the code.
        /// </summary>
        BroadcastData,
        TripLogAReset,
        TripLogBReset,
        DownloadTripLogA,
        DownloadTripLogB,
        FactoryReset,
        GetShutdownTimerDelay,
        SetShutdownTimerDelay,
        GetWirelessModuleHardwareVersion,
        GetWirelessModuleSerialNumber,
        ResetBonds,
        SaveChannelConfigOnDisconnect,
        SetConnectionParameters,
        GetConnectionParameters,
        SetCurrentPage,
        GetCurrentPage,
        SetStartupPage,
        GetStartupPage,
        SaveAllConfigPages,
        SaveConfigPage,
        EraseAllConfigPages,
        EraseConfigPage,
        ReadChannelConfig,
        PCMAuthenticationStatus,
        ForceEngineDisconnect,
        DownloadRPMBandLog,
        GetApplicationType,
        ReadPageChannelIDs,
        DFM,
        ERIRequest,
        FreezeFrameRequest,
        CANBussReport,
        SetApplicationType,
        GetMaintenanceData,
        ResetMaintenanceData,
        SetStartupApplicationType,
        RebootModule,
        /// <summary>
        /// The implicit run ends at RebootModule, 49 (0x31); 0xFD has no member.
        /// </summary>
        ReadFleetString = 0xFB,
        WriteFleetString = 0xFC,
        SetFuelLevel = 0xFE,
        Simulator = 0xFF,
    }
}
