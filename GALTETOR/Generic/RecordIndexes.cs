/*
 * Decodes six 32-bit record indexes, one per record kind, from twelve consecutive 16-bit
 * registers. Each index takes one register pair in buffer order, lower index first. The properties
 * have public setters, so callers may change the values after decoding. Disposal only sets a flag
 * that Free checks.
 */
using System;
using System.Reflection;
using ModbusFT.Common;

namespace GALTETOR.Generic
{
    public class RecordIndexes : IDisposable
    {
        #region Variables.

        private bool _isDisposed;

        #endregion

        #region Properties.

        public uint VoltageIndex { get; set; }

        public uint PowerIndex { get; set; }

        public uint CurrentIndex { get; set; }

        public uint THDIndex { get; set; }

        public uint ProfileIndex { get; set; }

        public uint TemperatureIndex { get; set; }

        #endregion

        #region Constructors.

        /// <summary>
        /// Needs at least 12 entries. There is no try/catch here, so a shorter buffer throws
        /// IndexOutOfRangeException to the caller and no instance is created; a null buffer throws
        /// as well.
        /// </summary>
        public RecordIndexes(ushort[] buf)
        {
            using (Decoder decoder = new Decoder())
            {
                VoltageIndex = decoder.TwoUShortToUInt(buf[0], buf[1]);
                PowerIndex = decoder.TwoUShortToUInt(buf[2], buf[3]);
                CurrentIndex = decoder.TwoUShortToUInt(buf[4], buf[5]);
                THDIndex = decoder.TwoUShortToUInt(buf[6], buf[7]);
                ProfileIndex = decoder.TwoUShortToUInt(buf[8], buf[9]);
                TemperatureIndex = decoder.TwoUShortToUInt(buf[10], buf[11]);
            }
        }

        #endregion

        #region Methods.

        public override string ToString()
        {
            try
            {
                // Returns a single comma-separated line such as "Voltage: 3, Power: 0, ...";
                // exceptions are logged and give an empty string.
                return @"Voltage: " + VoltageIndex + ", Power: " + PowerIndex + ", Current: " + CurrentIndex + ", THD: " + THDIndex + ", Profile: " + ProfileIndex + ", Temperature: " + TemperatureIndex;
            }
            catch (Exception ex)
            {
                Console.WriteLine(GetType().FullName + "." + MethodBase.GetCurrentMethod().Name + @"() - ex: " + ex.Message);
                return string.Empty;
            }
        }

        /// <summary>
        /// Throws ObjectDisposedException once disposed; otherwise it has no effect.
        /// </summary>
        internal void Free()
        {
            if (_isDisposed)
                throw new ObjectDisposedException("RecordIndexes");
        }

        #region Destructors.

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~RecordIndexes()
        {
            Dispose(false);
        }

        protected virtual void Dispose(bool disposedStatus)
        {
            if (!_isDisposed)
            {
                _isDisposed = true;
            }
        }

        #endregion

        #endregion
    }
}
