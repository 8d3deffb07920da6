/*
 * Holds one temperature interval record for a device serial number: a start and end time, and the
 * average, maximum and minimum of four temperature channels. The buffer constructor decodes
 * registers through ModbusFT.Common.Decoder, and the DataRow constructor reads back a
 * TemperatureRecords row. Both constructors catch any exception, log it through NLog and echo its
 * message to the console, which can leave the object partly filled. Save inserts into
 * TemperatureRecords by reflection, but only after CheckIfExists finds no row with the same serial
 * number, start time and end time.
 */
using ModbusFT.Common;
using NLog;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using System.Reflection;
using System.Text;

namespace MPR34X_CL.Entities
{
    using SQLiteDB;

    public class TemperatureRecord : IDisposable
    {
        /// <summary>
        /// Static NLog logger shared by all instances; only the two constructors use it.
        /// </summary>
        private static Logger logger = LogManager.GetCurrentClassLogger();
        private bool _isDisposed = false;
        internal string SerialNumber { get; set; }
        public DateTime START_TIME { get; set; }
        public DateTime END_TIME { get; set; }
        public double AVG_TEMP1 { get; set; }
        public double AVG_TEMP2 { get; set; }
        public double AVG_TEMP3 { get; set; }
        public double AVG_TEMP4 { get; set; }
        public double MAX_TEMP1 { get; set; }
        public double MAX_TEMP2 { get; set; }
        public double MAX_TEMP3 { get; set; }
        public double MAX_TEMP4 { get; set; }
        public double MIN_TEMP1 { get; set; }
        public double MIN_TEMP2 { get; set; }
        public double MIN_TEMP3 { get; set; }
        public double MIN_TEMP4 { get; set; }
        /// <summary>
        /// Save does not store it and a DataRow never sets it, so on that path it stays 0.
        /// </summary>
        internal double RecordIndex { get; set; }

