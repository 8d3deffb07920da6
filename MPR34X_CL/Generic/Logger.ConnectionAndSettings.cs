/*
 * Holds the connection and settings side of the device logger. The constructors store TCP or
 * serial parameters and call InitiateLogger, which loads the timeout and poll delay from the
 * configuration table and starts a background StartQueue worker. SetConnection, CloseConnection
 * and ResetConnection open and tear down the Modbus handle while holding ManagerLock's writer
 * lock. The worker takes queued log requests one at a time, writes zeros to the device's record
 * indexes before each one, and sends event logs and interval logs to separate readers. Device
 * info, record settings and network settings are read over Modbus on first use and kept in
 * properties. SetRecordIndex, ResetList and ApproximateRecords prepare reading for each log type
 * and estimate record counts.
 */
using SQLiteDB.Common;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using ModbusFT;
using static LogReaderNET.Enums;
using NLog;
using System.Linq;
using SQLiteDB.Entities;

namespace MPR34X_CL.Generic
{
    public partial class Logger : IDeviceLogger, IDisposable
    {
        /// <summary>
        /// Joins the device id, the version byte and the numeric serial with an underscore. For
        /// example, "A131", "01" and 12345 give "A13101_12345". Reading this triggers a Modbus read
        /// through DeviceInformation when no info is held yet.
        /// </summary>
        public string SerialNumber => $"{DeviceInformation.DeviceId}{DeviceInformation.DeviceVersionNo}_" +
                                      $"{DeviceInformation.SerialNumber}";

        private Stack<Spans> groups = new Stack<Spans>();
        /// <summary>
        /// Filled by ResetList, which gives each log type a list sorted newest first by date. The
        /// dictionary starts empty.
        /// </summary>
        private Dictionary<Common.Enums.LogType, SortedList<DateTime, object>> results = 
            new Dictionary<Common.Enums.LogType, SortedList<DateTime, object>>();
        /// <summary>
        /// Pending log requests. Every access in this part locks the queue object itself, so code
        /// that enqueues must take the same lock.
        /// </summary>
        private Queue<QueuedLog> _logQ = new Queue<QueuedLog>();
        private Dictionary<Common.Enums.LogType, LogStatus> logStatuses = new Dictionary<Common.Enums.LogType, LogStatus>();
        public DeviceInfo DeviceInformation
        {
            // A null result is not stored as a value, so a failed ReadDeviceInfo is retried on the
            // next access. If that read fails again, the getter returns null.
            get => deviceInformation ?? (deviceInformation = ReadDeviceInfo());
            set => deviceInformation = value;
        }
        public RecordSettings RecordSetting
        {
            // This cached value is separate from ApproximateRecords, which reads the settings
            // again on every call.
            get => recordSetting ?? (recordSetting = ReadRecordSettings());
            set => recordSetting = value;
        }
        public NetworkSettings NetworkSetting
        {
            get => networkSetting ?? (networkSetting = ReadNetworkSettings());
            set => networkSetting = value;
        }
        public Dictionary<Common.Enums.LogType, LogStatus> LogStatuses
        {
            get => logStatuses;
            set => logStatuses = value;
        }
        public Dictionary<Common.Enums.LogType, SortedList<DateTime, object>> Results
        {
            get => results;
            set => results = value;
        }

        /// <summary>
        /// Sets no connection parameters and does not call InitiateLogger, so no StartQueue worker
        /// runs for an instance built this way.
        /// </summary>
        public Logger()
        {

        }

        internal Logger(int deviceID, ushort nad, string hostIP, ushort tcpPort)
        {
            try
            {
                DeviceID = deviceID;
                connType = ConnectionType.TcpIp;

                _nad = nad;
                _hostIp = hostIP;
                _tcpPort = tcpPort;

                // Any exception here is logged and swallowed, so the caller still gets an object
                // even when setup stopped partway.
                InitiateLogger();
            }
            catch (Exception ex)
            {
                logger.Error(ex, $"{GetType().FullName}.{System.Reflection.MethodBase.GetCurrentMethod().Name}() - ex: {ex.Message}");
                Console.WriteLine($"{GetType().FullName}.{System.Reflection.MethodBase.GetCurrentMethod().Name}() - ex: {ex.Message}");
            }


        }

