/*
 * Reads the meter's recording configuration over Modbus once, at construction, and keeps an
 * enabled flag, a recording interval and a LogType for each log kind. The constructor reads twenty
 * registers, Set decodes them as five pairs of enable flag and interval code, and TimeCalculator
 * turns each code into a TimeSpan. GetRecordTimebyType lets callers look up an interval by
 * LogType, and all power log types share one interval. Event logging has no register of its own
 * and is always marked enabled.
 */
using ModbusFT.Common;
using static GALTETOR.Common.Enums;
using System;
using System.Reflection;

namespace GALTETOR.Generic
{
    public class RecordSettings : IDisposable
    {
        private bool _isDisposed = false;

        public bool ProfileEnable { get; set; }
        public TimeSpan ProfileRecordTime { get; set; }
        public LogType ProfileLogType { get; set; }

        public bool CurrentEnable { get; set; }
        public TimeSpan CurrentRecordTime { get; set; }
        public LogType CurrentLogType { get; set; }

        public bool VoltageEnable { get; set; }
        public TimeSpan VoltageRecordTime { get; set; }
        public LogType VoltageLogType { get; set; }

        public bool PowerEnable { get; set; }
        public TimeSpan PowerRecordTime { get; set; }
        public LogType PowerLogType { get; set; }

        public bool ThdEnable { get; set; }
        public TimeSpan ThdRecordTime { get; set; }
        public LogType ThdLogType { get; set; }

        /// <summary>
        /// Set always enables events and gives them no interval, so GetRecordTimebyType returns
        /// TimeSpan.Zero for EventRecord.
        /// </summary>
        public bool EventEnable { get; set; }
        public LogType EventLogType { get; set; }

        /// <summary>
        /// If the read or the decoding fails, the error is only logged, and properties not yet set
        /// keep their defaults: false flags and zero intervals.
        /// </summary>
        public RecordSettings(ModbusFT.Base modbus)
        {
            ReadRecordSettings(modbus);
        }

        private void ReadRecordSettings(ModbusFT.Base modbus)
        {
            Console.WriteLine();
            Console.WriteLine("/*************** ReadRecordSettings ***************/");

            try
            {
                // Twenty words hold five settings of two 32-bit values each: an enable flag and an
                // interval code.
                UInt16[] readBlock = new UInt16[20];

                // The read repeats until ReadMultipleRegisters returns 0, with no delay or limit,
                // so construction blocks until a read gives 0.
                while (modbus.ReadMultipleRegisters(0x4C01, readBlock, (UInt16)readBlock.Length) != 0)
                {
                }

                Set(readBlock);

                Console.WriteLine(ToString());
            }
            catch (Exception ex)
            {
                Console.WriteLine(this.GetType().FullName + "." + MethodBase.GetCurrentMethod().Name + "() - ex: " + ex.Message);
            }
        }

