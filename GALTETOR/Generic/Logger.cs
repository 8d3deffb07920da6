/*
 * Reads logs from one meter over Modbus, either TCP or serial, and gathers the decoded records in
 * Results by log type. ReadLog queues one request per log type under a lock on _logQ. A
 * thread-pool loop, StartQueue, takes the requests one at a time, resets the device record
 * indexes, then passes each one to ReadPowerRecords or ReadRecordsNewVersion. AbortOperations and
 * StopLog share _abortFlag with the running read. The device, record and network settings are read
 * from the meter on first access.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using System.Reflection;
using System.Threading;
using LogReaderNET;
using LogStatus = LogReaderNET.Enums.LogStatus;
using ModbusFT;
using GALTETOR.Common;
using static GALTETOR.Common.Enums;
using GALTETOR.Entities;
using SQLiteDB;
using SQLiteDB.Common;
using SQLiteDB.Entities;
using ConfigParameter = SQLiteDB.Entities.ConfigParameter;

#endregion

namespace GALTETOR.Generic
{
    public partial class Logger : IDisposable
    {
        /// <summary>
        /// Reading this builds DeviceInformation on first use, which reads from the meter. The
        /// value joins the device id, the version number, "_" and the serial number, and
        /// GetRecordsFromDB uses it as the device key.
        /// </summary>
        internal string SerialNumber { get { return DeviceInformation.DeviceId + DeviceInformation.DeviceVersionNo + "_" + DeviceInformation.SerialNumber; } }
        /// <summary>
        /// The first get builds DeviceInfo from modbus. Setting null makes the next get build and
        /// read it again.
        /// </summary>
        internal DeviceInfo DeviceInformation { get { return deviceInformation ?? (deviceInformation = new DeviceInfo(modbus)); } set { deviceInformation = value; } }
        internal RecordSettings RecordSetting { get { return recordSetting ?? (recordSetting = new RecordSettings(modbus)); } set { recordSetting = value; } }
        internal NetworkSettings NetworkSetting { get { return networkSetting ?? (networkSetting = new NetworkSettings(modbus)); } set { networkSetting = value; } }
        /// <summary>
        /// Keyed by log type. AddRecord2List appends to these lists and ResetList clears them in
        /// place, so a reference taken earlier sees the new contents.
        /// </summary>
        public Dictionary<LogType, List<dynamic>> Results = new Dictionary<LogType, List<dynamic>>();

        private int DeviceID;
        private Base modbus;
        /// <summary>
        /// Every access is made under lock on the queue itself, because ReadLog, StopLog,
        /// AbortOperations and the StartQueue worker all touch it.
        /// </summary>
        private Queue<QueuedLog> _logQ = new Queue<QueuedLog>();
        internal Dictionary<LogType, LogStatus> LogStatuses = new Dictionary<LogType, LogStatus>();
        /// <summary>
        /// AbortOperations and StopLog set this to true. StartQueue clears it before each dequeued
        /// request, and the ResetRecordIndexes retry loop stops when it is set.
        /// </summary>
        private bool _abortFlag;
        private bool _isAutoRead;
        private DeviceInfo deviceInformation;
        private RecordSettings recordSetting;
        private NetworkSettings networkSetting;
        /// <summary>
        /// StartQueue keeps polling while this is false.
        /// </summary>
        private bool _isDisposed;

        /// <summary>
        /// Exceptions are only written to the console. If Base throws, the object still exists,
        /// with modbus null and no worker started.
        /// </summary>
        internal Logger(int deviceID, ushort nad, string hostIP, ushort tcpPort)
        {
            try
            {
                DeviceID = deviceID;

                modbus = new Base(nad, hostIP, tcpPort);
                // This must run after modbus is built, because InitiateLogger writes Timeout and
                // Delay into it.
                InitiateLogger();
            }
            catch (Exception ex)
            {
                Console.WriteLine(GetType().FullName + "." + MethodBase.GetCurrentMethod().Name + "() - ex: " + ex.Message);
            }
        }

        internal Logger(int deviceID, ushort nad, int comPort, uint baudRate, ushort dataBits, ushort stopBit, ushort parity)
        {
            try
            {
                DeviceID = deviceID;

                modbus = new Base(nad, comPort, baudRate, dataBits, stopBit, parity);
                InitiateLogger();
            }
            catch (Exception ex)
            {
                Console.WriteLine(GetType().FullName + "." + MethodBase.GetCurrentMethod().Name + "() - ex: " + ex.Message);
            }
        }

        private void InitiateLogger()
        {
            try
            {
                _isAutoRead = true;

                using (var dbConnection = new DBConnect())
                {
                    var configParameters = dbConnection.GetConfigParameters();

                    // A missing key gives 300. A value that TryParse rejects, such as "abc" or
                    // "70000", which is above the ushort range, gives 65535 instead.
                    var timeout = configParameters.FirstOrDefault(q => q.ConfigKey == "Conn.Timeout");
                    if (timeout == null)
                        modbus.Timeout = 300;
                    else if (!ushort.TryParse(timeout.ConfigValue, out modbus.Timeout))
                        modbus.Timeout = ushort.MaxValue;

                    // The same rules apply as for the timeout, but a missing key gives 30.
                    var delay = configParameters.FirstOrDefault(q => q.ConfigKey == "Conn.PollDelay");
                    if (delay == null)
                        modbus.Delay = 30;
                    else if (!ushort.TryParse(delay.ConfigValue, out modbus.Delay))
                        modbus.Delay = ushort.MaxValue;
                }

                // The worker starts only after the timeout and delay are set, so the first queued
                // read already uses them.
                ThreadPool.QueueUserWorkItem(StartQueue);
            }
            catch (Exception ex)
            {
                Console.WriteLine(GetType().FullName + "." + MethodBase.GetCurrentMethod().Name + "() - ex: " + ex.Message);
            }
        }

        /// <summary>
        /// Pending requests are dropped and the read in progress is told to stop. The flag does not
        /// carry over, because StartQueue clears it when it takes the next request.
        /// </summary>
        internal void AbortOperations()
        {
            try
            {
                lock (_logQ) _logQ.Clear();
                _abortFlag = true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(GetType().FullName + "." + MethodBase.GetCurrentMethod().Name + "() - ex: " + ex.Message);
            }
        }

        private void StartQueue(object o)
        {
            Thread.CurrentThread.Name = "StartQueue";
            while (!_isDisposed)
            {
                int queued;
                // The count and the Dequeue are taken under two separate locks. If AbortOperations
                // or StopLog empties the queue between them, Dequeue throws, the exception is
                // caught, queuedLog stays null and the pass is skipped.
                lock (_logQ) queued = _logQ.Count;
                if (queued > 0)
                {
                    // The device indexes are reset before every request, whether or not the
                    // dequeue then succeeds. The bool result is ignored.
                    ResetRecordIndexes();

                    QueuedLog queuedLog = null;

                    try
                    {
                        lock (_logQ) queuedLog = _logQ.Dequeue();
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(GetType().FullName + "." + MethodBase.GetCurrentMethod().Name + "() - ex: " + ex.Message);
                    }

                    if (queuedLog != null)
                    {
                        Console.WriteLine();
                        Console.WriteLine("***** READ LOG (" + queuedLog + ") *****");

                        // The flag is cleared so that an abort meant for an earlier request does
                        // not cancel this one.
                        _abortFlag = false;

                        if (queuedLog.LogType == LogType.PowerRecord)
                        {
                            ReadPowerRecords(queuedLog);
                        }
                        else
                        {
                            ReadRecordsNewVersion(queuedLog);
                        }
                    }
                }

                // The loop waits one second after every pass, even after a read, so idle polling
                // costs one queue check per second.
                Thread.Sleep(1000);
            }
        }

        private bool ResetRecordIndexes()
        {
            Console.WriteLine();
            Console.WriteLine("/*************** ResetRecordIndexes");

            // 52 registers starting at 0x4C81 are overwritten with ushort.MaxValue.
            const ushort reg = 0x4C81, wc = 52;
            var retValue = false;
            try
            {
                var registerValues = Enumerable.Repeat<ushort>(ushort.MaxValue, wc).ToArray();

                // errCode starts non-zero so the loop runs. tries++ < 3 allows attempts at 0, 1
                // and 2, so there are at most three writes. If _abortFlag is already set, nothing
                // is written and the method returns false.
                ushort errCode = 200;
                var tries = 0;
                while (errCode != 0 && tries++ < 3 && !_abortFlag)
                {
                    errCode = modbus.WriteMultipleRegisters(reg, registerValues, registerValues.Length);
                }
                if (errCode != 0)
                    return retValue;

                retValue = true;
                Console.WriteLine("                 ResetRecordIndexes Finished.. **************/");
            }
            catch (Exception ex)
            {
                Console.WriteLine(GetType().FullName + "." + MethodBase.GetCurrentMethod().Name + "() - ex: " + ex.Message);
            }

            return retValue;
        }

        /// <summary>
        /// The existing list is cleared rather than replaced, so its identity is kept. A list is
        /// created when the type has no entry yet.
        /// </summary>
        private bool ResetList(LogType logType)
        {
            var retValue = false;
            try
            {
                if (Results.ContainsKey(logType))
                    Results[logType].Clear();
                else Results.Add(logType, new List<object>());

                Console.WriteLine("Record List Initialized..");
                retValue = true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(GetType().FullName + "." + MethodBase.GetCurrentMethod().Name + "() - ex: " + ex.Message);
            }
            return retValue;
        }

        /// <summary>
        /// The list for a type is created on first use, so this can be called without ResetList.
        /// </summary>
        private bool AddRecord2List(LogType logType, object record)
        {
            var retValue = false;
            try
            {
                if (!Results.ContainsKey(logType))
                    Results.Add(logType, new List<object>());
                Results[logType].Add(record);

                retValue = true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(GetType().FullName + "." + MethodBase.GetCurrentMethod().Name + "() - ex: " + ex.Message);
            }
            return retValue;
        }

        #region Read Log Methods

        /// <summary>
        /// The estimate is the span in minutes divided by the record interval, rounded with
        /// Math.Round, which rounds halves to even. For example, 00:00 to 02:00 with a 15-minute
        /// interval gives 120 / 15 = 8. EventRecord always gives 0. Types without a case here, or a
        /// zero interval, give recordTime 0, so the division is infinite or NaN, Convert.ToInt32
        /// throws, and the result is -1.
        /// </summary>
        internal int ApproximateRecords(LogType logType, DateTime startDate, DateTime endDate)
        {
            var recordCount = -1;
            try
            {
                double recordTime = 0;
                switch (logType)
                {
                    case LogType.VoltageRecord:
                        recordTime = RecordSetting.VoltageRecordTime.TotalMinutes;
                        break;
                    case LogType.PowerRecord:
                        recordTime = RecordSetting.PowerRecordTime.TotalMinutes;
                        break;
                    case LogType.CurrentRecord:
                        recordTime = RecordSetting.CurrentRecordTime.TotalMinutes;
                        break;
                    case LogType.THDRecord:
                        recordTime = RecordSetting.ThdRecordTime.TotalMinutes;
                        break;
                    case LogType.ProfileRecord:
                        recordTime = RecordSetting.ProfileRecordTime.TotalMinutes;
                        break;
                }

                if (logType == LogType.EventRecord)
                    recordCount = 0;
                else
                {
                    // Time after now cannot have records yet, so endDate is clipped to now.
                    if (endDate > DateTime.Now)
                        endDate = DateTime.Now;

                    recordCount = Convert.ToInt32(Math.Round(endDate.Subtract(startDate).TotalMinutes / recordTime));
                }

                Console.WriteLine("Approximate " + logType + " Record(s) Count: " + recordCount);
            }
            catch (Exception ex)
            {
                Console.WriteLine(GetType().FullName + "." + MethodBase.GetCurrentMethod().Name + "() - ex: " + ex.Message);
            }

            return recordCount;
        }

        /// <summary>
        /// Each type gets its own request with the same date range, queued in list order. A
        /// duplicate type is queued twice. LogStatuses is written outside the lock.
        /// </summary>
        internal void ReadLog(List<LogType> logTypes, DateTime startDate, DateTime endDate)
        {
            try
            {
                foreach (var logType in logTypes)
                {
                    lock (_logQ) _logQ.Enqueue(new QueuedLog(logType, startDate, endDate));
                    LogStatuses[logType] = LogStatus.InQueue;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(GetType().FullName + "." + MethodBase.GetCurrentMethod().Name + "() - ex: " + ex.Message);
            }
        }

        internal void StopLog(LogType logType)
        {
            try
            {
                lock (_logQ)
                {
                    var keptItems = new Queue<QueuedLog>();
                    // ToList fixes the number of passes. Each Select step dequeues one item from
                    // the head, so every item is removed once and in order, and Where keeps only
                    // the other types. The lock keeps the worker from dequeuing during the pass.
                    foreach (var qItem in _logQ.ToList().Select(item => _logQ.Dequeue()).Where(qItem => qItem.LogType != logType))
                    {
                        keptItems.Enqueue(qItem);
                    }

                    // Removing queued requests cannot stop a read that is already running, so the
                    // flag is raised only when this type is marked OnProgress.
                    if (LogStatuses.Any() && LogStatuses.ContainsKey(logType) && LogStatuses[logType] == LogStatus.OnProgress)
                        _abortFlag = true;

                    // Putting the kept items back in the same order keeps their processing order.
                    // ToList here only sets the loop count.
                    foreach (var itm in keptItems.ToList())
                    {
                        _logQ.Enqueue(keptItems.Dequeue());
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(GetType().FullName + "." + MethodBase.GetCurrentMethod().Name + "() - ex: " + ex.Message);
            }
        }

        #endregion

        /// <summary>
        /// Rows for this SerialNumber and date range are appended to Results for the log type. The
        /// list is not cleared first. A null or empty table leaves Results unchanged. A type
        /// without a case below adds a null entry for each row.
        /// </summary>
        private void GetRecordsFromDB(QueuedLog log)
        {
            try
            {
                using (var dbConnection = new DBConnect())
                {
                    // The table comes from GetLogTableName, which gives an empty name for types it
                    // does not list.
                    var dtRecords = dbConnection.GetValues(SerialNumber, GetLogTableName(log.LogType), log.StartDate, log.EndDate);
                    if (dtRecords == null || dtRecords.Rows.Count <= 0)
                        return;

                    foreach (DataRow drRecord in dtRecords.Rows)
                    {
                        dynamic logRecord = null;
                        switch (log.LogType)
                        {
                            case LogType.VoltageRecord:
                                logRecord = new VoltageRecord(drRecord);
                                break;
                            case LogType.PowerMinRecord:
                                logRecord = new PowerMINRecord(drRecord);
                                break;
                            case LogType.PowerAvgRecord:
                                logRecord = new PowerAVGRecord(drRecord);
                                break;
                            case LogType.PowerMaxRecord:
                                logRecord = new PowerMAXRecord(drRecord);
                                break;
                            case LogType.CurrentRecord:
                                logRecord = new CurrentRecord(drRecord);
                                break;
                            case LogType.THDRecord:
                                logRecord = new THDRecord(drRecord);
                                break;
                            case LogType.ProfileRecord:
                                logRecord = new ProfileRecord(drRecord);
                                break;
                            case LogType.EventRecord:
                                logRecord = new EventRecord(drRecord);
                                break;
                        }

                        Console.WriteLine("From DB - " + logRecord);
                        AddRecord2List(log.LogType, logRecord);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(GetType().FullName + "." + MethodBase.GetCurrentMethod().Name + "() - ex: " + ex.Message);
            }
        }

        /// <summary>
        /// Maps each stored log type to its table name. PowerRecord and any other unlisted type
        /// give string.Empty.
        /// </summary>
        private string GetLogTableName(LogType logType)
        {
            try
            {
                var logTableName = string.Empty;
                switch (logType)
                {
                    case LogType.VoltageRecord:
                        logTableName = "GALTETOR_VoltageRecords";
                        break;
                    case LogType.PowerMinRecord:
                        logTableName = "GALTETOR_PowerMinRecords";
                        break;
                    case LogType.PowerAvgRecord:
                        logTableName = "GALTETOR_PowerAvgRecords";
                        break;
                    case LogType.PowerMaxRecord:
                        logTableName = "GALTETOR_PowerMaxRecords";
                        break;
                    case LogType.CurrentRecord:
                        logTableName = "GALTETOR_CurrentRecords";
                        break;
                    case LogType.THDRecord:
                        logTableName = "GALTETOR_THDRecords";
                        break;
                    case LogType.ProfileRecord:
                        logTableName = "GALTETOR_ProfileRecords";
                        break;
                    case LogType.EventRecord:
                        logTableName = "GALTETOR_EventRecords";
                        break;
                }

                return logTableName;
            }
            catch (Exception ex)
            {
                Console.WriteLine(GetType().FullName + "." + MethodBase.GetCurrentMethod().Name + "() - ex: " + ex.Message);
                return string.Empty;
            }
        }
    }
}