        internal Logger(int deviceID, ushort nad, int comPort, uint baudRate, ushort dataBits, ushort stopBit, ushort parity)
        {
            try
            {
                DeviceID = deviceID;
                connType = ConnectionType.Serial;

                _nad = nad;
                _comPort = comPort;
                _baudRate = baudRate;
                _dataBits = dataBits;
                _stopBit = stopBit;
                _parity = parity;

                InitiateLogger();
            }
            catch (Exception ex)
            {
                logger.Error(ex, $"{GetType().FullName}.{System.Reflection.MethodBase.GetCurrentMethod().Name}() - ex: {ex.Message}");
                Console.WriteLine($"{GetType().FullName}.{System.Reflection.MethodBase.GetCurrentMethod().Name}() - ex: {ex.Message}");
            }

        }

        /// <summary>
        /// Used for MPR34x_CL initialize, sets variables and other attributes
        /// </summary>
        public void InitiateLogger()
        {
            try
            {
                // Each call queues one more StartQueue worker on the thread pool, so calling this
                // again adds a second consumer of the same queue.
                _isAutoRead = true;
                using (DBConnect db = new DBConnect())
                {
                    List<ConfigParameter> configParams = db.GetConfigParameters();
                    var timeout = configParams.FirstOrDefault(q => q.ConfigKey == "Conn.Timeout");
                    if (timeout == null)
                        Timeout = 300;
                    else
                    {
                        // A value that is present but not a valid ushort, such as "70000" or
                        // "abc", leaves Timeout at ushort.MaxValue rather than the default of 300.
                        if (!ushort.TryParse(timeout.ConfigValue, out Timeout))
                            Timeout = ushort.MaxValue;
                    }


                    var pollDelay = configParams.FirstOrDefault(q => q.ConfigKey == "Conn.PollDelay");
                    // A missing key gives 30. An unparsable value gives ushort.MaxValue, just as
                    // for Conn.Timeout.
                    if (pollDelay == null) Delay = 30;
                    else
                    {
                        if (!ushort.TryParse(pollDelay.ConfigValue, out Delay))
                            Delay = ushort.MaxValue;
                    }
                }
                // The worker starts even if reading the configuration left Timeout and Delay at
                // their defaults.
                ThreadPool.QueueUserWorkItem(StartQueue, null);

            }
            catch (Exception ex)
            {
                logger.Error(ex, $"{GetType().FullName}.{System.Reflection.MethodBase.GetCurrentMethod().Name}() - ex: {ex.Message}");
                Console.WriteLine($"{GetType().FullName}.{System.Reflection.MethodBase.GetCurrentMethod().Name}() - ex: {ex.Message}");
            }
        }

        public Common.Enums.ReturnCodes SetConnection()
        {
            // The timeout argument is -1. CloseConnection and ResetConnection take this same
            // writer lock, and ResetConnection calls this method while it already holds the lock,
            // so the lock must let the owning thread enter again.
            ManagerLock.AcquireWriterLock(-1);
            Common.Enums.ReturnCodes res = Common.Enums.ReturnCodes.ConnectionRefused;
            // Starts at -1 so that a failed handle creation or an unknown connection type counts
            // as a failure below.
            int statusRes = -1;
            try
            {
                switch (connType)
                {
                    case ConnectionType.TcpIp:
                        _handle = Modbus.CreateTcpProtocol();
                        if (_handle != IntPtr.Zero)
                        {
                            // Each step runs only if the one before it returned 0, so statusRes
                            // ends up holding the first non-zero status.
                            statusRes = Modbus.SetTimeout(_handle, Timeout);
                            if (statusRes == 0)
                            {
                                statusRes = Modbus.SetPollDelay(_handle, Delay);
                                if (statusRes == 0)
                                {
                                    statusRes = Modbus.SetTcpPort(_handle, _tcpPort);
                                    if (statusRes == 0)
                                    {
                                        statusRes = Modbus.OpenTcpProtocol(_handle, _hostIp.ToCharArray());
                                    }
                                }
                            }
                        }
                        break;
                    case ConnectionType.Serial:
                        _handle = Modbus.CreateRtuProtocol();
                        if (_handle != IntPtr.Zero)
                        {
                            statusRes = Modbus.SetTimeout(_handle, Timeout);
                            if (statusRes == 0)
                            {
                                statusRes = Modbus.SetPollDelay(_handle, Delay);
                                if (statusRes == 0)
                                {
                                    // The port number is appended to "Com", so _comPort 3 opens
                                    // "Com3".
                                    statusRes = Modbus.OpenSerialProtocol(_handle, ("Com" + _comPort).ToCharArray()
                                                                    , _baudRate, _dataBits, _stopBit, _parity);
                                }
                            }
                        }
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, $"{GetType().FullName}.{System.Reflection.MethodBase.GetCurrentMethod().Name}() - ex: {ex.Message}");
                Console.WriteLine($"{GetType().FullName}.{System.Reflection.MethodBase.GetCurrentMethod().Name}() - ex: {ex.Message}");
                res = Common.Enums.ReturnCodes.Exception;
            }
            finally
            {
                ManagerLock.ReleaseWriterLock();
            }

            // This check runs after the lock is released, because CloseConnection takes the lock
            // itself.
            if (statusRes == 0)
            {
                res = Common.Enums.ReturnCodes.Successful;
            }
            else
            {
                PrintModbusError(statusRes);
                // Destroys any handle created before the failing step, so a failed attempt does
                // not leave a half-open protocol behind.
                CloseConnection();
            }

            return res;
        }


