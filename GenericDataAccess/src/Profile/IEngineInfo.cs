/*
 * Per-engine data within a session. Identity strings and runtime are read through get-only
 * properties and change only through the Set methods. Runtime bands are added one at a time and
 * read back as a list.
 */
using System;
using System.Collections.Generic;

namespace GenericDataAccess.Profile
{
    /// <summary>
    /// Identity, runtime and run-time bands of one engine (EngineId 1..4) in a session.
    /// </summary>
    public interface IEngineInfo : IDataObject
    {
        int EngineId { get; }
        string CalibrationId { get; }
        string SerialNumber { get; }
        string SoftwareId { get; }
        bool IsVerifiedSerialNumber { get; }
        double Runtime { get; }
        DateTimeOffset FaultLogTimestamp { get; }

        List<IRuntimeBand> GetRuntimeBands();
        void AddRuntimeBand(IRuntimeBand band);
        void SetCalibrationId(string calId);
        void SetSoftwareId(string swId);
        void SetSerialNumber(string serial, bool isVerifiedSerial = false);
        void SetRuntime(double time);
        void SetFaultLogTimestamp(DateTimeOffset timestamp);
    }
}
