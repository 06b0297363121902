namespace GenericDataAccess.ConnectedModules
{
    /// <summary>
    /// A diagnostic module seen over Bluetooth; a smaller Distance means a nearer module.
    /// </summary>
    public interface IDeviceInfo : IDataObject
    {
        string Id { get; }
        string Name { get; }
        string Address { get; }
        string ProfileBoatName { get; set; }
        double Distance { get; }
    }
}
