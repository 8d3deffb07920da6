/*
 * Wraps a stored device record and builds its logger lazily, choosing a TCP or a serial connection
 * by whether the record has a host address. Reading, stopping, status and record retrieval all go
 * through that logger, which the Log property creates on first use and then caches. Results are
 * held per log type, and power data arrives as separate min, avg and max lists that are joined by
 * start time. The operation methods catch every exception, write it to the console and return -1,
 * null, false or nothing instead. Dispose aborts and disposes the logger only if one was built.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GALTETOR.Common
{
    public class Device : IDisposable
    {
        /// <summary>
        /// Stays null when the id or name constructor throws, so Log then returns null and
        /// ConnectionType falls back to TcpIp.
        /// </summary>
        internal SQLiteDB.Entities.Device _entityItem;

        #region Getters and Setters
        public LogReaderNET.Enums.ConnectionType ConnectionType
        {
            get
            {
                if (_entityItem != null)
                {
                    // A null or empty HostIP marks a serial device. Any other value, even one that
                    // is not a valid address, selects TCP.
                    if (String.IsNullOrEmpty(_entityItem.HostIP))
                    {
                        return LogReaderNET.Enums.ConnectionType.Serial;
                    }
                    else
                    {
                        return LogReaderNET.Enums.ConnectionType.TcpIp;
                    }
                }

                return LogReaderNET.Enums.ConnectionType.TcpIp;
            }
        }

        private GALTETOR.Generic.Logger log;
        internal GALTETOR.Generic.Logger Log
        {
            get
            {
                if (log != null)
                {
                    return log;
                }
                else if (_entityItem != null)
                {
                    // Built once and then cached in log. Each .Value throws if that nullable
                    // setting is empty, so a TCP device needs TcpPort and a serial device needs
                    // ComPort, BaudRate, DataBits, StopBit and Parity.
                    return log = ConnectionType == LogReaderNET.Enums.ConnectionType.TcpIp ?
                        new GALTETOR.Generic.Logger(_entityItem.ID, _entityItem.Nad, _entityItem.HostIP, _entityItem.TcpPort.Value) :
                        new GALTETOR.Generic.Logger(_entityItem.ID, _entityItem.Nad, _entityItem.ComPort.Value, _entityItem.BaudRate.Value, _entityItem.DataBits.Value, _entityItem.StopBit.Value, _entityItem.Parity.Value);
                }

                // With no entity the logger cannot be built. Callers that dereference the result
                // then throw, and the operation methods catch that in their handlers.
                return null;
            }
            set
            {
                log = value;
            }
        }



        /// <summary>
        /// These three properties read through Log, so they may build the logger. They have no
        /// handler and throw if Log is null.
        /// </summary>
        public GALTETOR.Generic.DeviceInfo DeviceInfo { get { return Log.DeviceInformation; } }
        public GALTETOR.Generic.NetworkSettings NetworkSettings { get { return Log.NetworkSetting; } }
        public GALTETOR.Generic.RecordSettings RecordSettings { get { return Log.RecordSetting; } }
        #endregion

        public Device()
        {
            this._entityItem = new SQLiteDB.Entities.Device();
        }

        public Device(int id)
        {
            // On failure the error is written to the console and the object is still constructed,
            // with _entityItem left null.
            try
            {
                this._entityItem = new SQLiteDB.Entities.Device(id);
            }
            catch (Exception ex) { Console.WriteLine(this.GetType().FullName + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + "() - ex: " + ex.Message); }
        }

        public Device(string name)
        {
            try
            {
                this._entityItem = new SQLiteDB.Entities.Device(name);
            }
            catch (Exception ex) { Console.WriteLine(this.GetType().FullName + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + "() - ex: " + ex.Message); }
        }

        /// <summary>
        /// The serial number comes through the Log property, so a device just loaded builds its
        /// logger first.
        /// </summary>
        public bool DeleteDeviceData()
        {
            try
            {
                // One connection removes this device's rows from eight tables, matched by serial
                // number. If any delete throws, the remaining tables are skipped and false is
                // returned.
                using (SQLiteDB.Common.DBConnect dataConnection = new SQLiteDB.Common.DBConnect())
                {
                    dataConnection.DeleteDeviceDatabyTableName("GALTETOR_VoltageRecords", this.Log.SerialNumber);
                    dataConnection.DeleteDeviceDatabyTableName("GALTETOR_PowerMinRecords", this.Log.SerialNumber);
                    dataConnection.DeleteDeviceDatabyTableName("GALTETOR_PowerAvgRecords", this.Log.SerialNumber);
                    dataConnection.DeleteDeviceDatabyTableName("GALTETOR_PowerMaxRecords", this.Log.SerialNumber);
                    dataConnection.DeleteDeviceDatabyTableName("GALTETOR_CurrentRecords", this.Log.SerialNumber);
                    dataConnection.DeleteDeviceDatabyTableName("GALTETOR_THDRecords", this.Log.SerialNumber);
                    dataConnection.DeleteDeviceDatabyTableName("GALTETOR_ProfileRecords", this.Log.SerialNumber);
                    dataConnection.DeleteDeviceDatabyTableName("GALTETOR_EventRecords", this.Log.SerialNumber);
                }
                return true;
            }
            catch (Exception ex) { Console.WriteLine(this.GetType().FullName + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + "() - ex: " + ex.Message); return false; }
            finally
            {
                // Runs on success and on failure alike, aborting and disposing any built logger.
                // The log field still refers to that disposed logger afterwards.
                this.Dispose();
            }
        }

        public Int32 ApproximateRecords(Enums.LogType logType, DateTime startDate, DateTime endDate)
        {
            // Returned unchanged when the logger call throws, including when Log is null.
            Int32 recordCount = -1;

            try
            {
                recordCount = Log.ApproximateRecords(logType, startDate, endDate);
            }
            catch (Exception ex) { Console.WriteLine(this.GetType().FullName + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + "() - ex: " + ex.Message); }

            return recordCount;
        }

        public Dictionary<Enums.LogType, LogReaderNET.Enums.LogStatus> GetLogStatus()
        {
            try
            {
                Dictionary<Enums.LogType, LogReaderNET.Enums.LogStatus> statusResult = new Dictionary<Enums.LogType, LogReaderNET.Enums.LogStatus>();
                // Copies the logger's statuses into a new dictionary. Assigning through the
                // indexer overwrites a repeated key instead of throwing.
                foreach (var status in Log.LogStatuses)
                {
                    statusResult[status.Key] = status.Value;
                }

                return statusResult;
            }
            catch (Exception ex) { Console.WriteLine(this.GetType().FullName + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + "() - ex: " + ex.Message); }

            return null;
        }

        public void ReadLog(List<Enums.LogType> logTypes, DateTime startDate, DateTime endDate)
        {
            // EventRecord always passes, and the other five types pass only when their
            // RecordSettings flag is on. Any other value, such as PowerMinRecord, is dropped. For
            // example, [EventRecord, PowerRecord, THDRecord] with PowerEnable true and ThdEnable
            // false becomes [EventRecord, PowerRecord]. A null logTypes throws and is caught.
            try
            {
                //Validate LogTypes
                List<Enums.LogType> logReaderLogTypes = logTypes.Where(logType => logType == Enums.LogType.EventRecord ||
                                                                                 (logType == Enums.LogType.CurrentRecord && RecordSettings.CurrentEnable) ||
                                                                                 (logType == Enums.LogType.PowerRecord && RecordSettings.PowerEnable) ||
                                                                                 (logType == Enums.LogType.ProfileRecord && RecordSettings.ProfileEnable) ||
                                                                                 (logType == Enums.LogType.THDRecord && RecordSettings.ThdEnable) ||
                                                                                 (logType == Enums.LogType.VoltageRecord && RecordSettings.VoltageEnable)).ToList();
                
                // The filtered list is passed on even when it is empty.
                Log.ReadLog(logReaderLogTypes, startDate, endDate);
            }
            catch (Exception ex) { Console.WriteLine(this.GetType().FullName + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + "() - ex: " + ex.Message); }
        }

        public void StopLog(Enums.LogType logType)
        {
            try
            {
                Log.StopLog(logType);
            }
            catch (Exception ex) { Console.WriteLine(this.GetType().FullName + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + "() - ex: " + ex.Message); }
        }

        public List<object> GetRecords(Enums.LogType logType)
        {
            try
            {
                // Checks the cached field rather than the property, so it returns null when no
                // logger has been built yet instead of building one.
                if (this.log == null)
                {
                    return null;
                }

                if (this.Log.Results == null)
                {
                    return null;
                }

                // Power results sit under the PowerMin, PowerAvg and PowerMax keys, so PowerRecord
                // goes to the join before the single-key lookup below.
                if (logType == Enums.LogType.PowerRecord)
                {
                    return JoinPowerRecords();
                }

                if (!this.log.Results.ContainsKey(logType))
                {
                    return null;
                }

                if (this.log.Results[logType] == null)
                {
                    return null;
                }

                // A missing key, a null list and an empty list all give null. Callers therefore
                // never receive an empty list from this path.
                if (this.log.Results[logType].Count == 0)
                {
                    return null;
                }

                // Returns a new list sorted by END_TIME. The stored list is not reordered.
                return this.Log.Results.Where(q => q.Key == logType).FirstOrDefault().Value.OrderBy(q => q.END_TIME).ToList();
            }
            catch (Exception ex) { Console.WriteLine(this.GetType().FullName + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + "() - ex: " + ex.Message); return null; }
        }

        private List<object> JoinPowerRecords()
        {
            try
            {
                // All three lists must be present, otherwise there is nothing to combine.
                if (!this.Log.Results.ContainsKey(Enums.LogType.PowerMinRecord) || !this.Log.Results.ContainsKey(Enums.LogType.PowerAvgRecord) || !this.Log.Results.ContainsKey(Enums.LogType.PowerMaxRecord))
                {
                    return null;
                }

                List<dynamic> minRecords = this.Log.Results.Where(q => q.Key == Enums.LogType.PowerMinRecord).FirstOrDefault().Value.OrderBy(q => q.END_TIME).ToList();
                List<dynamic> avgRecords = this.Log.Results.Where(q => q.Key == Enums.LogType.PowerAvgRecord).FirstOrDefault().Value.OrderBy(q => q.END_TIME).ToList();
                List<dynamic> maxRecords = this.Log.Results.Where(q => q.Key == Enums.LogType.PowerMaxRecord).FirstOrDefault().Value.OrderBy(q => q.END_TIME).ToList();

                // Inner join on START_TIME: a min record is kept only when both an avg and a max
                // record share its start time. Output follows the min list's END_TIME order. For
                // example, min and avg at 10:00 and 10:15 with max only at 10:00 give one
                // PowerRecord. Duplicate start times multiply the matches.
                var joinResult = minRecords.Join(avgRecords, min => min.START_TIME, avg => avg.START_TIME, (min, avg) => new { min, avg })
                                .Join(maxRecords, o => o.min.START_TIME, max => max.START_TIME, (o, max) => new GALTETOR.Entities.PowerRecord(o.min, o.avg, max));

                // An empty join gives null, the same result GetRecords uses for no data.
                if (!joinResult.Any())
                {
                    return null;
                }

                return joinResult.ToList<object>();
            }
            catch (Exception ex) { Console.WriteLine(this.GetType().FullName + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + "() - ex: " + ex.Message); return null; }
        }

        #region IDisposable Members
        /// <summary>
        /// A guard that throws ObjectDisposedException once Dispose has run. It releases nothing
        /// itself.
        /// </summary>
        internal void Free()
        {
            if (this._isDisposed)
            {
                throw new ObjectDisposedException("Device");
            }
        }

        public void Dispose()
        {
            // The cached field: a logger that was never built, or one a first call disposed, has
            // nothing to abort or dispose.
            if (log != null && !_isDisposed)
            {
                // Operations are aborted before the logger itself is disposed.
                Log.AbortOperations();
                this.Log.Dispose();
            }
            // Only sets the disposed flag. The logger was already handled above.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The finalizer never touches the logger. It only reaches the flag-setting overload.
        /// </summary>
        ~Device()
        {
            Dispose(false);
        }

        private bool _isDisposed = false;
        /// <summary>
        /// Sets the disposed flag once and releases nothing itself. Repeated calls have no further
        /// effect.
        /// </summary>
        protected virtual void Dispose(bool disposedStatus)
        {
            if (!this._isDisposed)
            {
                this._isDisposed = true;
            }
        }
        #endregion
    }
}
