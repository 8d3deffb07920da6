/*
 * Reads one log record at a time from a device over Modbus and turns the raw register block into a
 * record object. GetRecordFromDevice picks the start register and block size for the requested log
 * type, reads through ReadMultipleRegisters and hands the buffer to SetModbus2Class. It then logs
 * the record and saves it unless the caller asked for an approximation. Register reads and writes
 * pass through one static writer lock, so only one Modbus call runs at a time across all
 * instances. Failures are logged and returned as null, -1 or a nonzero result code rather than
 * thrown.
 */
using System;
using System.Reflection;
using System.Threading;
using ModbusFT;
using NLog;
using MPR34X_CL.Common;
using MPR34X_CL.Entities;
using static MPR34X_CL.Common.Enums;

namespace MPR34X_CL.Generic
{
    public partial class Logger : IDeviceLogger, IDisposable
    {
        /// <summary>
        /// Static, so it is shared by every Logger instance. Only the writer side is taken, which
        /// makes it act as a plain exclusive lock around each Modbus call.
        /// </summary>
        private static readonly ReaderWriterLock ManagerLock = new ReaderWriterLock();
        private static readonly NLog.Logger logger = LogManager.GetCurrentClassLogger();

        #region Property methods
        /// <summary>
        /// Pairs a start time with an end time.
        /// </summary>
        private class Spans
        {
            public DateTime startTime;
            public DateTime endTime;

            public Spans(DateTime startTime, DateTime endTime)
            {
                this.startTime = startTime;
                this.endTime = endTime;
            }
        }
        #endregion Property methods

        #region Methods
        /// <summary>
        /// Returns the built record object, or null on an unknown log type, failure, abort or
        /// exception. When isApproximation is true the record is returned without being saved.
        /// </summary>
        public object GetRecordFromDevice(LogType logType, bool isApproximation)
        {
            try
            {
                // Retries the same read after a failed attempt, three tries in all. It leaves on
                // success, after the third failure or when the abort flag is set (null), or on an
                // exception (null).
                int tries = 0;
                while (!_abortFlag && tries++ < 3)
                {

                    ushort startRef;
                    ushort[] readValues;

                    // An unknown log type returns null on the first pass, before any register is
                    // read. For example, VoltageRecord reads 54 registers starting at 25001.
                    switch (logType)
                    {
                        case LogType.VoltageRecord:
                            startRef = 25001;
                            readValues = new ushort[54]; // 12+18+18+6 (54 registers[=108bytes])  
                            break;
                        case LogType.PowerRecord:
                            startRef = 26001;
                            readValues = new ushort[64]; // 12+24+24+4 (64 registers[=128bytes])
                            break;
                        case LogType.CurrentRecord:
                            startRef = 24001;
                            readValues = new ushort[30]; // 12+18 (30 registers[=60bytes]) 
                            break;
                        case LogType.THDRecord:
                            startRef = 27001;
                            readValues = new ushort[60]; // 12+18+18+12 (60 registers[=120bytes]) 
                            break;
                        case LogType.ProfileRecord:
                            startRef = 23001;
                            readValues = new ushort[28];  // 28 registers[=56bytes]
                            break;
                        case LogType.TemperatureRecord:
                            startRef = 28001;
                            readValues = new ushort[30];  // 30 registers[=60bytes]
                            break;
                        case LogType.EventRecord:
                            startRef = 8017;
                            readValues = new ushort[19];  // 19 registers[=38bytes]
                            break;
                        default:
                            return null;
                    }

                    // Uses the overload with retryCount 0, so it resets only when no handle is
                    // open; this loop does the retrying.
                    ushort rslt = ReadMultipleRegisters(startRef, readValues, (ushort)readValues.Length);
                    // A result of 0 is success; any other value is a Modbus error code, or 200 if
                    // the read threw.
                    if (rslt == 0)
                    {
                        // Dynamic binding resolves RecordIndex and Save at run time. A null result
                        // from SetModbus2Class makes the next call throw a runtime binding error,
                        // which the catch below turns into null.
                        dynamic record = SetModbus2Class(logType, readValues);

                        Logger.logger.Info(record.ToString() + "  Record Index = " + record.RecordIndex);
                        Console.WriteLine(record.ToString());

                        if (!isApproximation)
                        {
                            record.Save();
                        }

                        return record;
                    }
                    else
                    {
                        // Logs the error code and closes the connection before the loop makes its
                        // next attempt.
                        PrintModbusError(rslt);
                        CloseConnection();
                    }
                } //while (!_abortFlag)
                // Reached after three failed reads or when the abort flag is set.
                return null;
            } //try
            catch (Exception ex)
            {
                logger.Error(ex, this.GetType().FullName + "." + MethodInfo.GetCurrentMethod().Name + "() - ex: " + ex.Message);
                Console.WriteLine(this.GetType().FullName + "." + MethodInfo.GetCurrentMethod().Name + "() - ex: " + ex.Message);
                return null;
            }
       } // Methods GetRecordFromDevice()


