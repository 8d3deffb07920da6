using System;
using System.Text;
using ModbusFT.Common;
using static MPR34X_CL.Common.Enums;

namespace MPR34X_CL.Generic
{
    /// <summary>
    /// Network settings
    /// </summary>
    public class NetworkSettings : IDisposable
    {
        #region [Ctor]

        /// <summary>
        /// CTOR
        /// </summary>
        public NetworkSettings(UInt16[] buf)
        {
            // Any exception, such as a buffer shorter than 18 registers, is written to the console
            // and stops parsing there. The properties not yet set keep their defaults, so the Sag
            // and Swell values read 0 rather than NaN.
            try
            {
                using (var dec = new ModbusFT.Common.Decoder())
                {
                    // Expected layout is registers 0-17 in the order assigned below. Enum casts do
                    // not validate, so an unknown register value becomes an unnamed enum value
                    // instead of failing.
                    NetworkType = (NetworkType)buf[0];
                    CurrentTransformerSecondary = (CurrentTransformerSecondary)buf[1];
                    CurrentTransformerPrimary = buf[2];
                    VoltageTransformerPresent = (VoltageTransformerPresent)buf[3];
                    VoltageTransformerSecondary = buf[4];
                    // The primary voltage takes two registers (5 and 6). Decoder combines them
                    // into one 32-bit value, so all later indexes are shifted by one.
                    VoltageTransformerPrimary = dec.TwoUShortToUInt(buf[5], buf[6]);
                    PDemandTime = TimeCalculator(buf[7]);
                    IDemandTime = TimeCalculator(buf[8]);
                    VAverageTime = TimeCalculator(buf[9]);
                    SystemFrequency = (SystemFrequency)buf[10];
                    SystemVoltage = dec.TwoUShortToUInt(buf[11], buf[12]);
                    SystemCurrent = buf[13];
                    // Never read from the buffer: register 14 is the sag level, so
                    // InterruptionLevel is always 0 here.
                    InterruptionLevel = 0;
                    // 65535 means "not set" and becomes NaN. Any other value is in tenths, e.g.
                    // 235 -> 23.5. The same rule applies to the next three registers.
                    SagLevel = buf[14] == UInt16.MaxValue ? Double.NaN : buf[14] * 0.1;
                    SagHysteresis = buf[15] == UInt16.MaxValue ? Double.NaN : buf[15] * 0.1;
                    SwellLevel = buf[16] == UInt16.MaxValue ? Double.NaN : buf[16] * 0.1;
                    SwellHysteresis = buf[17] == UInt16.MaxValue ? Double.NaN : buf[17] * 0.1;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"{this.GetType().FullName}.{System.Reflection.MethodBase.GetCurrentMethod().Name}() - ex: {ex.Message}");
            }
        }
        #endregion

        #region [Public Properties]
        /// <summary>
        /// Network type.
        /// 4W/3P3W/3P4W
        /// </summary>
        public NetworkType NetworkType { get; set; }

        /// <summary>
        /// Current transformer secondary
        /// 1A/5A
        /// </summary>
        public CurrentTransformerSecondary CurrentTransformerSecondary { get; set; }

        /// <summary>
        /// Current transformer primary.
        /// </summary>
        public ushort CurrentTransformerPrimary { get; set; }

        /// <summary>
        /// Voltage transformer
        /// None/LN/LL
        /// </summary>
        public VoltageTransformerPresent VoltageTransformerPresent { get; set; }

        /// <summary>
        /// Voltage transformer secondary
        /// </summary>
        public ushort VoltageTransformerSecondary { get; set; }

        /// <summary>
        /// Voltage transformer primary
        /// </summary>
        public uint VoltageTransformerPrimary { get; set; }

        /// <summary>
        /// P1-T1
        /// </summary>
        public TimeSpan PDemandTime { get; set; }

        /// <summary>
        /// S1-T1
        /// </summary>
        public TimeSpan IDemandTime { get; set; }

