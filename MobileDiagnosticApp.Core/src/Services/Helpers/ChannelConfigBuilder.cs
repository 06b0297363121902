namespace MobileDiagnosticApp.Core.Services.Helpers
{
    using System;
    using MobileDiagnosticApp.Core.Models.Engine;

    /// <summary>
    /// Channel configuration strings.
    /// </summary>
    public class ChannelConfigBuilder
    {
        /// <summary>
        /// Build config (hex) string.
        /// </summary>
        /// <param name="channel">Channel config info.</param>
        /// <param name="engines">Number of engines.</param>
        /// <returns>Channel config hex string.</returns>
        public static string BuildConfigHexString(ChannelConfigInfo channel, int engines)
        {
            return BitConverter.ToString(BuildConfigBytes(channel, engines));
        }

        /// <summary>
        /// Build config bytes.
        /// </summary>
        /// <param name="channel">Channel config info.</param>
        /// <param name="engines">Number of engines.</param>
        /// <returns>Channel config bytes string.</returns>
        public static byte[] BuildConfigBytes(ChannelConfigInfo channel, int engines)
        {
            byte[] value = new byte[6] { 0, 0, 0, 0, 0, 0 };
            byte[] idbuff = BitConverter.GetBytes(channel.UniversalId);
            value[0] = idbuff[0];
            value[1] = idbuff[1];
            // Bits 0-3 of byte 2 are an engine mask filled from the bottom. Example: 3 engines
            // gives 0b0111; bit 3 is set only when engines is exactly 4.
            value[2] = (byte)(value[2] | ((engines >= 1) ? 1 : 0));
            value[2] = (byte)(value[2] | ((engines >= 2) ? 2 : 0));
            value[2] = (byte)(value[2] | ((engines >= 3) ? 4 : 0));
            value[2] = (byte)(value[2] | ((engines == 4) ? 8 : 0));
            // Rate spans two bytes: its low 4 bits go to the top of byte 2 and the rest to byte 3.
            // Example: Rate 0x25 gives byte2 high nibble 5 and byte3 0x02. Bits above 9 of Rate
            // are lost in the byte cast, and Rate values of 64 or more collide with Samples.
            value[2] = (byte)(value[2] | ((channel.Rate & 15) << 4));
            value[3] = (byte)(value[3] | ((channel.Rate & (65535 - 15)) >> 4));
            // Samples takes bits 6-7 of byte 3; the cast to byte drops anything above 2 bits.
            value[3] = (byte)(value[3] | (channel.Samples << 6));
            value[4] = (byte)(value[4] | (channel.Min));//high byte is part of sample byte and low byte is included
            value[5] = (byte)(value[5] | (channel.Max));//high byte is part of sample byte and low byte is included

            return value;
        }
        public static byte[] BuildZeroConfigBytes(ChannelConfigInfo channel, int engines)
        {
            byte[] value = new byte[6] { 0, 0, 0, 0, 0, 0 };
            byte[] idbuff = BitConverter.GetBytes(channel.UniversalId);
            value[0] = idbuff[0];
            value[1] = idbuff[1];
            // Same layout as BuildConfigBytes but with the engine mask cleared; the engines
            // argument is not used.
            value[2] = (byte)(value[2] | (0));
            value[2] = (byte)(value[2] | ((channel.Rate & 15) << 4));
            value[3] = (byte)(value[3] | ((channel.Rate & (65535 - 15)) >> 4));
            value[3] = (byte)(value[3] | (channel.Samples << 6));
            value[4] = (byte)(value[4] | (channel.Min));//high byte is part of sample byte and low byte is included
            value[5] = (byte)(value[5] | (channel.Max));//high byte is part of sample byte and low byte is included

            return value;
        }
    }
}
