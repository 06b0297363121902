/*
 * Bit flags, one per engine, so Engine1 | Engine4 is 0x09 and None is 0.
 */
using System;

namespace MobileDiagnosticApp.Core.Models.Faults
{
    [Flags]
    public enum Engine : byte
    {
        None = 0x00,
        Engine1 = 0x01,
        Engine2 = 0x02,
        Engine3 = 0x04,
        Engine4 = 0x08
    }
}
