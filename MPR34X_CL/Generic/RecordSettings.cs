using System;
using static MPR34X_CL.Common.Enums;
using ModbusFT.Common;

namespace MPR34X_CL.Generic
{
    /// <summary>
    /// Record settings
    /// </summary>
    public class RecordSettings : IDisposable
    {
        #region [Ctor]
        /// <summary>
        /// CTOR
        /// </summary>
        public RecordSettings(UInt16[] buf)
        {
            // The layout is groups of three registers (enable, sync, period code) in this order:
            // profile 0-2, current 3-5, voltage 6-8, power 9-11, THD 12-14, then optional
            // temperature 15-17.
            try
            {
                // Convert.ToBoolean on a register gives true for any non-zero value, e.g. 1 or 2,
                // and false only for 0.
                this.ProfileEnable = Convert.ToBoolean(buf[0]);
                this.ProfileSync = Convert.ToBoolean(buf[1]);
                this.ProfileRecordTime = TimeCalculator(buf[2]);
                this.ProfileLogType = LogType.ProfileRecord;

                this.CurrentEnable = Convert.ToBoolean(buf[3]);
                this.CurrentSync = Convert.ToBoolean(buf[4]);
                this.CurrentRecordTime = TimeCalculator(buf[5]);
                this.CurrentLogType = LogType.CurrentRecord;

                this.VoltageEnable = Convert.ToBoolean(buf[6]);
                this.VoltageSync = Convert.ToBoolean(buf[7]);
                this.VoltageRecordTime = TimeCalculator(buf[8]);
                this.VoltageLogType = LogType.VoltageRecord;

                this.PowerEnable = Convert.ToBoolean(buf[9]);
                this.PowerSync = Convert.ToBoolean(buf[10]);
                this.PowerRecordTime = TimeCalculator(buf[11]);
                this.PowerLogType = LogType.PowerRecord;

                this.ThdEnable = Convert.ToBoolean(buf[12]);
                this.ThdSync = Convert.ToBoolean(buf[13]);
                this.ThdRecordTime = TimeCalculator(buf[14]);
                this.ThdLogType = LogType.THDRecord;

                // Temperature registers exist only in longer blocks. For a 15-register block
                // TemperatureEnable and TemperatureSync stay false, and TemperatureRecordTime
                // stays TimeSpan.Zero.
                if (buf.Length > 15)
                {
                    this.TemperatureEnable = Convert.ToBoolean(buf[15]);
                    this.TemperatureSync = Convert.ToBoolean(buf[16]);
                    this.TemperatureRecordTime = TimeCalculator(buf[17]);
                }
                // Assigned outside the length check, so the temperature log type is set even when
                // its registers are absent.
                this.TemperatureLogType = LogType.TemperatureRecord;

                // No register controls events. Event recording is always reported as enabled.
                this.EventEnable = true;
                this.EventLogType = LogType.EventRecord;
            }
            catch (Exception ex)
            {
                // Parsing stops at the failing index. Groups after it keep their defaults (false,
                // TimeSpan.Zero), and EventEnable and the later log types stay unset.
                Console.WriteLine("ex: " + ex.Message);
            }
        }
        #endregion

        #region [Public Properties]
        /// <summary>
        /// Profile settings - enable/disable
        /// </summary>
        public bool ProfileEnable { get; set; }
        /// <summary>
        /// Profile settings - sync/no sync
        /// </summary>
        public bool ProfileSync { get; set; }
        /// <summary>
        /// Profile settings - time span
        /// </summary>
        public TimeSpan ProfileRecordTime { get; set; }
        /// <summary>
        /// Profile log type
        /// </summary>
        public LogType ProfileLogType { get; set; }

        /// <summary>
        /// Current settings - enable/disable
        /// </summary>
        public bool CurrentEnable { get; set; }
        /// <summary>
        /// Current settings - sync/no sync
        /// </summary>
        public bool CurrentSync { get; set; }
        /// <summary>
        /// Current settings - time span
        /// </summary>
        public TimeSpan CurrentRecordTime { get; set; }
        /// <summary>
        /// Current log type
        /// </summary>
        public LogType CurrentLogType { get; set; }

        /// <summary>
        /// Voltage settings - enable/disable
        /// </summary>
        public bool VoltageEnable { get; set; }
        /// <summary>
        /// Voltage settings - sync/no sync
        /// </summary>
        public bool VoltageSync { get; set; }
        /// <summary>
        /// Voltage settings - time span
        /// </summary>
        public TimeSpan VoltageRecordTime { get; set; }
        /// <summary>
        /// Voltage log type
        /// </summary>
        public LogType VoltageLogType { get; set; }

        /// <summary>
        /// Power settings - enable/disable
        /// </summary>
        public bool PowerEnable { get; set; }
        /// <summary>
        /// Power settings - sync/no sync
        /// </summary>
        public bool PowerSync { get; set; }
        /// <summary>
        /// Power settings - time span
        /// </summary>
        public TimeSpan PowerRecordTime { get; set; }
        /// <summary>
        /// Power log type
        /// </summary>
        public LogType PowerLogType { get; set; }