        /// <summary>
        /// AVG Time Period
        /// </summary>
        public TimeSpan VAverageTime { get; set; }

        /// <summary>
        /// 50-60 Hz
        /// </summary>
        public SystemFrequency SystemFrequency { get; set; }

        /// <summary>
        /// System Voltage
        /// </summary>
        public uint SystemVoltage { get; set; }

        /// <summary>
        /// System Current
        /// </summary>
        public ushort SystemCurrent { get; set; }

        /// <summary>
        /// Interruption level
        /// </summary>
        public ushort InterruptionLevel { get; set; }

        /// <summary>
        /// Sag level
        /// </summary>
        public double SagLevel { get; set; }

        /// <summary>
        /// Sag hysteresis
        /// </summary>
        public double SagHysteresis { get; set; }

        /// <summary>
        /// Swell level
        /// </summary>
        public double SwellLevel { get; set; }

        /// <summary>
        /// Swell hysteresis
        /// </summary>
        public double SwellHysteresis { get; set; }
        #endregion

        #region [Private Methods]
        /// <summary>
        /// The register holds minutes directly, e.g. 15 -&gt; 15 minutes, and 65535 means "not set"
        /// and gives TimeSpan.Zero. RecordSettings.TimeCalculator works differently: it maps a code
        /// table, not raw minutes.
        /// </summary>
        private TimeSpan TimeCalculator(ushort minutes)
        {
            try
            {
                switch (minutes)
                {
                    case UInt16.MaxValue: //65535
                        return new TimeSpan();
                    default:
                        return new TimeSpan(0, minutes, 0);
                }

            }
            catch (Exception ex)
            {
                Console.WriteLine($"{this.GetType().FullName}.{System.Reflection.MethodBase.GetCurrentMethod().Name}() - ex: {ex.Message}");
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
            // InterruptionLevel is not included. On failure the text is empty rather than an
            // exception.
            try
            {
                return $"NetworkSettings - NetworkType: {NetworkType}{Environment.NewLine}" +
                    $"\t Current - TransformerSecondary: {CurrentTransformerSecondary}\t TransformerPrimary: {CurrentTransformerPrimary}{Environment.NewLine}" +
                    $"\t Voltage - TransformerPresent: {VoltageTransformerPresent}\t TransformerSecondary: {VoltageTransformerSecondary}\t TransformerPrimary: {VoltageTransformerPrimary}{Environment.NewLine}" +
                    $"\t PDemandTime: {PDemandTime}\t IDemandTime: {IDemandTime}\t VAverageTime: {VAverageTime}{Environment.NewLine}" +
                    $"\t SystemFrequency: {SystemFrequency}\t SystemVoltage: {SystemVoltage}\t SystemCurrent: {SystemCurrent}{Environment.NewLine}" +
                    $"\t SagLevel: {SagLevel}\t SagHysteresis: {SagHysteresis}{Environment.NewLine}" +
                    $"\t SwellLevel: {SwellLevel}\t SwellHysteresis: {SwellHysteresis}";
            }
            catch (Exception ex)
            {
                Console.WriteLine($"{this.GetType().FullName}.{System.Reflection.MethodBase.GetCurrentMethod().Name}() - ex: {ex.Message}");
                return String.Empty;
            }
        }
        #endregion

        #region [Dispose]
        private bool _isDisposed;

        /// <summary>
        /// Holds no resources. It only throws ObjectDisposedException once Dispose has run, so
        /// callers can guard use of a disposed instance.
        /// </summary>
        internal void Free()
        {
            if (_isDisposed)
            {
                throw new ObjectDisposedException("NetworkSettings");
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
        ~NetworkSettings()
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
            // Only the flag changes, so calling Dispose again, or from the finalizer, has no
            // further effect.
            if (!_isDisposed)
            {
                _isDisposed = true;
            }
        }
        #endregion
    }
}