        public void AbortOperations()
        {
            try
            {
                // Only requests still waiting are dropped. A log already being read stops only
                // where its reader checks _abortFlag, and StartQueue clears the flag again before
                // the next request.
                lock (_logQ) _logQ.Clear();
                _abortFlag = true;
            }
            catch (Exception ex)
            {
                logger.Error(ex, $"{GetType().FullName}.{System.Reflection.MethodBase.GetCurrentMethod().Name}() - ex: {ex.Message}");
                Console.WriteLine($"{GetType().FullName}.{System.Reflection.MethodBase.GetCurrentMethod().Name}() - ex: {ex.Message}");
            }
        }

        public Common.Enums.ReturnCodes CloseConnection()
        {
            ManagerLock.AcquireWriterLock(-1);
            try
            {
                if (_handle != IntPtr.Zero)
                {
                    Modbus.CloseProtocol(_handle);
                    // Thread.Sleep takes milliseconds, so with the default Timeout of 300 this
                    // closes in about 600 ms. A Timeout of ushort.MaxValue waits about 65.5
                    // seconds at each of the two sleeps.
                    Thread.Sleep(Timeout);
                    Modbus.DestroyProtocol(_handle);
                    Thread.Sleep(Timeout);
                    // A new IntPtr is zero, which marks the connection as closed for the checks in
                    // this method and in SetConnection.
                    _handle = new IntPtr();
                    logger.Info($"Connection Closed...");
                    Console.WriteLine($"Connection Closed...");
                }
                else
                {
                    // With no open handle the method still waits one Timeout and then reports
                    // Successful.
                    Thread.Sleep(Timeout);
                }
                return Common.Enums.ReturnCodes.Successful;
            }
            catch (Exception ex)
            {
                logger.Error(ex, $"{GetType().FullName}.{System.Reflection.MethodBase.GetCurrentMethod().Name}() - ex: {ex.Message}");
                Console.WriteLine($"{GetType().FullName}.{System.Reflection.MethodBase.GetCurrentMethod().Name}() - ex: {ex.Message}");
                return Common.Enums.ReturnCodes.Exception;
            }
            finally
            {
                ManagerLock.ReleaseWriterLock();
            }
        }

        public Common.Enums.ReturnCodes ResetConnection()
        {
            ManagerLock.AcquireWriterLock(-1);
            try
            {
                logger.Info("/*************** Connection Reset Initiated...");
                Console.WriteLine();
                Console.WriteLine("/*************** Connection Reset Initiated...");

                // CloseConnection and SetConnection each take the writer lock again while this
                // method holds it, so close and reopen run as one step against other lock users.
                CloseConnection();

                var connReturn = SetConnection();

                Console.WriteLine("                 Connection Reset Finished... ***************/");
                logger.Info("                 Connection Reset Finished... ***************/");
                Console.WriteLine();
                return connReturn;

            }
            catch (Exception ex)
            {
                logger.Error(ex, $"{GetType().FullName}.{System.Reflection.MethodBase.GetCurrentMethod().Name}() - ex: {ex.Message}");
                Console.WriteLine($"{GetType().FullName}.{System.Reflection.MethodBase.GetCurrentMethod().Name}() - ex: {ex.Message}");
                return Common.Enums.ReturnCodes.Exception;
            }
            finally
            {
                ManagerLock.ReleaseWriterLock();
            }
        }

