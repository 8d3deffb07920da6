/*
 * Public entry points of the logger. ReadLog queues per-type read requests in _logQ under a lock
 * and marks them InQueue. StopLog removes a type's pending requests and, if that type is already
 * reading, raises the shared _abortFlag that the device read loops check. ApproximateLog
 * binary-searches device record indexes for the point where END_TIME crosses a date, steering the
 * device with SetRecordIndex before each GetRecordFromDevice. GetLogRecordsFromDB loads stored
 * rows for a queued log's date range from the table chosen by GetLogTableName and hands each row
 * to AddRecord2ListFromDB; every method catches, logs and prints its own exceptions.
 */
namespace MPR34X_CL.Generic
{
    using LogStatus = LogReaderNET.Enums.LogStatus;
    using static MPR34X_CL.Common.Enums;
    using MPR34X_CL.Entities;
    using NLog;
    using SQLiteDB.Common;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Reflection;

    /// <summary>
    /// Logger control
    /// </summary>
    public partial class Logger : IDeviceLogger, IDisposable
    {
        #region Public Methods

        /// <summary>
        /// Binary search for the record index where END_TIME falls below lastDate. The device is
        /// first pointed at endIndex, and the index of the record it returns becomes the real upper
        /// bound. Each step reads the middle index: a record ending before lastDate moves endIndex
        /// down to it, otherwise startIndex moves up to it. The result is the last midpoint, 0 when
        /// the probed index is 0, and -1 when no record comes back or an exception occurs.
        /// </summary>
        public int ApproximateLog(LogType logType, DateTime lastDate, int startIndex, int endIndex)
        {
            try
            {
                // Stays 0 until the loop runs, so it is also the result when the probed record's
                // index is 0.
                int midIndex = 0;

                if (startIndex < 0)
                {
                    startIndex = 0; // min
                }

                // A negative endIndex means no bound was given, so 100000 is used as the ceiling
                // to probe.
                if (endIndex < 0)
                {
                    endIndex = 100000; // max
                }

                // Event records always probe from 2048, overriding any endIndex the caller passed.
                if (logType == LogType.EventRecord)
                {
                    endIndex = 2048;
                }

                logger.Info("SetRecordIndex - Approximate Log");
                this.SetRecordIndex(logType, endIndex);

                dynamic newElement = this.GetRecordFromDevice(logType, true);
                if (newElement != null)
                {
                    // The returned record's own index replaces the requested one, so the search
                    // only covers indexes the device actually reports.
                    endIndex = Convert.ToInt32(newElement.RecordIndex);
                    if (endIndex == midIndex)
                    {
                        return midIndex;
                    }

                    // StopLog can set _abortFlag to end the search early; midIndex then holds the
                    // last index probed.
                    while (!_abortFlag)
                    {
                        // Example: startIndex 0 and endIndex 8 give midIndex 4. If that record
                        // ends before lastDate, endIndex becomes 4 and the next midIndex is 2. If
                        // record 2 does not end before lastDate, startIndex becomes 2 and midIndex
                        // 3, and so on.
                        midIndex = startIndex + ((endIndex - startIndex) / 2);

                        // Once the range is one wide the midpoint equals startIndex and stops
                        // moving, which ends the search and makes startIndex the result.
                        if (midIndex == startIndex)
                        {
                            break;
                        }

                        logger.Info("SetRecordIndex - Approximate Log - in While");
                        this.SetRecordIndex(logType, midIndex);

                        newElement = this.GetRecordFromDevice(logType, true);
                        if (newElement.END_TIME < lastDate)
                        {
                            endIndex = midIndex;
                        }
                        else
                        {
                            startIndex = midIndex;
                        }
                    }

                    return midIndex;
                }

                return -1;
            }
            catch (Exception ex)
            {
                logger.Error(ex, GetType().FullName + "." + MethodBase.GetCurrentMethod().Name + "() - ex: " + ex.Message);
                Console.WriteLine(GetType().FullName + "." + MethodBase.GetCurrentMethod().Name + "() - ex: " + ex.Message);
                return -1;
            }
        }

        /// <summary>
        /// Queue the given log types for reading
        /// </summary>
        /// <param name="logTypes">list of Log Types to read</param>
        public void ReadLog(List<LogType> logTypes, DateTime startDate, DateTime endDate)
        {
            try
            {
                // Requests are appended in list order, and an empty list queues nothing. Status is
                // kept per type, so a type listed twice gets two queue entries but one InQueue
                // status.
                foreach (LogType lt in logTypes)
                {
                    lock (_logQ) _logQ.Enqueue(new QueuedLog(lt, startDate, endDate));
                    this.LogStatuses[lt] = LogStatus.InQueue;
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, GetType().FullName + "." + MethodBase.GetCurrentMethod().Name + "() - ex: " + ex.Message);
                Console.WriteLine(GetType().FullName + "." + MethodBase.GetCurrentMethod().Name + "() - ex: " + ex.Message);
            }
        }

