/*
 * Defines the fault type byte codes and the fault record shape: id, type, engine position flags,
 * active state, timestamp and runtime.
 */
using System;

namespace MobileDiagnosticApp.Core.Models.Faults
{
    public enum FaultType : byte
    {
        Unknown = 0x0,
        Universal = 0x01,
        Legacy = 0x02
    }

    public interface IFault
    {
        int FaultId { get; set; }

        FaultType FaultType { get; set; }

        Engine Position { get; set; }

        bool IsActive { get; set; }

        DateTime TimeStamp { get; set; }

        double Runtime { get; set; }
    }
}
