namespace GenericDataAccess.Profile
{
    /// <summary>
    /// Hardware and firmware data read from the module. The string properties are declared here
    /// because the module service reads them from this interface by reflection.
    /// </summary>
    public interface IModuleData : IDataObject
    {
        string WirelessModuleSerialNumber { get; set; }
        string WirelessModuleHardwareVersion { get; set; }
        string MainAppVersion { get; set; }
        string BootloaderVersion { get; set; }
        string WirelessModuleSoftwareID { get; set; }
        string WirelessModuleCalibrationID { get; set; }
        string RadioModel { get; set; }
        string RadioVersion { get; set; }

        void SetOwningProfile(string profileId);
    }
}
