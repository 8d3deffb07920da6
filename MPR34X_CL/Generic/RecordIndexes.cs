using System;
using ModbusFT.Common;

namespace MPR34X_CL.Generic
{
    /// <summary>
    /// Record indexes
    /// </summary>
    public class RecordIndexes : IDisposable
    {
        #region [Ctor]
        /// <summary>
        /// CTOR
        /// </summary>
        public RecordIndexes(UInt16[] buf)
        {
            // Six 32-bit counters, each built from two consecutive registers, so buf needs at
            // least 12 elements. Unlike the settings classes there is no try/catch here: a short
            // buffer throws IndexOutOfRangeException out of the constructor.
            using (var dec = new Decoder())
            {
                // Pairs are consumed in order: voltage, power, current, THD, profile, temperature.
                // Changing the order shifts every later counter.
                VoltageIndex = dec.TwoUShortToUInt(buf[0], buf[1]);
                PowerIndex = dec.TwoUShortToUInt(buf[2], buf[3]);
                CurrentIndex = dec.TwoUShortToUInt(buf[4], buf[5]);
                THDIndex = dec.TwoUShortToUInt(buf[6], buf[7]);
                ProfileIndex = dec.TwoUShortToUInt(buf[8], buf[9]);
                TemperatureIndex = dec.TwoUShortToUInt(buf[10], buf[11]);
            }
        }
        #endregion

        #region [Public Properties]
        /// <summary>
        /// Record index for voltage
        /// </summary>
        public UInt32 VoltageIndex { get; set; }

        /// <summary>
        /// Record index for power
        /// </summary>
        public UInt32 PowerIndex { get; set; }

        /// <summary>
        /// Record index for current
        /// </summary>
        public UInt32 CurrentIndex { get; set; }

        /// <summary>
        /// Record index for total harmonic distortion
        /// </summary>
        public UInt32 THDIndex { get; set; }

        /// <summary>
        /// Record index for load profile
        /// </summary>
        public UInt32 ProfileIndex { get; set; }

        /// <summary>
        /// Record index for load temperature
        /// </summary>
        public UInt32 TemperatureIndex { get; set; }
        #endregion

        #region [Public Methods]
        /// <summary>
        /// Return all values
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return $"Voltage: {VoltageIndex}, Power: {PowerIndex}, Current: {CurrentIndex}, THD: {THDIndex}, Profile: {ProfileIndex}, Temperature: {TemperatureIndex}";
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
                throw new ObjectDisposedException("RecordIndexes");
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
        ~RecordIndexes()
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
