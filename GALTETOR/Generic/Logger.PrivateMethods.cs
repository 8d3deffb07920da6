/*
 * Reads log records from a Modbus device, turns each register block into a typed record object and
 * saves those whose start and end times fall before the year 2100. It also disposes the Modbus
 * link, maps each log type to its configured record interval, counts stored records whose interval
 * covers a moment, packs a dotted version string into one integer and draws the console key menu.
 * These members share the instance fields _abortFlag, modbus, SerialNumber, Results,
 * RecordSetting, _isDisposed and _isAutoRead. Most helpers catch every exception, write the
 * message to the console and return a neutral value such as null, 0, -1 or a zero TimeSpan.
 */
using System;
using System.Linq;
using System.Reflection;
using ModbusFT;
using GALTETOR.Common;
using GALTETOR.Entities;
using static GALTETOR.Common.Enums;

namespace GALTETOR.Generic
{
    public partial class Logger : IDisposable
    {
        #region private method

        /// <summary>
        /// Returns the record read for logType, or null when the type has no mapping, _abortFlag is
        /// set before a read succeeds, or any step throws.
        /// </summary>
        private object GetRecordFromDevice(LogType logType)
        {
            try
            {
                // The read is retried without delay until it succeeds, so only _abortFlag or an
                // exception ends a device that keeps failing.
                while (!_abortFlag)
                {
                    ushort registerAddress;
                    ushort[] buffer;
                    // Each log type has a fixed start register and word count; the buffer length
                    // is the count sent to the device, so both must change together.
                    switch (logType)
                    {
                        case LogType.VoltageRecord:
                            registerAddress = 0x3101;
                            buffer = new ushort[60];
                            break;
                        case LogType.PowerMinRecord:
                            registerAddress = 0x3301;
                            buffer = new ushort[86];
                            break;
                        case LogType.PowerAvgRecord:
                            registerAddress = 0x3201;
                            buffer = new ushort[86];
                            break;
                        case LogType.PowerMaxRecord:
                            registerAddress = 0x3281;
                            buffer = new ushort[86];
                            break;
                        case LogType.CurrentRecord:
                            registerAddress = 0x3181;
                            buffer = new ushort[48];
                            break;
                        case LogType.THDRecord:
                            registerAddress = 0x3381;
                            buffer = new ushort[90];
                            break;
                        case LogType.ProfileRecord:
                            registerAddress = 0x3041;
                            buffer = new ushort[26];
                            break;
                        case LogType.EventRecord:
                            registerAddress = 0x3B01;
                            buffer = new ushort[26];
                            break;
                        default:
                            return null;
                    }

                    // A zero result is taken as success; any other value starts the loop again
                    // with a fresh buffer.
                    if (modbus.ReadMultipleRegisters(registerAddress, buffer, (ushort)buffer.Length) == 0)
                    {
                        // The result is dynamic so END_TIME, START_TIME and Save() are bound at
                        // run time on whichever record class was built.
                        dynamic record = SetModbus2Class(logType, buffer);
                        Console.WriteLine(record.ToString());
                        
                        // Both times must be before 1 January 2100 for Save() to run; a record
                        // that fails this check is still returned, just not saved.
                        if (record.END_TIME < new DateTime(2100, 1, 1) && record.START_TIME < new DateTime(2100, 1, 1))
                        {
                            record.Save();
                        }

                        return record;
                    }
                }

                return null;
            }
            catch (Exception ex)
            {
                Console.WriteLine(GetType().FullName + "." + MethodBase.GetCurrentMethod().Name + "() - ex: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Wraps the buffer in the record class for logType, tagged with SerialNumber; an unlisted
        /// type or a throwing constructor yields null.
        /// </summary>
        private object SetModbus2Class(LogType logType, ushort[] buffer)
        {
            try
            {
                switch (logType)
                {
                    case LogType.VoltageRecord:
                        return new VoltageRecord(SerialNumber, buffer);
                    case LogType.PowerMinRecord:
                        return new PowerMINRecord(SerialNumber, buffer);
                    case LogType.PowerAvgRecord:
                        return new PowerAVGRecord(SerialNumber, buffer);
                    case LogType.PowerMaxRecord:
                        return new PowerMAXRecord(SerialNumber, buffer);
                    case LogType.CurrentRecord:
                        return new CurrentRecord(SerialNumber, buffer);
                    case LogType.THDRecord:
                        return new THDRecord(SerialNumber, buffer);
                    case LogType.ProfileRecord:
                        return new ProfileRecord(SerialNumber, buffer);
                    case LogType.EventRecord:
                        return new EventRecord(SerialNumber, buffer);
                    default:
                        return null;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(GetType().FullName + "." + MethodBase.GetCurrentMethod().Name + "() - ex: " + ex.Message);
                return null;
            }
        }
        #endregion

        #region IDisposable Members
        /// <summary>
        /// Throws ObjectDisposedException once Dispose has run and does nothing otherwise.
        /// </summary>
        internal void Free() 
        { 
            if( _isDisposed ) throw new ObjectDisposedException("Logger");
        }
        public void Dispose()
        {
            // The Modbus link is disposed here rather than in Dispose(bool), so the finalizer path
            // never touches it.
            if (modbus != null) modbus.Dispose();

            Dispose(true);
            GC.SuppressFinalize(this);
        }
        ~Logger()
        {
            Dispose(false);
        }
        /// <summary>
        /// Only sets _isDisposed, on its first call; disposedStatus is not read.
        /// </summary>
        protected virtual void Dispose(bool disposedStatus)
        {
            if (!_isDisposed)
            {
                _isDisposed = true;
            }
        }
        #endregion

        /// <summary>
        /// The three power log types share PowerRecordTime; EventRecord, any unlisted type or an
        /// exception give a zero TimeSpan.
        /// </summary>
        private TimeSpan GetRecordTimebyLogType(LogType logType)
        {
            try
            {
                switch (logType)
                {
                    case LogType.VoltageRecord:
                        return RecordSetting.VoltageRecordTime;
                    case LogType.PowerMinRecord:
                    case LogType.PowerAvgRecord:
                    case LogType.PowerMaxRecord:
                        return RecordSetting.PowerRecordTime;
                    case LogType.CurrentRecord:
                        return RecordSetting.CurrentRecordTime;
                    case LogType.THDRecord:
                        return RecordSetting.ThdRecordTime;
                    case LogType.ProfileRecord:
                        return RecordSetting.ProfileRecordTime;
                    case LogType.EventRecord:
                        return new TimeSpan();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(GetType().FullName + "." + MethodBase.GetCurrentMethod().Name + "() - ex: " + ex.Message);
            }

            return new TimeSpan();
        }

        /// <summary>
        /// Counts records of logType whose interval, ending at END_TIME and VoltageRecordTime long
        /// for every log type, contains dt. With a 10-minute interval and END_TIME 12:10, dt 12:05
        /// or 12:10 counts, while dt 12:00 does not, because the start is exclusive. Any exception
        /// gives 0.
        /// </summary>
        private int GetPossibleRecordCountFromList(LogType logType, DateTime dt)
        {
            try
            {
                return Results[logType].Count(q => q.END_TIME.Subtract(RecordSetting.VoltageRecordTime) < dt && dt <= q.END_TIME);
            }
            catch (Exception ex)
            {
                Console.WriteLine(GetType().FullName + "." + MethodBase.GetCurrentMethod().Name + "() - ex: " + ex.Message);
                return 0;
            }
                
        }

        /// <summary>
        /// Packs "major.minor.patch" as major*10000 + minor*100 + patch, so "2.5.13" gives 20513;
        /// parts after the third are ignored.
        /// </summary>
        private int VersionConverter(string version)
        {
            try
            {
                // Parts of 100 or more spill into the next place, so "1.0.100" and "1.1.0" both
                // give 10100; fewer than three parts or a non-numeric part gives -1.
                return Convert.ToInt32(version.Split('.')[2]) + Convert.ToInt32(version.Split('.')[1]) * 100 + Convert.ToInt32(version.Split('.')[0]) * 10000;
            }
            catch (Exception ex)
            {
                Console.WriteLine(GetType().FullName + "." + MethodBase.GetCurrentMethod().Name + "() - ex: " + ex.Message);
                return -1;
            }
        }

        /// <summary>
        /// Clears the console and prints the key menu, including the current _isAutoRead value next
        /// to the AutoRead entry.
        /// </summary>
        private void SetScreen()
        {
            Console.Clear();
            Console.WriteLine("Press (D) to Device Info..");
            Console.WriteLine("Press (A) to Enable/Disable AutoRead ({0})..", _isAutoRead);
            Console.WriteLine();
            Console.WriteLine("Press (1) to Record Settings..");
            Console.WriteLine("Press (2) to Record Indexes..");
            Console.WriteLine("Press (3) to Reset Record Indexes..");
            Console.WriteLine("Press (4) to Reset Record Lists..");
            Console.WriteLine();
            Console.WriteLine("/************  SHADOW LOG ************/");
            Console.WriteLine("Press (V) to Initiate Voltage Log..");
            Console.WriteLine("Press (P) to Initiate Power Log..");
            Console.WriteLine("Press (I) to Initiate Current Log..");
            Console.WriteLine("Press (T) to Initiate THD Log..");
            Console.WriteLine("Press (R) to Initiate Profile Log..");
            Console.WriteLine("Press (E) to Initiate Temperature Log..");
            Console.WriteLine("/************************************/");
            Console.WriteLine();
            Console.WriteLine("Press (Q) to Abort Current LogType..");
            Console.WriteLine("Press (C) to Clear Screen..");
            Console.WriteLine("Press (ESCape) to Exit..");
            Console.WriteLine();
        }
    }
}
