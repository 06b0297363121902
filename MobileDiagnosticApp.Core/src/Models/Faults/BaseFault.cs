/*
 * Common base for fault records built from raw bytes. The data constructor only stores the array
 * in _data, and subclasses decode their fields from it. The static helpers wrap the same bytes as
 * either fault layout, so the caller chooses which one applies.
 */
using System;
using MobileDiagnosticApp.Core.Extensions;

namespace MobileDiagnosticApp.Core.Models.Faults
{
    public class BaseFault : IFault
    {
        public FaultType FaultType { get; set; }
        public Engine Position { get; set; }
        public int FaultId { get; set; }
        public bool IsActive { get; set; }
        public double Runtime { get; set; }
        public DateTime TimeStamp { get; set; }

        protected byte[] _data;

        public BaseFault() { }

        public BaseFault(byte[] data)
        {
            _data = data;
        }

        public static UniversalFault ToUniversalFault(byte[] data)
        {
            return new UniversalFault(data);
        }

        public static LegacyFault ToLegacyFault(byte[] data)
        {
            return new LegacyFault(data);
        }
    }
}
