namespace GenericDataAccess
{
    /// <summary>
    /// A stored record: Save writes it (giving it a key first when it has none), Remove deletes it.
    /// </summary>
    public interface IDataObject
    {
        void Save();
        void Remove();
    }
}
