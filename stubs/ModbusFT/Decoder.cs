// Stand-in for the missing outside library ModbusFT: ModbusFT.Common.Decoder, the register/value
// conversions the drivers call (written from their callers; see ../shared/METER.md section 1).
using System;

namespace ModbusFT.Common
{
    public class Decoder : IDisposable
    {
        /// <summary>hi &lt;&lt; 16 | lo.</summary>
        public uint TwoUShortToUInt(ushort hi, ushort lo)
        {
            return ((uint)hi << 16) | lo;
        }

        /// <summary>hi &lt;&lt; 16 | lo as a signed 32-bit value.</summary>
        public int TwoUShortToInt(ushort hi, ushort lo)
        {
            return unchecked((int)TwoUShortToUInt(hi, lo));
        }

        /// <summary>IEEE 754 single whose bits are hi &lt;&lt; 16 | lo.</summary>
        public float TwoUShortToFloat(ushort hi, ushort lo)
        {
            return BitConverter.Int32BitsToSingle(TwoUShortToInt(hi, lo));
        }

        /// <summary>Unix time (seconds since 1970-01-01 UTC) to local time.</summary>
        public DateTime UnixTimeStampToDateTime(double unixTimeStamp)
        {
            return DateTime.UnixEpoch.AddSeconds(unixTimeStamp).ToLocalTime();
        }

        /// <summary>Inverse of UnixTimeStampToDateTime: a local (or unspecified, taken as local) or UTC time to Unix time.</summary>
        public double DateTimeToUnixTimeStamp(DateTime dateTime)
        {
            return (dateTime.ToUniversalTime() - DateTime.UnixEpoch).TotalSeconds;
        }

        /// <summary>Whole seconds of a Unix time as two registers [hi, lo].</summary>
        public ushort[] DoubleToTwoUshort(double value)
        {
            double whole = Math.Floor(value);
            uint v = whole <= 0 ? 0u : whole >= uint.MaxValue ? uint.MaxValue : (uint)whole;
            return new ushort[] { (ushort)(v >> 16), (ushort)(v & 0xFFFF) };
        }

        public void Dispose()
        {
        }
    }
}