        /// <summary>
        /// THD settings - enable/disable
        /// </summary>
        public bool ThdEnable { get; set; }
        /// <summary>
        /// THD settings - sync/no sync
        /// </summary>
        public bool ThdSync { get; set; }
        /// <summary>
        /// THD settings - time span
        /// </summary>
        public TimeSpan ThdRecordTime { get; set; }
        /// <summary>
        /// Thd log type
        /// </summary>
        public LogType ThdLogType { get; set; }

        /// <summary>
        /// Temperature settings - enable/disable
        /// </summary>
        public bool TemperatureEnable { get; set; }
        /// <summary>
        /// Temperature settings - sync/no sync
        /// </summary>
        public bool TemperatureSync { get; set; }
        /// <summary>
        /// Temperature settings - time span
        /// </summary>
        public TimeSpan TemperatureRecordTime { get; set; }
        /// <summary>
        /// Temperature log type
        /// </summary>
        public LogType TemperatureLogType { get; set; }

        /// <summary>
        /// Event settings - enable/disable
        /// </summary>
        public bool EventEnable { get; set; }
        /// <summary>
        /// Event log type
        /// </summary>
        public LogType EventLogType { get; set; }
        #endregion

        #region [Private Methods]
        /// <summary>
        /// Maps a period code to minutes: 0-&gt;1, 1-&gt;5, 2-&gt;10, 3-&gt;15, 4-&gt;20, 5-&gt;30,
        /// 6-&gt;60. Any other code also yields 1 minute, so after decoding it cannot be told apart
        /// from code 0.
        /// </summary>
        private static TimeSpan TimeCalculator(UInt16 timeEnum)
        {
            try
            {
                switch (timeEnum)
                {
                    case 0:
                        return new TimeSpan(0, 1, 0);
                    case 1:
                        return new TimeSpan(0, 5, 0);
                    case 2:
                        return new TimeSpan(0, 10, 0);
                    case 3:
                        return new TimeSpan(0, 15, 0);
                    case 4:
                        return new TimeSpan(0, 20, 0);
                    case 5:
                        return new TimeSpan(0, 30, 0);
                    case 6:
                        return new TimeSpan(0, 60, 0);
                    default:
                        return new TimeSpan(0, 1, 0);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("ex: " + ex.Message);
                return new TimeSpan(0, 1, 0);
            }
        }
        #endregion

        #region [Public Methods]
        /// <summary>
        /// Return all values
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Periods are shown as minutes, e.g. code 3 prints "RecordTime: 15".
            return $"Profile   - Enable: {ProfileEnable}\t Sync: {ProfileSync}\t RecordTime: {ProfileRecordTime.TotalMinutes}{Environment.NewLine}" +
                $"Current   - Enable: {CurrentEnable}\t Sync: {CurrentSync}\t RecordTime: {CurrentRecordTime.TotalMinutes}{Environment.NewLine}" +
                $"Voltage   - Enable: {VoltageEnable}\t Sync: {VoltageSync}\t RecordTime: {VoltageRecordTime.TotalMinutes}{Environment.NewLine}" +
                $"Power     - Enable: {PowerEnable}\t Sync: {PowerSync}\t RecordTime: {PowerRecordTime.TotalMinutes}{Environment.NewLine}" +
                $"THD       - Enable: {ThdEnable}\t Sync: {ThdSync}\t RecordTime: {ThdRecordTime.TotalMinutes}{Environment.NewLine}" +
                $"Temp.     - Enable: {TemperatureEnable}\t Sync: {TemperatureSync}\t RecordTime: {TemperatureRecordTime.TotalMinutes}";
        }
        #endregion

        #region [Dispose]
        private bool _isDisposed;

        /// <summary>
        /// Throws ObjectDisposedException after Dispose and otherwise does nothing.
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
            // Call the private Dispose(bool) helper and indicate 
            // that we are explicitly disposing
            this.Dispose(true);

            // Tell the garbage collector that the object doesn't require any
            // cleanup when collected since Dispose was called explicitly.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Class destructor
        /// </summary>
        ~RecordSettings()
        {
            // Call the private Dispose(bool) helper and indicate 
            // that we are implicitly disposing
            this.Dispose(false);
        }

        /// <summary>
        /// The bulk of the clean-up code is implemented in Dispose(bool)
        /// </summary>
        /// <param name="disposedStatus">value to determine if the method has been called by the user (true) or by the runtime from inside the finalizer (false)</param>
        protected virtual void Dispose(bool disposedStatus)
        {
            // Only the flag changes. No resources are released, so repeated calls are harmless.
            if (!_isDisposed)
            {
                _isDisposed = true;
            }
        }
        #endregion
    }
}
