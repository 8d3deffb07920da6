/*
 * Wraps a stored device record and a device logger that is built on first use, passing log reads,
 * record counts, status queries and settings lookups through to that logger. The entity loaded by
 * the constructor decides the connection type, which in turn picks the logger's constructor
 * arguments. Once built, the logger is cached and reused by every later call. Public methods catch
 * exceptions, write them to NLog and the console, and return -1, false or null instead of
 * throwing. Dispose shuts the cached logger down, and DeleteDeviceData calls Dispose itself before
 * returning.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using global::MPR34X_CL.Generic;
using static LogReaderNET.Enums;
using LOG = global::MPR34X_CL.Generic;
using NLog;
using SQLiteDB.Common;
using SQLiteDB.Entities;

namespace MPR34X_CL.Common
{
    public class Device :IDisposable
    {
        private static NLog.Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Persisted device record. It stays null if the id or name lookup threw; ConnectionType
        /// then reports TcpIp and Log returns null.
        /// </summary>
        public SQLiteDB.Entities.Device _entityItem;
        /// <summary>
        /// Cached logger, filled by the first Log read or by the setter. Dispose reads this field
        /// directly, so it only shuts down a logger that was actually built.
        /// </summary>
        private IDeviceLogger log;

        /// <summary>
        /// Set by Dispose(bool) and checked by Free.
        /// </summary>
        private bool _isDisposed;

        /// <summary>
        /// A null or empty HostIP means a serial port connection. Any host address, or a missing
        /// record, gives TcpIp.
        /// </summary>
        public ConnectionType ConnectionType
        {
            get
            {
                if (this._entityItem != null)
                {
                    if (string.IsNullOrEmpty(this._entityItem.HostIP))
                    {
                        return ConnectionType.Serial;
                    }
                    return ConnectionType.TcpIp;
                }
                return ConnectionType.TcpIp;
            }
        }

        internal IDeviceLogger Log
        {
            get
            {
                if (this.log != null)
                {
                    return this.log;
                }
                if (this._entityItem != null)
                {
                    // The TCP logger takes host and port; the serial logger takes port, baud rate,
                    // data bits, stop bit and parity. Calling .Value on an unset nullable field
                    // for the chosen connection throws InvalidOperationException.
                    return this.log = this.ConnectionType == ConnectionType.TcpIp ? new LOG.Logger(this._entityItem.ID, this._entityItem.Nad, this._entityItem.HostIP, this._entityItem.TcpPort.Value) : new LOG.Logger(this._entityItem.ID, this._entityItem.Nad, this._entityItem.ComPort.Value, this._entityItem.BaudRate.Value, this._entityItem.DataBits.Value, this._entityItem.StopBit.Value, this._entityItem.Parity.Value);
                }
                // DeviceInfo, NetworkSettings and RecordSettings read through Log without a null
                // check, so they throw NullReferenceException when there is no record.
                return null;
            }
            set
            {
                this.log = value;
            }
        }

        public DeviceInfo DeviceInfo
        {
            get
            {
                return this.Log.DeviceInformation;
            }
        }

        public NetworkSettings NetworkSettings
        {
            get
            {
                return this.Log.NetworkSetting;
            }
        }

        public RecordSettings RecordSettings
        {
            get
            {
                return this.Log.RecordSetting;
            }
        }

        /// <summary>
        /// Creates an empty entity rather than loading one, so the logger is built from whatever
        /// that entity holds.
        /// </summary>
        public Device()
        {
            this._entityItem = new SQLiteDB.Entities.Device();
        }

        /// <summary>
        /// On failure the exception is only logged, leaving _entityItem null.
        /// </summary>
        public Device(int id)
        {
            try
            {
                this._entityItem = new SQLiteDB.Entities.Device(id);
            }
            catch (Exception ex)
            {
				logger.Error(ex);
				Console.WriteLine(this.GetType().FullName + "." + MethodBase.GetCurrentMethod().Name + "() - ex: " + ex.Message);
            }
        }

        public Device(string name)
        {
            try
            {
                this._entityItem = new SQLiteDB.Entities.Device(name);
            }
            catch (Exception ex)
            {
				logger.Error(ex);
				Console.WriteLine(this.GetType().FullName + "." + MethodBase.GetCurrentMethod().Name + "() - ex: " + ex.Message);
            }
        }

        /// <summary>
        /// Uses one DBConnect to delete the device's rows from seven record tables, keyed by serial
        /// number. Returns true only if all seven calls finish; the first exception skips the
        /// remaining tables and returns false.
        /// </summary>
        public bool DeleteDeviceData()
        {
            try
            {
                using (DBConnect dbConnect = new DBConnect())
                {
                    // SerialNumber is read from the logger, so this may be the call that creates
                    // it.
                    dbConnect.DeleteDeviceDatabyTableName("VoltageRecords", this.Log.SerialNumber);
                    dbConnect.DeleteDeviceDatabyTableName("PowerRecords", this.Log.SerialNumber);
                    dbConnect.DeleteDeviceDatabyTableName("CurrentRecords", this.Log.SerialNumber);
                    dbConnect.DeleteDeviceDatabyTableName("THDRecords", this.Log.SerialNumber);
                    dbConnect.DeleteDeviceDatabyTableName("ProfileRecords", this.Log.SerialNumber);
                    dbConnect.DeleteDeviceDatabyTableName("EventRecords", this.Log.SerialNumber);
                    dbConnect.DeleteDeviceDatabyTableName("TemperatureRecords", this.Log.SerialNumber);
                }
                return true;
            }
            catch (Exception ex)
            {
				logger.Error(ex);
				Console.WriteLine(this.GetType().FullName + "." + MethodBase.GetCurrentMethod().Name + "() - ex: " + ex.Message);
                return false;
            }
            finally
            {
                // Runs after the return value is fixed, so the instance is disposed whether or not
                // the deletions succeeded.
                this.Dispose();
            }
        }

        public int ApproximateRecords(Enums.LogType logType, DateTime startDate, DateTime endDate)
        {
            // -1 tells the caller the count could not be obtained.
            int count = -1;
            try
            {
                count = this.Log.ApproximateRecords(logType, startDate, endDate);
            }
            catch (Exception ex)
            {
				logger.Error(ex);
				Console.WriteLine(this.GetType().FullName + "." + MethodBase.GetCurrentMethod().Name + "() - ex: " + ex.Message);
            }
            return count;
        }

        public Dictionary<Enums.LogType, int> ApproximateRecords(List<Enums.LogType> logTypes, DateTime startDate, DateTime endDate)
        {
            try
            {
                return this.Log.ApproximateRecords(logTypes, startDate, endDate);
            }
            catch (Exception ex)
            {
				logger.Error(ex);
				Console.WriteLine(this.GetType().FullName + "." + MethodBase.GetCurrentMethod().Name + "() - ex: " + ex.Message);
                // Returns null on failure, never a partly filled dictionary.
                return null;
            }
        }

        public Dictionary<Enums.LogType, LogStatus> GetLogStatus()
        {
            try
            {
                return this.Log.LogStatuses;
            }
            catch (Exception ex)
            {
				logger.Error(ex);
				Console.WriteLine(this.GetType().FullName + "." + MethodBase.GetCurrentMethod().Name + "() - ex: " + ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Reads only the log types the device is recording. EventRecord is always kept; every
        /// other type is kept only when its enable flag in RecordSettings is true, and types with
        /// no matching flag are dropped. Example: [VoltageRecord, THDRecord] with VoltageEnable
        /// true and ThdEnable false reads only [VoltageRecord].
        /// </summary>
        public void ReadLog(List<Enums.LogType> logTypes, DateTime startDate, DateTime endDate)
        {
            try
            {
                List<Enums.LogType> enabledLogTypes = logTypes.Where<Enums.LogType>(logType =>
                {
                    if (logType != Enums.LogType.EventRecord && (logType != Enums.LogType.CurrentRecord || !this.RecordSettings.CurrentEnable) && ((logType != Enums.LogType.PowerRecord || !this.RecordSettings.PowerEnable) && ((logType != Enums.LogType.ProfileRecord || !this.RecordSettings.ProfileEnable) && ((logType != Enums.LogType.THDRecord || !this.RecordSettings.ThdEnable) && ((logType != Enums.LogType.VoltageRecord || !this.RecordSettings.VoltageEnable) && (logType != Enums.LogType.TemperatureRecord || !this.RecordSettings.TemperatureEnable))))))
                        return false;
                    return true;
                }).ToList<Enums.LogType>();
                // Exceptions from filtering or reading are logged and swallowed, so the caller
                // gets no failure signal.
                this.Log.ReadLog(enabledLogTypes, startDate, endDate);
            }
            catch (Exception ex)
            {
				logger.Error(ex);
				Console.WriteLine(this.GetType().FullName + "." + MethodBase.GetCurrentMethod().Name + "() - ex: " + ex.Message);
            }
        }

        public void StopLog(Enums.LogType logType)
        {
            try
            {
                this.Log.StopLog(logType);
            }
            catch (Exception ex)
            {
				logger.Error(ex);
				Console.WriteLine(this.GetType().FullName + "." + MethodBase.GetCurrentMethod().Name + "() - ex: " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the stored results for the type, sorted by END_TIME. Returns null when there is
        /// no logger, no results, no entry for the type, an empty entry, or an error.
        /// </summary>
        public List<object> GetRecords(Enums.LogType logType)
        {
            try
            {
                // The first test goes through Log, which may build the logger and fill the field
                // that the later tests read directly.
                if (this.Log == null || this.Log.Results == null || (!this.log.Results.ContainsKey(logType) || this.log.Results[logType] == null) || this.log.Results[logType].Count == 0)
                    return null;
                // END_TIME is looked up at runtime through dynamic. An element without that member
                // throws, which is caught below and turns the result into null.
                if (this.Log != null)
                    return this.Log.Results.FirstOrDefault<KeyValuePair<Enums.LogType, SortedList<DateTime, object>>>(q => q.Key == logType).Value.Values.OrderBy<object, object>(q => ((dynamic)q).END_TIME).ToList<object>();
                return null;
            }
            catch (Exception ex)
            {
				logger.Error(ex);
				Console.WriteLine(this.GetType().FullName + "." + MethodBase.GetCurrentMethod().Name + "() - ex: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Throws ObjectDisposedException after disposal; otherwise does nothing.
        /// </summary>
        internal void Free()
        {
            if (this._isDisposed)
                throw new ObjectDisposedException("Device");
        }

        /// <summary>
        /// Shuts the logger down in order, aborting operations and then closing the connection
        /// before disposing it, and only then marks the object disposed.
        /// </summary>
        public void Dispose()
        {
            if (this.log != null)
            {
                this.log.AbortOperations();
                this.log.CloseConnection();
                this.log.Dispose();
            }
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The finalizer only sets the flag and never touches the logger.
        /// </summary>
        ~Device()
        {
            this.Dispose(false);
        }

        protected virtual void Dispose(bool disposedStatus)
        {
            if (this._isDisposed)
                return;
            this._isDisposed = true;
        }
    }
}
