namespace GenericDataAccess.Profile
{
    /// <summary>
    /// Minutes an engine ran within one rpm range; Index orders the bands.
    /// </summary>
    public interface IRuntimeBand : IDataObject
    {
        int Index { get; }
        int RpmLow { get; }
        int RpmHigh { get; }
        int TimeInMinutes { get; }
    }
}