        /// <summary>
        /// Needs at least 30 registers, but a short buffer does not throw out of the constructor:
        /// the error is logged and every property not yet assigned keeps its default. With 10
        /// registers, for example, the times and AVG_TEMP1 to AVG_TEMP3 are set, reading AVG_TEMP4
        /// fails, and the second trimming never runs.
        /// </summary>
        public TemperatureRecord(string serialNumber, ushort[] buf)
        {
            try
            {
                SerialNumber = serialNumber;
                using (ModbusFT.Common.Decoder d = new ModbusFT.Common.Decoder())
                {
                    // Here the start time is the first pair and the end time the second, the
                    // reverse of the power and profile layouts.
                    START_TIME = d.UnixTimeStampToDateTime(d.TwoUShortToUInt(buf[0], buf[1]));
                    END_TIME = d.UnixTimeStampToDateTime(d.TwoUShortToUInt(buf[2], buf[3]));
                    // Integer pairs pass the lower index first and are scaled by 0.1 with no
                    // rounding. A decoded 235 gives about 23.5, and the double may carry a tiny
                    // binary error because nothing rounds it.
                    AVG_TEMP1 = d.TwoUShortToInt(buf[4], buf[5]) * 0.1;
                    AVG_TEMP2 = d.TwoUShortToInt(buf[6], buf[7]) * 0.1;
                    AVG_TEMP3 = d.TwoUShortToInt(buf[8], buf[9]) * 0.1;
                    AVG_TEMP4 = d.TwoUShortToInt(buf[10], buf[11]) * 0.1;
                    MAX_TEMP1 = d.TwoUShortToInt(buf[12], buf[13]) * 0.1;
                    MAX_TEMP2 = d.TwoUShortToInt(buf[14], buf[15]) * 0.1;
                    MAX_TEMP3 = d.TwoUShortToInt(buf[16], buf[17]) * 0.1;
                    MAX_TEMP4 = d.TwoUShortToInt(buf[18], buf[19]) * 0.1;
                    MIN_TEMP1 = d.TwoUShortToInt(buf[20], buf[21]) * 0.1;
                    MIN_TEMP2 = d.TwoUShortToInt(buf[22], buf[23]) * 0.1;
                    MIN_TEMP3 = d.TwoUShortToInt(buf[24], buf[25]) * 0.1;
                    MIN_TEMP4 = d.TwoUShortToInt(buf[26], buf[27]) * 0.1;
                    RecordIndex = d.TwoUShortToUInt(buf[28], buf[29]);

                    // Drops the seconds, e.g. 08:00:59 becomes 08:00:00, so the exact-time
                    // duplicate check compares minute-aligned times. It runs only if every field
                    // before it decoded.
                    if (START_TIME.Second != 0)
                        START_TIME = START_TIME.AddSeconds(-START_TIME.Second);
                    if (END_TIME.Second != 0)
                        END_TIME = END_TIME.AddSeconds(-END_TIME.Second);
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                Console.WriteLine("ex: " + ex.Message);
            }
        }
        /// <summary>
        /// A missing column or a DBNull value stops the assignments at that column. The error is
        /// logged and later properties stay at their defaults, so the caller gets a half-filled
        /// record and no exception.
        /// </summary>
        public TemperatureRecord(DataRow dr)
        {
            try
            {
                SerialNumber = Convert.ToString(dr["SerialNumber"]);
                END_TIME = Convert.ToDateTime(dr["END_TIME"]);
                START_TIME = Convert.ToDateTime(dr["START_TIME"]);
                AVG_TEMP1 = Convert.ToDouble(dr["AVG_TEMP1"]);
                AVG_TEMP2 = Convert.ToDouble(dr["AVG_TEMP2"]);
                AVG_TEMP3 = Convert.ToDouble(dr["AVG_TEMP3"]);
                AVG_TEMP4 = Convert.ToDouble(dr["AVG_TEMP4"]);
                MAX_TEMP1 = Convert.ToDouble(dr["MAX_TEMP1"]);
                MAX_TEMP2 = Convert.ToDouble(dr["MAX_TEMP2"]);
                MAX_TEMP3 = Convert.ToDouble(dr["MAX_TEMP3"]);
                MAX_TEMP4 = Convert.ToDouble(dr["MAX_TEMP4"]);
                MIN_TEMP1 = Convert.ToDouble(dr["MIN_TEMP1"]);
                MIN_TEMP2 = Convert.ToDouble(dr["MIN_TEMP2"]);
                MIN_TEMP3 = Convert.ToDouble(dr["MIN_TEMP3"]);
                MIN_TEMP4 = Convert.ToDouble(dr["MIN_TEMP4"]);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                Console.WriteLine("ex: " + ex.Message);
            }
        }

        /// <summary>
        /// False means either a duplicate exists or something threw; unlike in the constructors,
        /// errors here are not logged.
        /// </summary>
        internal bool Save()
        {
            try
            {
                if (CheckIfExists())
                    return false;
                using (SQLiteDatabase db = new SQLiteDatabase())
                {
                    Dictionary<string, object> values = new Dictionary<string, object>();
                    // Includes the internal SerialNumber and skips only RecordIndex. The static
                    // logger is a field, not a property, so it is never written.
                    foreach (var p in GetType().GetProperties(
                                     BindingFlags.Instance |
                                     BindingFlags.Public |
                                     BindingFlags.NonPublic).Where(q => q.Name != "RecordIndex"))
                        values.Add(p.Name, p.GetValue(this, null));
                    db.Insert("TemperatureRecords", values);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Binds the serial number, start time and end time as query parameters on its own
        /// SQLiteDatabase instance.
        /// </summary>
        private bool CheckIfExists()
        {
            try
            {
                using (SQLiteDatabase db = new SQLiteDatabase())
                {
                    SQLiteParameter[] parameters = {
                        new SQLiteParameter("@SerialNumber") { Value = this.SerialNumber },
                        new SQLiteParameter("@START_TIME") { Value = this.START_TIME },
                        new SQLiteParameter("@END_TIME") { Value = this.END_TIME }
                    };
                    DataTable dT = db.GetDataTable("select * from TemperatureRecords where SerialNumber = @SerialNumber and START_TIME = @START_TIME and END_TIME = @END_TIME", parameters);
                    return dT.Rows.Count > 0;
                }
            }
            catch (Exception)
            {
                // Any error counts as no duplicate, so Save still tries the insert.
                return false;
            }
        }

        /// <summary>
        /// Shows only the serial number, END_TIME and AVG_TEMP1, formatted with the current
        /// culture.
        /// </summary>
        public override string ToString()
        {
            return String.Concat("Temp. - SN: ", this.SerialNumber
                , ", END_TIME: ", this.END_TIME
                , ", AVG_TEMP1: ", this.AVG_TEMP1
                );
        }

        /// <summary>
        /// Throws ObjectDisposedException after Dispose and otherwise does nothing.
        /// </summary>
        internal void Free()
        {
            if (_isDisposed)
                throw new ObjectDisposedException("TemperatureRecord");
        }
        /// <summary>
        /// Suppresses finalization after marking the object disposed.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~TemperatureRecord()
        {
            Dispose(false);
        }

        protected virtual void Dispose(bool disposedStatus)
        {
            if (!_isDisposed)
            {
                _isDisposed = true;
            }
        }
    }
}
