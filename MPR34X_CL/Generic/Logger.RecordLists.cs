using System;
using System.Collections.Generic;
using static MPR34X_CL.Common.Enums;

namespace MPR34X_CL.Generic
{
    public partial class Logger : IDeviceLogger, IDisposable
    {
        #region Record Lists
        /// <summary>
        /// Adds a record to Results[logType], keyed by its END_TIME (newest first). The list is
        /// created when absent; a record whose END_TIME is already there is passed over.
        /// </summary>
        public bool AddRecord2List(LogType logType, object value)
        {
            var isSuccess = false;
            try
            {
                if (!Results.ContainsKey(logType))
                    Results.Add(logType, new SortedList<DateTime, object>(new DescendedDateComparer()));

                DateTime endTime = ((dynamic)value).END_TIME;
                if (!Results[logType].ContainsKey(endTime))
                {
                    Results[logType].Add(endTime, value);
                    isSuccess = true;
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, $"{GetType().FullName}.{System.Reflection.MethodBase.GetCurrentMethod().Name}() - ex: {ex.Message}");
                Console.WriteLine($"{GetType().FullName}.{System.Reflection.MethodBase.GetCurrentMethod().Name}() - ex: {ex.Message}");
            }
            return isSuccess;
        }

        /// <summary>
        /// A record read back from SQLite goes into the list of the queued log's type.
        /// </summary>
        public bool AddRecord2ListFromDB(QueuedLog log, object value)
        {
            return AddRecord2List(log.LogType, value);
        }
        #endregion
    }
}
