/*
 * Builds an event record either from a 26-register buffer read from a device or from a database
 * row, turns its raw codes into enum values through Converters, and stores it in the
 * GALTETOR_EventRecords table. Save first calls CheckIfExists, which matches on serial number,
 * start, end and Type, and only then inserts the record's stored properties, gathered by
 * reflection. Description and ToString render the decoded values as text. The constructors,
 * Description, Save and ToString catch exceptions and write them to the console instead of
 * throwing, so a half-filled record can come out of a failed constructor.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using System.Reflection;
using ModbusFT.Common;
using static GALTETOR.Common.Enums;
using static GALTETOR.Common.Helper;
using SQLiteDB;

namespace GALTETOR.Entities
{
    /// <summary>
    /// Disposing holds no resources here: it only sets _isDisposed, which Free checks.
    /// </summary>
    public class EventRecord : IDisposable
    {
        /// <summary>
        /// Set once by Dispose(bool) and never cleared; Free throws while it is true.
        /// </summary>
        private bool _isDisposed;

        internal string SerialNumber { get; set; }

        public DateTime START_TIME { get; set; }

        public DateTime END_TIME { get; set; }

        internal uint RecordIndex { get; set; }

        /// <summary>
        /// Rounded to one decimal when read from the buffer, forced to 0 for events that have not
        /// ended, and NaN when the database column is null.
        /// </summary>
        public double Duration { get; set; }

        #region Event intern

        /// <summary>
        /// Raw log type code; its meaning comes through LogTypeResource.
        /// </summary>
        private short LogType { get; set; }

        private short Type { get; set; }

        /// <summary>
        /// Packs two alarm source codes: LowAlarmSource reads byte 0 and HighAlarmSource reads byte
        /// 1 of its bytes.
        /// </summary>
        private uint Source { get; set; }

        private uint Param1 { get; set; }

        private uint Param2 { get; set; }

        public double HighTresValue { get; set; }

        public double LowTresValue { get; set; }

        public double MaxHighValue { get; set; }

        public double MaxLowValue { get; set; }

        /// <summary>
        /// Set only by the buffer constructor; the DataRow constructor leaves it 0 and Save leaves
        /// it out, so it is never stored.
        /// </summary>
        public uint AlarmIndex { get; set; }

        #endregion

        /// <summary>
        /// Each read creates and disposes a new Converters, and the other decoded properties do the
        /// same.
        /// </summary>
        public EventLogType LogTypeResource
        {
            get
            {
                using (Converters co = new Converters())
                    return co.EventLogType(LogType);
            }
        }

        /// <summary>
        /// The type code is decoded in the context of the log type, so the same Type value can map
        /// differently under each log type.
        /// </summary>
        public EventType TypeResource
        {
            get
            {
                using (Converters co = new Converters())
                    return co.EventType(LogTypeResource, Type);
            }
        }

        public EventSource LowAlarmSource
        {
            get
            {
                using (Converters co = new Converters())
                {
                    // BitConverter uses machine byte order, so on a little-endian machine Source
                    // 0x0203 gives bytes 03 02 00 00: low source 0x03, high source 0x02.
                    var s = BitConverter.GetBytes(Source);
                    return co.EventAlarmSource(s[0]);
                }
            }
        }

        public EventSource HighAlarmSource
        {
            get
            {
                using (Converters co = new Converters())
                {
                    var s = BitConverter.GetBytes(Source);
                    return co.EventAlarmSource(s[1]);
                }
            }
        }

        /// <summary>
        /// Decoded against both log type and event type, so a change to either changes this result.
        /// </summary>
        public EventParameter1 Parameter1
        {
            get
            {
                using (Converters co = new Converters())
                    return co.EventParameter1(LogTypeResource, TypeResource, Param1);
            }
        }

        public EventParameter2 Parameter2
        {
            get
            {
                using (Converters co = new Converters())
                    return co.EventParameter2(LogTypeResource, TypeResource, Param2);
            }
        }

        /// <summary>
        /// Builds text only for AlarmStart, AlarmEnd and EventLog; any other log type returns an
        /// empty string.
        /// </summary>
        public string Description
        {
            get
            {
                var description = string.Empty;

                try
                {
                    switch (LogTypeResource)
                    {
                        case EventLogType.AlarmStart:
                            description += "AlarmStart - Type: GALTETOR_EventType_" + TypeResource + "]";

                            // A source of 0, NULL2SOURCE or NULL3SOURCE counts as absent and adds
                            // no segment.
                            if (LowAlarmSource != 0 && LowAlarmSource != EventSource.NULL2SOURCE &&
                                LowAlarmSource != EventSource.NULL3SOURCE)
                                description += " - LowAlarmSource: GALTETOR_EventSource_" + LowAlarmSource + "]";

                            if (HighAlarmSource != 0 && HighAlarmSource != EventSource.NULL2SOURCE &&
                                HighAlarmSource != EventSource.NULL3SOURCE)
                                description += " - HighAlarmSource: GALTETOR_EventSource_" + HighAlarmSource + "]";

                            if (Parameter1 != EventParameter1.Null)
                                description += " - Parameter1: GALTETOR_EventParameter1_" + Parameter1 + "]";

                            if (Parameter2 != EventParameter2.Null)
                                description += " - Parameter2: GALTETOR_EventParameter2_" + Parameter2 + "]";

                            // Zero values are left out, so a real reading of exactly 0 is not
                            // shown.
                            if (MaxHighValue != 0)
                                description += " - HighSetValue: " + MaxHighValue;

                            if (MaxLowValue != 0)
                                description += " - MaxLowValue: " + MaxLowValue;

                            break;

                        case EventLogType.AlarmEnd:
                            description += "AlarmEnd - Type: GALTETOR_EventType_" + TypeResource + "]";

                            if (LowAlarmSource != 0 && LowAlarmSource != EventSource.NULL2SOURCE &&
                                LowAlarmSource != EventSource.NULL3SOURCE)
                                description += " - LowAlarmSource: GALTETOR_EventSource_" + LowAlarmSource + "]";

                            if (HighAlarmSource != 0 && HighAlarmSource != EventSource.NULL2SOURCE &&
                                HighAlarmSource != EventSource.NULL3SOURCE)
                                description += " - HighAlarmSource: GALTETOR_EventSource_" + HighAlarmSource + "]";

                            if (Parameter1 != EventParameter1.Null)
                                description += " - Parameter1: GALTETOR_EventParameter1_" + Parameter1 + "]";

                            if (Parameter2 != EventParameter2.Null)
                                description += " - Parameter2: GALTETOR_EventParameter2_" + Parameter2 + "]";

                            if (MaxHighValue != 0)
                                description += " - HighSetValue: " + MaxHighValue;

                            if (MaxLowValue != 0)
                                description += " - MaxLowValue: " + MaxLowValue;

                            // Only AlarmEnd reports Duration, since an alarm start has no end yet.
                            if (Duration != 0)
                                description += " - Duration: " + Duration;

                            break;

                        case EventLogType.EventLog:
                            description += "Event - Type: GALTETOR_EventType_" + TypeResource + "]";
                            break;
                    }

                }
                catch (Exception ex)
                {
                    // On an exception the text built so far is still returned.
                    Console.WriteLine(GetType().FullName + "." + MethodBase.GetCurrentMethod().Name +
                                      "() - ex: " +
                                      ex.Message);
                }

                return description;
            }
        }

        /// <summary>
        /// Expects at least 26 registers; a shorter buffer throws, the exception is caught, and
        /// every later field keeps its default. Each 32-bit value spans two registers: times and
        /// integers pass the lower index first, while floats pass the higher index first, e.g.
        /// Duration from buf[7] then buf[6].
        /// </summary>
        public EventRecord(string serialNumber, ushort[] buf)
        {
            try
            {
                SerialNumber = serialNumber;

                using (var d = new Decoder())
                {
                    END_TIME = d.UnixTimeStampToDateTime(d.TwoUShortToUInt(buf[0], buf[1]));
                    START_TIME = d.UnixTimeStampToDateTime(d.TwoUShortToUInt(buf[2], buf[3]));
                    RecordIndex = d.TwoUShortToUInt(buf[4], buf[5]);
                    Duration = Math.Round(d.TwoUShortToFloat(buf[7], buf[6]), 1);
                    LogType = (short)buf[8];
                    Type = (short)buf[9];
                    Source = d.TwoUShortToUInt(buf[10], buf[11]);
                    Param1 = d.TwoUShortToUInt(buf[12], buf[13]);
                    Param2 = d.TwoUShortToUInt(buf[14], buf[15]);
                    HighTresValue = Math.Round(d.TwoUShortToFloat(buf[17], buf[16]), 2);
                    LowTresValue = Math.Round(d.TwoUShortToFloat(buf[19], buf[18]), 2);
                    MaxHighValue = Math.Round(d.TwoUShortToFloat(buf[21], buf[20]), 3);
                    MaxLowValue = Math.Round(d.TwoUShortToFloat(buf[23], buf[22]), 3);
                    AlarmIndex = d.TwoUShortToUInt(buf[24], buf[25]);
                }


                // An end time in 1970, as from a zero timestamp, means the event has not ended, so
                // the end is set to the start and the duration to 0.
                if (END_TIME.Year == 1970)
                {
                    END_TIME = START_TIME;
                    Duration = 0;
                }

            }
            catch (Exception ex)
            {
                Console.WriteLine(GetType().FullName + "." + MethodBase.GetCurrentMethod().Name + "() - ex: " +
                                  ex.Message);
            }
        }

        /// <summary>
        /// Column names match the property names. Only Duration, HighTresValue and LowTresValue
        /// accept null, as NaN; a null in any other column throws, and the exception is caught,
        /// leaving that field and every field after it at its default.
        /// </summary>
        public EventRecord(DataRow dr)
        {
            try
            {
                SerialNumber = Convert.ToString(dr["SerialNumber"]);
                START_TIME = Convert.ToDateTime(dr["START_TIME"]);
                END_TIME = Convert.ToDateTime(dr["END_TIME"]);

                Duration = dr["Duration"] != DBNull.Value ? Convert.ToDouble(dr["Duration"]) : double.NaN;

                LogType = Convert.ToInt16(dr["LogType"]);
                Type = Convert.ToInt16(dr["Type"]);
                Source = Convert.ToUInt32(dr["Source"]);
                Param1 = Convert.ToUInt32(dr["Param1"]);
                Param2 = Convert.ToUInt32(dr["Param2"]);

                HighTresValue = dr["HighTresValue"] != DBNull.Value ? Convert.ToDouble(dr["HighTresValue"]) : double.NaN;
                LowTresValue = dr["LowTresValue"] != DBNull.Value ? Convert.ToDouble(dr["LowTresValue"]) : double.NaN;

                MaxHighValue = Convert.ToDouble(dr["MaxHighValue"]);
                MaxLowValue = Convert.ToDouble(dr["MaxLowValue"]);

                RecordIndex = Convert.ToUInt32(dr["RecordIndex"]);
            }
            catch (Exception ex)
            {
                Console.WriteLine(GetType().FullName + "." + MethodBase.GetCurrentMethod().Name + "() - ex: " +
                                  ex.Message);
            }
        }

        /// <summary>
        /// Returns true only after an insert; a duplicate, the sentinel start time or any exception
        /// gives false.
        /// </summary>
        internal bool Save()
        {
            try
            {
                // Apakah ada data 
                if (CheckIfExists())
                    return false;

                // Compared exactly, so any start time other than this one instant is saved.
                if (START_TIME == new DateTime(2106, 2, 7, 8, 28, 15)) // Maximum timestamp
                    return false;

                using (var db = new SQLiteDatabase())
                {
                    var dic = new System.Collections.Generic.Dictionary<string, object>();
                    // Takes public and non-public instance properties, so the private raw codes
                    // are stored too, while the derived enum and text properties and AlarmIndex
                    // are left out. Each property name becomes a column name, so renaming a
                    // property changes which column it writes.
                    foreach (var pr in GetType().GetProperties(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance)
                        .Where(q => q.Name != "AlarmIndex" && q.Name != "LogTypeResource" && q.Name != "TypeResource" &&
                                q.Name != "LowAlarmSource" && q.Name != "HighAlarmSource" && q.Name != "Parameter1" &&
                                q.Name != "Parameter2" && q.Name != "Description" && q.Name != "HighResource" &&
                                    q.Name != "LowResource"))
                    {
                        dic.Add(pr.Name, pr.GetValue(this, null));
                    }

                    db.Insert("GALTETOR_EventRecords", dic);
                }

                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(GetType().FullName + "." + MethodBase.GetCurrentMethod().Name + "() - ex: " +
                                  ex.Message);

                return false;
            }
        }

        /// <summary>
        /// True means the record must not be saved: a matching row exists, the query returned null,
        /// or the lookup failed.
        /// </summary>
        private bool CheckIfExists()
        {
            try
            {
                using (var db = new SQLiteDatabase())
                {
                    // Values are bound as parameters, so the serial number is never spliced into
                    // the SQL text.
                    var param = new[]
                    {
                        new SQLiteParameter("@SerialNumber") {Value = SerialNumber},
                        new SQLiteParameter("@START_TIME") {Value = START_TIME},
                        new SQLiteParameter("@END_TIME") {Value = END_TIME},
                        new SQLiteParameter("@Type") {Value = Type}
                    };

                    // The serial number must match exactly, not as a LIKE pattern.
                    var dt = db.GetDataTable("select * from GALTETOR_EventRecords where " +
                                             "SerialNumber = @SerialNumber and " +
                                             "START_TIME = @START_TIME and " +
                                             "END_TIME = @END_TIME and " +
                                             "Type = @Type", param);

                    // A null table counts as existing, so a failed query blocks the insert instead
                    // of risking a duplicate.
                    return (dt == null || dt.Rows.Count > 0);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(GetType().FullName + "." + MethodBase.GetCurrentMethod().Name + "() - ex: " +
                                  ex.Message);

                return true; // None unique
            }
        }

        public override string ToString()
        {
            try
            {
                // Shows each raw code in parentheses followed by its decoded enum.
                return "Event - Start: " + START_TIME + "\t End: " + END_TIME + "\t LogType: (" + LogType + ")" +
                       LogTypeResource + "\t Type: (" + Type + ")" + TypeResource + " RecordIndex: " + RecordIndex;
            }
            catch (Exception ex)
            {
                Console.WriteLine(GetType().FullName + "." + MethodBase.GetCurrentMethod().Name + "() - ex: " +
                                  ex.Message);

                return string.Empty;
            }
        }

        /// <summary>
        /// Does nothing on a live record and throws ObjectDisposedException once Dispose has run.
        /// </summary>
        internal void Free()
        {
            if (!_isDisposed) return;

            throw new ObjectDisposedException("EventRecord");
        }

        public void Dispose()
        {
            Dispose(true);
            // The finalizer is skipped because the flag is already set.
            GC.SuppressFinalize(this);
        }

        ~EventRecord()
        {
            // Runs only when Dispose was never called.
            Dispose(false);
        }

        protected virtual void Dispose(bool disposedStatus)
        {
            // Later calls return here, so Dispose can be called any number of times.
            if (_isDisposed) return;

            _isDisposed = true;
        }
    }
}
