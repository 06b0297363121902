namespace GenericDataAccess.Profile
{
    /// <summary>
    /// Engine positions as engine ids 1..4, in the order of Engine1Seen..Engine4Seen.
    /// </summary>
    public enum EngineLocation
    {
        STBD = 1,
        PORT = 2,
        InnerSTBD = 3,
        InnerPORT = 4
    }
}