        /// <summary>
        /// Maps each log type to its record constructor, passing SerialNumber and the raw register
        /// buffer. An unmapped type returns null, and so does an exception thrown by a constructor.
        /// </summary>
        public object SetModbus2Class(LogType logType, ushort[] buffer)
        {
            try
            {
                switch (logType)
                {
                    case LogType.VoltageRecord:
                        return new VoltageRecord(SerialNumber, buffer);
                    case LogType.PowerRecord:
                        return new PowerRecord(SerialNumber, buffer);
                    case LogType.CurrentRecord:
                        return new CurrentRecord(SerialNumber, buffer);
                    case LogType.THDRecord:
                        return new THDRecord(SerialNumber, buffer);
                    case LogType.ProfileRecord:
                        return new ProfileRecord(SerialNumber, buffer);
                    case LogType.EventRecord:
                        return new EventRecord(SerialNumber, buffer);
                    case LogType.TemperatureRecord:
                        return new TemperatureRecord(SerialNumber, buffer);
                    default:
                        return null;
                }
            } //try
            catch (Exception ex)
            {
                logger.Error(ex, this.GetType().FullName + "." + MethodInfo.GetCurrentMethod().Name + "() - ex: " + ex.Message);
                Console.WriteLine(this.GetType().FullName + "." + MethodInfo.GetCurrentMethod().Name + "() - ex: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Packs a dotted version into one comparable integer as major*10000 + minor*100 + patch.
        /// For example, "1.2.3" gives 3 + 200 + 10000 = 10203. Parts after the third are ignored.
        /// Fewer than three parts or a non-numeric part throws and returns -1.
        /// </summary>
        public int VersionConverter(string version)
        {
            try
            {
                return Convert.ToInt32(version.Split('.')[2]) + Convert.ToInt32(version.Split('.')[1]) * 100 + Convert.ToInt32(version.Split('.')[0]) * 10000;
            } //try
            catch (Exception ex)
            {
                logger.Error(ex, this.GetType().FullName + "." + MethodInfo.GetCurrentMethod().Name + "() - ex: " + ex.Message);
                Console.WriteLine(this.GetType().FullName + "." + MethodInfo.GetCurrentMethod().Name + "() - ex: " + ex.Message);
                return -1;
            }
        }

        public ushort ReadMultipleRegisters(ushort startRef, ushort[] regArr, ushort refCnt)
        {
            // Convenience overload that uses the default reset rule.
            return ReadMultipleRegisters(startRef, regArr, refCnt, 0);
        }
        public ushort ReadMultipleRegisters(ushort startRef, ushort[] regArr, ushort refCnt, int retryCount)
        {
            // Stays 200 only if an exception happens before the Modbus call assigns a result.
            // Because it is nonzero, callers treat it as a failure.
            ushort rslt = 200;

            // A timeout of -1 waits indefinitely. The finally block releases the lock even when an
            // exception is thrown.
            ManagerLock.AcquireWriterLock(-1);

            try
            {
                // With retryCount 0, this resets once when no handle is open; the callers retry.
                // With retryCount above 0, it resets exactly that many times, even if a handle is
                // already open.
                for (int i = 0; (_handle == IntPtr.Zero && retryCount == 0 && i == 0) || i < retryCount; i++)
                {
                    ResetConnection();
                }

                // The result code is returned as is. A failed read does not close the connection
                // here, so the caller must do it, as GetRecordFromDevice does.
                rslt = Modbus.ReadMultipleRegisters(_handle, _nad, startRef, regArr, refCnt);
            }
            catch (Exception ex)
            {
                logger.Error(ex, this.GetType().FullName + "." + MethodInfo.GetCurrentMethod().Name + "() - ex: " + ex.Message);
                Console.WriteLine(this.GetType().FullName + "." + MethodInfo.GetCurrentMethod().Name + "() - ex: " + ex.Message);
            }
            finally
            {
                ManagerLock.ReleaseWriterLock();
            }
            return rslt;

        }


        public ushort WriteMultipleRegisters(ushort startRef, ushort[] regArr, int refCnt)
        {
            // Convenience overload that uses the default reset rule.
            return WriteMultipleRegisters(startRef, regArr, refCnt, 0);
        }
        public ushort WriteMultipleRegisters(ushort startRef, ushort[] regArr, int refCnt, int retryCount)
        {
            ushort rslt = 200;

            ManagerLock.AcquireWriterLock(-1);

            try
            {

                // Same reset rule as the read path.
                for (int i = 0; (_handle == IntPtr.Zero && retryCount == 0 && i == 0) || i < retryCount; i++)
                {
                    ResetConnection();
                }

                rslt = Modbus.WriteMultipleRegisters(_handle, _nad, startRef, regArr, refCnt);
                // Unlike the read path, a failed write logs the error and closes the connection
                // itself before returning the code.
                if (rslt != 0)
                {
                    PrintModbusError(rslt);
                    CloseConnection();
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, this.GetType().FullName + "." + MethodInfo.GetCurrentMethod().Name + "() - ex: " + ex.Message);
                Console.WriteLine(this.GetType().FullName + "." + MethodInfo.GetCurrentMethod().Name + "() - ex: " + ex.Message);
            }
            finally
            {
                ManagerLock.ReleaseWriterLock();
            }
            return rslt;
        }


        /// <summary>
        /// Throws ObjectDisposedException once the object is disposed; otherwise it does nothing.
        /// </summary>
        public void Free()
        {
            if (_isDisposed)
            {
                throw new ObjectDisposedException("Logger");
            }
        }

        /// <summary>
        /// GC.SuppressFinalize stops the finalizer from running again for an object that was
        /// already disposed explicitly.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~Logger()
        {
            Dispose(false);
        }

        /// <summary>
        /// Only sets the disposed flag, so repeat calls do nothing. The disposedStatus argument
        /// does not change the behaviour, and nothing is released here.
        /// </summary>
        public virtual void Dispose(bool disposedStatus)
        {
            if (!_isDisposed)
            {
                _isDisposed = true;
            }
        }
        #endregion Methods
    }
}
