using System;

namespace GenericDataAccess.Profile
{
    /// <summary>
    /// One boat, known by the diagnostic module it carries (ModuleId is the module's address).
    /// </summary>
    public interface IBoatProfile : IDataObject
    {
        string Id { get; }
        string ModuleId { get; }
        string ModuleName { get; }
        DateTimeOffset LastConnection { get; }
        IModuleData ModuleData { get; }

        void SetModuleName(string name);
        void SetLastConnection(DateTimeOffset timestamp);
    }
}