        /// <summary>
        /// Stop Logger log
        /// </summary>
        /// <param name="logType">Log Type to stop</param>
        public void StopLog(LogType logType)
        {
            try
            {
                lock (this._logQ)
                {
                    Queue<QueuedLog> newQ = new Queue<QueuedLog>();
                    // The loop walks a ToList snapshot while dequeuing from the live queue,
                    // because dequeuing while enumerating the queue itself would throw. Each pass
                    // moves exactly one entry and drops the ones of the stopped type.
                    foreach (QueuedLog log in this._logQ.ToList())
                    {
                        QueuedLog queuedLog = this._logQ.Dequeue();

                        if (queuedLog.LogType != logType)
                        {
                            newQ.Enqueue(queuedLog);
                        }
                    }

                    // Removing the queue entries only affects pending requests. A read already
                    // running can only be ended through _abortFlag, which is shared by all log
                    // types and checked by the read loops.
                    if (this.LogStatuses.Any() && this.LogStatuses.ContainsKey(logType) && this.LogStatuses[logType] == LogStatus.OnProgress)
                    {
                        _abortFlag = true;
                    }

                    // Kept entries go back in their original order, so the queue keeps its
                    // sequence with only the stopped type removed.
                    foreach (QueuedLog log in newQ.ToList())
                    {
                        this._logQ.Enqueue(newQ.Dequeue());
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, GetType().FullName + "." + MethodBase.GetCurrentMethod().Name + "() - ex: " + ex.Message);
                Console.WriteLine(GetType().FullName + "." + MethodBase.GetCurrentMethod().Name + "() - ex: " + ex.Message);
            }
        }

        /// <summary>
        /// Get the records of a queued log from the database
        /// </summary>
        /// <param name="log">Queued log to read</param>
        public void GetLogRecordsFromDB(QueuedLog log)
        {
            try
            {
                using (DBConnect svr = new DBConnect())
                {
                    var tableName = this.GetLogTableName(log.LogType);
                    // Rows are selected by this logger's SerialNumber, the type's table and the
                    // queued StartDate to EndDate range. A null or empty table adds nothing.
                    DataTable dt = svr.GetValues(this.SerialNumber, tableName, log.StartDate, log.EndDate);

                    if (dt != null && dt.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            dynamic newElement = null;
                            // A log type with no case here leaves newElement null. AddRecord2List
                            // then throws when it reads END_TIME, catches that itself and returns
                            // false, so the row is not added.
                            switch (log.LogType)
                            {
                                case LogType.VoltageRecord:
                                    newElement = new VoltageRecord(row);
                                    break;

                                case LogType.PowerRecord:
                                    newElement = new PowerRecord(row);
                                    break;

                                case LogType.CurrentRecord:
                                    newElement = new CurrentRecord(row);
                                    break;

                                case LogType.THDRecord:
                                    newElement = new THDRecord(row);
                                    break;

                                case LogType.ProfileRecord:
                                    newElement = new ProfileRecord(row);
                                    break;

                                case LogType.TemperatureRecord:
                                    newElement = new TemperatureRecord(row);
                                    break;

                                case LogType.EventRecord:
                                    newElement = new EventRecord(row);
                                    break;
                            }

                            logger.Info("From DB - " + newElement);
                            Console.WriteLine("From DB - " + newElement);
                            // AddRecord2List passes over any row whose END_TIME is already in the
                            // type's result list, so reading the same range again adds no
                            // duplicates.
                            this.AddRecord2ListFromDB(log, newElement);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, GetType().FullName + "." + MethodBase.GetCurrentMethod().Name + "() - ex: " + ex.Message);
                Console.WriteLine(GetType().FullName + "." + MethodBase.GetCurrentMethod().Name + "() - ex: " + ex.Message);
            }
        }

        /// <summary>
        /// Maps each log type to its table name. A type without a case gives an empty string, which
        /// is also the result on an exception.
        /// </summary>
        public string GetLogTableName(LogType logType)
        {
            try
            {
                string tableName = string.Empty;

                switch (logType)
                {
                    case LogType.VoltageRecord:
                        tableName = "VoltageRecords";
                        break;

                    case LogType.PowerRecord:
                        tableName = "PowerRecords";
                        break;

                    case LogType.CurrentRecord:
                        tableName = "CurrentRecords";
                        break;

                    case LogType.THDRecord:
                        tableName = "THDRecords";
                        break;

                    case LogType.ProfileRecord:
                        tableName = "ProfileRecords";
                        break;

                    case LogType.EventRecord:
                        tableName = "EventRecords";
                        break;

                    case LogType.TemperatureRecord:
                        tableName = "TemperatureRecords";
                        break;
                }

                return tableName;
            }
            catch (Exception ex)
            {
                logger.Error(ex, GetType().FullName + "." + MethodBase.GetCurrentMethod().Name + "() - ex: " + ex.Message);
                Console.WriteLine(GetType().FullName + "." + MethodBase.GetCurrentMethod().Name + "() - ex: " + ex.Message);
                return string.Empty;
            }
        }

        #endregion Public Methods
    }
}