        public void PrintModbusError(int stat)
        {
            try
            {
                Console.WriteLine();
                // The status is cast to ushort before it becomes the error enum, so -1 from
                // SetConnection prints as 65535. A value the enum does not define prints as a
                // number.
                logger.Info("ReturnValue: " + stat + " (" + (Modbus.ModBusErrors)((ushort)stat) + ")");
                Console.WriteLine("ReturnValue: " + stat + " (" + (Modbus.ModBusErrors)((ushort)stat) + ")");
                Console.WriteLine();
            }
            catch (Exception ex)
            {
                logger.Error(ex, $"{GetType().FullName}.{System.Reflection.MethodBase.GetCurrentMethod().Name}() - ex: {ex.Message}");
                Console.WriteLine($"{GetType().FullName}.{System.Reflection.MethodBase.GetCurrentMethod().Name}() - ex: {ex.Message}");
            }
        }

        // Thread pool
        public void StartQueue(object o)
        {
            Thread.CurrentThread.Name = "StartQueue";
            // Polls the queue once a second until the object is disposed. Only one request is
            // handled per pass.
            while (!_isDisposed)
            {
                int pending;
                // The count is read and the item dequeued under two separate locks. If
                // AbortOperations clears the queue in between, Dequeue throws, the catch logs it,
                // and queuedLog stays null.
                lock (_logQ) pending = _logQ.Count;
                if (pending > 0)
                {
                    // Runs before the dequeue, so the device's record indexes are zeroed even when
                    // the dequeue then finds nothing.
                    ResetRecordIndexes();
                    QueuedLog queuedLog = null;
                    try
                    {
                        lock (_logQ) queuedLog = _logQ.Dequeue();
                    }
                    catch (Exception ex)
                    {
                        logger.Error(ex, $"{GetType().FullName}.{System.Reflection.MethodBase.GetCurrentMethod().Name}() - ex: {ex.Message}");
                        Console.WriteLine($"{GetType().FullName}.{System.Reflection.MethodBase.GetCurrentMethod().Name}() - ex: {ex.Message}");
                    }

                    if (queuedLog != null)
                    {
                        logger.Info($"***** READ LOG ({queuedLog}) *****");
                        Console.WriteLine($"***** READ LOG ({queuedLog}) *****");
                        // Clears any earlier abort so that it does not cancel this new request.
                        _abortFlag = false;
                        // Event logs have their own reader. Every other log type goes to
                        // ReadDeviceLogs.
                        switch (queuedLog.LogType)
                        {
                            case Common.Enums.LogType.EventRecord:
                                {
                                    ReadDeviceEventRecords(queuedLog);
                                    break;
                                }
                            default:
                                {
                                    ReadDeviceLogs(queuedLog);
                                    break;
                                }
                        }
                    }
                }
                Thread.Sleep(1000);
            }
        }

