/*
 * Decodes a legacy fault record from raw bytes during construction. The parameterless constructor
 * leaves every field at its default.
 */
using System;

namespace MobileDiagnosticApp.Core.Models.Faults
{
    public class LegacyFault : BaseFault
    {
        public LegacyFault() { }

        public LegacyFault(byte[] data) : base(data)
        {
            SetFields();
        }

        private void SetFields()
        {
            if (_data != null)
            {
                // Needs at least 4 bytes. For byte 0 = 0x21, the low nibble gives type 1 and the
                // high nibble gives position 2. Bit 0 of byte 1 is the active flag, and bytes 2
                // and 3 form the ID in machine byte order.
                FaultType = ((FaultType)(byte)(_data[0] & 0x0F));
                Position = (Engine)((byte)(_data[0] >> 4));
                IsActive = ((_data[1] & 0x01) != 0);
                FaultId = BitConverter.ToUInt16(_data, 2);
            }
        }
    }
}
