using System;
using System.Collections.Generic;
using MobileDiagnosticApp.Core.Extensions;

namespace MobileDiagnosticApp.Core.Models.Faults
{
    public class UniversalFault : BaseFault
    {
        private byte[] _faultData;
        /// <summary>
        /// 3 bits
        /// </summary>
        public byte FaultSeverity { get; set; }
        /// <summary>
        /// 9 bits
        /// </summary>
        public System.UInt16 ActionId { get; set; }
        /// <summary>
        /// 11 bits
        /// </summary>
        public System.UInt16 LongId { get; set; }
        /// <summary>
        /// 12 bits
        /// </summary>
        public System.UInt16 ShortId { get; set; }
        /// <summary>
        /// 7 bits
        /// </summary>
        public byte FailureTypeId { get; set; }

        public UniversalFault() { }

        /// <summary>
        /// Expects at least 11 bytes: two header bytes followed by 9 bytes of packed fault data.
        /// </summary>
        public UniversalFault(byte[] data) : base(data)
        {
            SetFields();
        }

        /// <summary>
        /// Log records have no two-byte header, so the whole array is treated as packed fault data.
        /// </summary>
        public static UniversalFault FromLog(byte[] data)
        {
            UniversalFault fault = new UniversalFault
            {
                _data = data
            };
            fault._faultData = fault._data;
            fault.ProcessFaultData();
            return fault;
        }

        private void SetFields()
        {
            if (_data != null)
            {
                FaultType = ((FaultType)(byte)(_data[0] & 0x0F));
                Position = (Engine)((byte)(_data[0] >> 4));
                IsActive = ((_data[1] & 0x01) != 0);
                // Takes the 9 bytes after the header; only the first 8 are read when unpacking.
                _faultData = _data.Slice(2, 9);
                ProcessFaultData();
            }
        }

        private void ProcessFaultData()
        {
            /* SPN 524288 Bits:
             * 3 bits = FMI
             * 9 bits = Actions
             * 11 bits = Long Mfg Desc
             * 12 bits = Short Mfg Desc
             * 7 bits = Failure Type
             */

            List<byte> fData = new List<byte>(_faultData);

            // Pads short records with zeros so the 64-bit read never runs past the end; missing
            // high fields decode as zero.
            while (fData.Count < 8)
            {
                fData.Add(0x00);
            }
            
            // Fields are packed from the low bit up in little-endian order: 3+9+11+12+7 = 42 bits,
            // then the ID from bit 42.
            var packed = BitConverter.ToUInt64(fData.ToArray(), 0);
            UInt64 masked = 0;
            masked = packed & 7;//anything below 3 bits
            FaultSeverity = (byte)masked;
            masked = packed & 4088;//after due to FMI(first 3 bits) + second 9 bits
            ActionId = (System.UInt16)(masked >> 3);
            masked = packed & 8384512;//after due to both previous steps(3+9 = 12) + third 11 bits
            LongId = (System.UInt16)(masked >> 12);
            masked = packed & 34351349760; //after all three previous steps(12+11 = 23) + fourth 12 bits
            ShortId = (System.UInt16)(masked >> 23);
            masked = packed & 4363686772736; //after all four previous steps(23+12 = 35) + final 7 bits
            FailureTypeId = (byte)(masked >> 35);
            // Mask covers bits 42-55, but the cast to UInt16 keeps only 16 bits of the shifted
            // value.
            masked = packed & 72053195991416832; //after all the previous steps(35+7 = 42) + the raw fault ID/SPN
            FaultId = (System.UInt16)(masked >> 42);
        }
    }
}