        private void Set(UInt16[] buf)
        {
            try
            {
                using (ModbusFT.Common.Decoder decoder = new ModbusFT.Common.Decoder())
                {
                    // Any nonzero value counts as enabled. The block order is profile, voltage,
                    // current, power, THD, which differs from the property and ToString order, so
                    // indexes must follow this sequence.
                    ProfileEnable = Convert.ToBoolean(decoder.TwoUShortToUInt(buf[0], buf[1]));
                    ProfileRecordTime = TimeCalculator(decoder.TwoUShortToUInt(buf[2], buf[3]));
                    ProfileLogType = LogType.ProfileRecord;

                    VoltageEnable = Convert.ToBoolean(decoder.TwoUShortToUInt(buf[4], buf[5]));
                    VoltageRecordTime = TimeCalculator(decoder.TwoUShortToUInt(buf[6], buf[7]));
                    VoltageLogType = LogType.VoltageRecord;

                    CurrentEnable = Convert.ToBoolean(decoder.TwoUShortToUInt(buf[8], buf[9]));
                    CurrentRecordTime = TimeCalculator(decoder.TwoUShortToUInt(buf[10], buf[11]));
                    CurrentLogType = LogType.CurrentRecord;

                    PowerEnable = Convert.ToBoolean(decoder.TwoUShortToUInt(buf[12], buf[13]));
                    PowerRecordTime = TimeCalculator(decoder.TwoUShortToUInt(buf[14], buf[15]));
                    // The power interval is tagged PowerAvgRecord, but GetRecordTimebyType returns
                    // it for every power log type.
                    PowerLogType = LogType.PowerAvgRecord;

                    ThdEnable = Convert.ToBoolean(decoder.TwoUShortToUInt(buf[16], buf[17]));
                    ThdRecordTime = TimeCalculator(decoder.TwoUShortToUInt(buf[18], buf[19]));
                    ThdLogType = LogType.THDRecord;

                    EventEnable = true;
                    EventLogType = LogType.EventRecord;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(this.GetType().FullName + "." + MethodBase.GetCurrentMethod().Name + "() - ex: " + ex.Message);
            }
        }

        /// <summary>
        /// Maps interval codes 0 to 7 to 1, 2, 5, 10, 15, 20, 30 and 60 minutes. Any other code,
        /// such as 9, falls back to one minute, and so does the catch.
        /// </summary>
        private TimeSpan TimeCalculator(UInt32 timeEnum)
        {
            try
            {
                switch (timeEnum)
                {
                    case 0:
                        return TimeSpan.FromMinutes(1);
                    case 1:
                        return TimeSpan.FromMinutes(2);
                    case 2:
                        return TimeSpan.FromMinutes(5);
                    case 3:
                        return TimeSpan.FromMinutes(10);
                    case 4:
                        return TimeSpan.FromMinutes(15);
                    case 5:
                        return TimeSpan.FromMinutes(20);
                    case 6:
                        return TimeSpan.FromMinutes(30);
                    case 7:
                        return TimeSpan.FromMinutes(60);
                    default:
                        return TimeSpan.FromMinutes(1);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(this.GetType().FullName + "." + MethodBase.GetCurrentMethod().Name + "() - ex: " + ex.Message);
                return TimeSpan.FromMinutes(1);
            }
        }

        /// <summary>
        /// The four power LogTypes share PowerRecordTime; EventRecord and any unlisted type return
        /// default(TimeSpan), which is TimeSpan.Zero.
        /// </summary>
        internal TimeSpan GetRecordTimebyType(LogType logType)
        {
            switch (logType)
            {
                case LogType.VoltageRecord:
                    return VoltageRecordTime;
                case LogType.PowerRecord:
                case LogType.PowerMinRecord:
                case LogType.PowerAvgRecord:
                case LogType.PowerMaxRecord:
                    return PowerRecordTime;
                case LogType.CurrentRecord:
                    return CurrentRecordTime;
                case LogType.THDRecord:
                    return ThdRecordTime;
                case LogType.ProfileRecord:
                    return ProfileRecordTime;
                default:
                    return default(TimeSpan);
            }
        }

        /// <summary>
        /// Shows each interval in minutes through TotalMinutes, one setting per line; event
        /// settings are not included.
        /// </summary>
        public override string ToString()
        {
            try
            {
                return "Profile   - Enable: " + ProfileEnable.ToString() + "\t RecordTime: " + ProfileRecordTime.TotalMinutes + Environment.NewLine +
                       "Current   - Enable: " + CurrentEnable.ToString() + "\t RecordTime: " + CurrentRecordTime.TotalMinutes + Environment.NewLine +
                       "Voltage   - Enable: " + VoltageEnable.ToString() + "\t RecordTime: " + VoltageRecordTime.TotalMinutes + Environment.NewLine +
                       "Power     - Enable: " + PowerEnable.ToString()   + "\t RecordTime: " + PowerRecordTime.TotalMinutes + Environment.NewLine +
                       "THD       - Enable: " + ThdEnable.ToString()     + "\t RecordTime: " + ThdRecordTime.TotalMinutes + Environment.NewLine;
            }
            catch (Exception ex)
            {
                Console.WriteLine(this.GetType().FullName + "." + MethodBase.GetCurrentMethod().Name + "() - ex: " + ex.Message);
                return string.Empty;
            }
        }

        /// <summary>
        /// Throws ObjectDisposedException after Dispose and otherwise has no effect.
        /// </summary>
        internal void Free()
        {
            if (_isDisposed)
            {
                throw new ObjectDisposedException("RecordSettings");
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~RecordSettings()
        {
            Dispose(false);
        }

        /// <summary>
        /// Only sets _isDisposed, since this class holds no resources to release.
        /// </summary>
        protected virtual void Dispose(bool disposedStatus)
        {
            if (!_isDisposed)
            {
                _isDisposed = true;
            }
        }
    }
}