        #region Set/Get Values
        public DeviceInfo ReadDeviceInfo()
        {
            Console.WriteLine();
            logger.Info("/*************** ReadDeviceInfo (MPR3x4x) ***************/");
            Console.WriteLine("/*************** ReadDeviceInfo (MPR3x4x) ***************/");

            DeviceInfo info = null;
            try
            {
                ushort[] readValues = new ushort[16];
                // Reads 16 registers, which is exactly the length DeviceInfo's constructor
                // indexes.
                ushort returnValue = ReadMultipleRegisters(60417, readValues, (ushort)readValues.Length, 1);
                if (returnValue == 0)
                {
                    info = new DeviceInfo(readValues);
                    Console.WriteLine();
                    logger.Info(info.ToString());
                    Console.WriteLine(info.ToString());
                }
                else
                {
                    // On a non-zero status the connection is closed and null is returned, so
                    // DeviceInformation will try again on its next access.
                    PrintModbusError(returnValue);
                    CloseConnection();
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, $"{GetType().FullName}.{System.Reflection.MethodBase.GetCurrentMethod().Name}() - ex: {ex.Message}");
                Console.WriteLine($"{GetType().FullName}.{System.Reflection.MethodBase.GetCurrentMethod().Name}() - ex: {ex.Message}");
            }
            return info;
        }
        public RecordSettings ReadRecordSettings()
        {
            logger.Info("/*************** ReadRecordSettings ***************/");
            Console.WriteLine("/*************** ReadRecordSettings ***************/");

            RecordSettings recordSettings = null;
            try
            {
                // NOTES: Read from 21001 to 21015, 1.4 version
                ushort[] readValues = VersionConverter(DeviceInformation.SoftwareVersion)
                    <= VersionConverter("1.4.0") ? new ushort[15] : new ushort[18];

                int tries = 0;
                // Up to three attempts. A failed attempt logs the status and closes the connection
                // before the next read.
                while (tries++ < 3)
                {
                    ushort returnValue = ReadMultipleRegisters(21001, readValues,
                                              (ushort)readValues.Length);

                    if (returnValue == 0)
                    {
                        recordSettings = new RecordSettings(readValues);

                        // After decoding, some device families have record types forced off
                        // whatever the device reports. A106, A110 and A111 lose all six types.
                        switch (DeviceInformation.DeviceId)
                        {
                            case "A106":
                            case "A110":
                            case "A111":
                                {
                                    recordSettings.VoltageEnable = false;
                                    recordSettings.PowerEnable = false;
                                    recordSettings.CurrentEnable = false;
                                    recordSettings.ThdEnable = false;
                                    recordSettings.ProfileEnable = false;
                                    recordSettings.TemperatureEnable = false;
                                    break;
                                }
                            case "A107":
                                {
                                    // For A107 only the listed version codes lose THD recording,
                                    // for example "A10704" (MPR-45SE). The other listed codes and
                                    // any unlisted code keep the settings as read.
                                    switch (DeviceInformation.DeviceVersionNo)
                                    {
                                        case "06":
                                        case "08":
                                        case "09":
                                        case "0A":
                                        case "0B":
                                        case "0C":
                                        case "0F":
                                        case "10":
                                        case "11":
                                        case "12":
                                        case "1A":
                                        case "1B":
                                        case "1C":
                                        case "1D":
                                        case "1E":
                                            break;

                                        case "02":
                                        case "04":
                                        case "0D":
                                        case "0E":
                                        case "18":
                                        case "23":

                                            recordSettings.ThdEnable = false;

                                            break;
                                    }
                                    break;
                                }
                            case "A131":
                                {

                                    // For A131, versions 01 and 06 lose all six record types.
                                    // Every other version keeps the settings as read.
                                    switch (DeviceInformation.DeviceVersionNo)
                                    {
                                        case "01":
                                        case "06":

                                            recordSettings.VoltageEnable = false;
                                            recordSettings.PowerEnable = false;
                                            recordSettings.CurrentEnable = false;
                                            recordSettings.ThdEnable = false;
                                            recordSettings.ProfileEnable = false;
                                            recordSettings.TemperatureEnable = false;

                                            break;

                                        case "02":
                                        case "03":
                                        case "04":
                                        case "05":
                                        case "07":
                                        case "08":
                                        case "09":
                                        case "0A":
                                            break;
                                    }
                                    break;
                                }
                            case "A109":
                            case "A112":
                            case "A113":
                            case "A115":
                            default:
                                {
                                    break;
                                }
                        }

                        logger.Info(recordSettings.ToString());
                        Console.WriteLine(recordSettings.ToString());
                        // Leaves the retry loop after the first successful read. If all three
                        // attempts fail, the method returns null.
                        break;
                    }
                    else
                    {
                        PrintModbusError(returnValue);
                        CloseConnection();
                    }
                }

            }
            catch (Exception ex)
            {
                logger.Error(ex, $"{GetType().FullName}.{System.Reflection.MethodBase.GetCurrentMethod().Name}() - ex: {ex.Message}");
                Console.WriteLine($"{GetType().FullName}.{System.Reflection.MethodBase.GetCurrentMethod().Name}() - ex: {ex.Message}");
            }
            return recordSettings;
        }
        public NetworkSettings ReadNetworkSettings()
        {
            logger.Info("/*************** ReadNetworkSettings ***************/");
            Console.WriteLine("/*************** ReadNetworkSettings ***************/");

            NetworkSettings networkSettings = null;
            try
            {
                ushort[] readValues = new ushort[18];
                ushort returnValue = ReadMultipleRegisters(16385, readValues,
                                          (ushort)readValues.Length);
                if (returnValue == 0)
                {
                    networkSettings = new NetworkSettings(readValues);
                    Console.WriteLine();
                    logger.Info(networkSettings.ToString());
                    Console.WriteLine(networkSettings.ToString());
                }
                else
                {
                    PrintModbusError(returnValue);
                    CloseConnection();
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, $"{GetType().FullName}.{System.Reflection.MethodBase.GetCurrentMethod().Name}() - ex: {ex.Message}");
                Console.WriteLine($"{GetType().FullName}.{System.Reflection.MethodBase.GetCurrentMethod().Name}() - ex: {ex.Message}");
            }
            return networkSettings;
        }
        public bool ResetRecordIndexes()
        {
            logger.Info("/*************** ResetRecordIndexes ***************/");
            Console.WriteLine("/*************** ResetRecordIndexes ***************/");
            var isSuccess = false;
            try
            {
                // Each log type's index takes two registers from 21201 onward (see
                // SetRecordIndex). So 12 zeros clear 21201 to 21212, all six types, while the 10
                // used for version 1.4.0 or lower stop at 21210 and leave the temperature index
                // alone.
                ushort[] writeValues = VersionConverter(DeviceInformation.SoftwareVersion)
                                    <= VersionConverter("1.4.0") ? new ushort[10] : new ushort[12];
                Array.Clear(writeValues, 0, writeValues.Length);
                // A non-zero seed value so the retry loop makes at least one attempt.
                var returnValue = 200;
                var tries = 0;

                // Up to three writes, stopping early once the object is disposed. If it is
                // disposed before the first try, the seed value stays and the method returns
                // false.
                while (returnValue != 0 && tries++ < 3 && !_isDisposed)
                    returnValue = WriteMultipleRegisters(21201, writeValues, writeValues.Length);
                if (returnValue != 0) return false;

                returnValue = 200;
                tries = 0;

                while (returnValue != 0 && tries++ < 3 && !_isDisposed)
                    returnValue = WriteMultipleRegisters(8001, new ushort[1], 1);
                if (returnValue != 0) return false;
                isSuccess = true;
                logger.Info("Record Index Reset Completed..");
                Console.WriteLine("Record Index Reset Completed..");

            }
            catch (Exception ex)
            {
                logger.Error($"{GetType().FullName}.{System.Reflection.MethodBase.GetCurrentMethod().Name}() - ex: {ex.Message}");
                Console.WriteLine($"{GetType().FullName}.{System.Reflection.MethodBase.GetCurrentMethod().Name}() - ex: {ex.Message}");
            }

            return isSuccess;
        }
        public bool SetRecordIndex(Common.Enums.LogType logType, double recordIndex)
        {
            logger.Info("/*************** SetRecordIndex ***************/");
            Console.WriteLine("/*************** SetRecordIndex ***************/");

            var isSuccess = false;
            try
            {
                int tries = 0;
                // _abortFlag is checked before each of up to three attempts, so AbortOperations
                // stops further retries but not a write already in progress.
                while (!_abortFlag && tries++ < 3)
                {
                    ushort address = 0;

                    // The index goes into the second register and the first is zeroed. The double
                    // is cast to ushort, so only 0 to 65535 fit and any fraction is dropped, for
                    // example 12.7 becomes 12.
                    ushort[] writeValues = { 0, (ushort)recordIndex };
                    switch (logType)
                    {
                        case Common.Enums.LogType.VoltageRecord:
                            address = 21201;
                            break;
                        case Common.Enums.LogType.PowerRecord:
                            address = 21203;
                            break;
                        case Common.Enums.LogType.CurrentRecord:
                            address = 21205;
                            break;
                        case Common.Enums.LogType.THDRecord:
                            address = 21207;
                            break;
                        case Common.Enums.LogType.ProfileRecord:
                            address = 21209;
                            break;
                        case Common.Enums.LogType.TemperatureRecord:
                            address = 21211;
                            break;
                        case Common.Enums.LogType.EventRecord:
                            address = 8001;
                            // The event index is a single register, so this replaces the
                            // two-register array.
                            writeValues = new ushort[] { (ushort)recordIndex };
                            break;
                    }
                    var returnValue = WriteMultipleRegisters(address, writeValues, writeValues.Count());

                    if (returnValue == 0)
                    {
                        isSuccess = true;
                        logger.Info($"Record Index Set to {recordIndex} is Completed..");
                        Console.WriteLine($"Record Index Set to {recordIndex} is Completed..");
                        break;
                    }
                }

            }
            catch (Exception ex)
            {
                logger.Error(ex, $"{GetType().FullName}.{System.Reflection.MethodBase.GetCurrentMethod().Name}() - ex: {ex.Message}");
                Console.WriteLine($"{GetType().FullName}.{System.Reflection.MethodBase.GetCurrentMethod().Name}() - ex: {ex.Message}");
            }
            return isSuccess;
        }
        public bool ResetList(Common.Enums.LogType logType)
        {
            var isSuccess = false;
            try
            {
                // An existing list is cleared in place, so code that already holds a reference to
                // it sees it empty. A new list orders keys newest first.
                if (Results.ContainsKey(logType))
                    Results[logType].Clear();
                else
                    Results.Add(logType,
                                new SortedList<DateTime, object>(new DescendedDateComparer()));
                logger.Info("Record List Initialized..");
                Console.WriteLine("Record List Initialized..");
                isSuccess = true;

            }
            catch (Exception ex)
            {
                logger.Error(ex, $"{GetType().FullName}.{System.Reflection.MethodBase.GetCurrentMethod().Name}() - ex: {ex.Message}");
                Console.WriteLine($"{GetType().FullName}.{System.Reflection.MethodBase.GetCurrentMethod().Name}() - ex: {ex.Message}");
            }
            return isSuccess;
        }
        #endregion
        // Formula/s
        public int ApproximateRecords(Common.Enums.LogType logType, DateTime startDate, DateTime endDate)
        {
            int result = -1;
            try
            {
                double intervalTime = 0;
                // Reads the settings from the device on every call rather than using
                // RecordSetting. If that read returns null, the property access below throws and
                // the method returns -1.
                using (var recordSettings = ReadRecordSettings())
                {
                    switch (logType)
                    {
                        case Common.Enums.LogType.VoltageRecord:
                            intervalTime = recordSettings.VoltageRecordTime.TotalMinutes;
                            break;
                        case Common.Enums.LogType.PowerRecord:
                            intervalTime = recordSettings.PowerRecordTime.TotalMinutes;
                            break;
                        case Common.Enums.LogType.CurrentRecord:
                            intervalTime = recordSettings.CurrentRecordTime.TotalMinutes;
                            break;
                        case Common.Enums.LogType.THDRecord:
                            intervalTime = recordSettings.ThdRecordTime.TotalMinutes;
                            break;
                        case Common.Enums.LogType.ProfileRecord:
                            intervalTime = recordSettings.ProfileRecordTime.TotalMinutes;
                            break;
                        case Common.Enums.LogType.TemperatureRecord:
                            intervalTime = recordSettings.TemperatureRecordTime.TotalMinutes;
                            break;
                    }
                }

                // Counts from DateTime.Now back to startDate, and endDate is not used. For
                // example, a start 600 minutes ago with a 15-minute interval gives floor(40) - 1 =
                // 39. A start in the future gives a negative count.
                if (logType == Common.Enums.LogType.EventRecord)
                    result = 0;
                else
                    result = Convert.ToInt32(Math.Floor(DateTime.Now.Subtract(startDate).TotalMinutes / intervalTime)) - 1;

                logger.Info($"Approximate {logType} Record(s) Count: {result}");
                Console.WriteLine($"Approximate {logType} Record(s) Count: {result}");
            }
            catch (Exception ex)
            {
                logger.Error(ex, $"{GetType().FullName}.{System.Reflection.MethodBase.GetCurrentMethod().Name}() - ex: {ex.Message}");
                Console.WriteLine($"{GetType().FullName}.{System.Reflection.MethodBase.GetCurrentMethod().Name}() - ex: {ex.Message}");
            }
            return result;
        }
        public Dictionary<Common.Enums.LogType, int> ApproximateRecords(List<Common.Enums.LogType> logTypes
                                                    , DateTime startDate, DateTime endDate)
        {
            Dictionary<Common.Enums.LogType, int> allLog = new Dictionary<Common.Enums.LogType, int>();
            try
            {
                // Each type triggers its own record settings read over Modbus. A type listed twice
                // just overwrites its entry, and an exception returns whatever entries were
                // already added.
                foreach (var logType in logTypes)
                    allLog[logType] = ApproximateRecords(logType, startDate, endDate);

            }
            catch (Exception ex)
            {
                logger.Error(ex, $"{GetType().FullName}.{System.Reflection.MethodBase.GetCurrentMethod().Name}() - ex: {ex.Message}");
                Console.WriteLine($"{GetType().FullName}.{System.Reflection.MethodBase.GetCurrentMethod().Name}() - ex: {ex.Message}");
            }
            return allLog;
        }
    }

}
