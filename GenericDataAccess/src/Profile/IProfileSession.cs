/*
 * A session record tied to its profile by ProfileId. GetEngineInfo and GetFaultsForEngineLocation
 * both take the engine id 1..4 that EngineLocation and the four seen flags share.
 */
using System;
using System.Collections.Generic;
using GenericDataAccess.Faults;

namespace GenericDataAccess.Profile
{
    /// <summary>
    /// One connection to a boat's module: engines seen, their infos and the faults stored.
    /// </summary>
    public interface IProfileSession : IDataObject
    {
        string Id { get; }
        string ProfileId { get; }
        string SessionName { get; }
        bool Engine1Seen { get; }
        bool Engine2Seen { get; }
        bool Engine3Seen { get; }
        bool Engine4Seen { get; }
        DateTimeOffset LastConnection { get; }
        string ActiveSensors { get; }
        List<IStoredFault> Faults { get; }
        List<IStoredFault> BlockedFaults { get; }

        IEngineInfo GetEngineInfo(int engineId);
        List<IStoredFault> GetFaultsForEngineLocation(int engineId);
        void SetActiveSensors(string activeSensors);
        /// <summary>
        /// Sets all four seen flags in one call, with e1..e4 in engine-id order.
        /// </summary>
        void SetEnginesSeen(bool e1, bool e2, bool e3, bool e4);
        void SetSessionName(string name);
        void SetLastConnection(DateTimeOffset timestamp);
    }
}
