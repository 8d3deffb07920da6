using System;
using static MPR34X_CL.Common.Enums;
using LogStatus = LogReaderNET.Enums.LogStatus;

namespace MPR34X_CL.Generic
{
    /// <summary>
    /// Queued Log
    /// </summary>
    public class QueuedLog : IDisposable
    {
        #region [Ctor]// ***For INTERNAL PURPOSE ONLY***
        /// <summary>
        /// CTOR
        /// </summary>
        internal QueuedLog(LogType logType, DateTime startDate, DateTime endDate)
        {
            // The dates are stored as given. StartDate is not checked against EndDate.
            this.LogType = logType;
            this.StartDate = startDate;
            this.EndDate = endDate;
            // Every new entry starts as InQueue. Status is changed only through the internal
            // setter.
            this.Status = LogStatus.InQueue;
        }
        #endregion

        #region [Public Properties]
        /// <summary>
        /// Log type
        /// </summary>
        internal LogType LogType { get; set; }

        /// <summary>
        /// Start date
        /// </summary>
        internal DateTime StartDate { get; set; }

        /// <summary>
        /// End date
        /// </summary>
        internal DateTime EndDate { get; set; }

        /// <summary>
        /// StatusType
        /// </summary>
        internal LogStatus Status { get; set; }
        #endregion

        #region [Public Methods]
        /// <summary>
        /// Return all values
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return $"LogType: {LogType}\t StartDate: {StartDate}\t EndDate: {EndDate}\t Status: {Status}";
        }
        #endregion

        #region [Dispose]
        private bool _isDisposed;

        /// <summary>
        /// Throws ObjectDisposedException after Dispose and otherwise does nothing. This lets
        /// internal callers refuse a disposed entry.
        /// </summary>
        internal void Free()
        {
            if (_isDisposed)
            {
                throw new ObjectDisposedException("QueuedLog");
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
        ~QueuedLog()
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
            // No resources are held. Dispose only sets the flag, so repeated calls are harmless.
            if (!_isDisposed)
            {
                _isDisposed = true;
            }
        }
        #endregion
    }
}
