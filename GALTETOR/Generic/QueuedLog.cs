/*
 * Holds one queued log request: the log type to fetch, a date range, and a status. The status
 * starts at InQueue and other internal code can change it through its setter. Disposal only sets a
 * flag that Free checks.
 */
using System;
using System.Reflection;
using LogStatus = LogReaderNET.Enums.LogStatus;
using static GALTETOR.Common.Enums;

namespace GALTETOR.Generic
{
    internal class QueuedLog : IDisposable
    {
        #region Variables.

        private bool _isDisposed;

        #endregion

        #region Properties.

        internal LogType LogType { get; set; }

        internal DateTime StartDate { get; set; }

        internal DateTime EndDate { get; set; }

        /// <summary>
        /// Typed with the LogReaderNET status enum through the alias at the top of the file.
        /// </summary>
        internal LogStatus Status { get; set; }

        #endregion

        #region Constructors.

        /// <summary>
        /// The dates are stored exactly as given, and StartDate is not checked to come before
        /// EndDate. Every new request starts as InQueue.
        /// </summary>
        internal QueuedLog(LogType logType, DateTime startDate, DateTime endDate)
        {
            LogType = logType;
            StartDate = startDate;
            EndDate = endDate;
            Status = LogStatus.InQueue;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns one tab-separated line with the dates in the current culture's default format.
        /// An exception is logged and gives an empty string.
        /// </summary>
        public override string ToString()
        {
            try
            {
                return @"LogType: " + LogType + @"	 StartDate: " + StartDate + @"	 EndDate: " + EndDate + @"	 Status: " + Status;
            }
            catch (Exception ex)
            {
                Console.WriteLine(GetType().FullName + "." + MethodBase.GetCurrentMethod().Name + @"() - ex: " + ex.Message);
                return string.Empty;
            }
        }

        /// <summary>
        /// Throws ObjectDisposedException after Dispose and otherwise does nothing.
        /// </summary>
        internal void Free()
        {
            if (_isDisposed)
                throw new ObjectDisposedException("QueuedLog");
        }

        #region Destructors.

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~QueuedLog()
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
