namespace GenericDataAccess.Maintenance
{
    /// <summary>
    /// Kinds of maintenance, in the order of the picker (records store the position).
    /// </summary>
    public enum MaintenanceType
    {
        None,
        OilChange,
        BeltChange,
        Anodes,
        FuelFilter,
        SparkPlugs,
        Thermostat,
        GearcaseLube,
        ImpellerChange
    }
}
