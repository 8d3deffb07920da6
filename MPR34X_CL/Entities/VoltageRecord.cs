/*
 * Builds a record of start and end times plus 24 readings (seven line values and a frequency, each
 * as average, maximum and minimum) from a device register buffer or from a stored row. It saves
 * the record once to the VoltageRecords SQLite table. The buffer constructor scales line readings
 * by 0.1, scales frequencies by 0.01 and drops seconds from both times. Save calls CheckIfExists
 * first and then inserts all properties except RecordIndex, gathered by reflection. Dispose only
 * flips a flag that Free tests.
 */
using ModbusFT.Common;
using SQLiteDB;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;


namespace MPR34X_CL.Entities
{
    public class VoltageRecord : IDisposable
    {
        /// <summary>
        /// Becomes true on the first Dispose(bool) call and stays true; Free throws when it is set.
        /// </summary>
        bool _isDisposed = false;

        #region PROPERTIES

        /// <summary>
        /// Internal, yet written as a column by Save, whose reflection also takes non-public
        /// properties. It is part of the duplicate lookup key.
        /// </summary>
        internal string SerialNumber { get; set; }
        public DateTime START_TIME { get; set; }
        public DateTime END_TIME { get; set; }

        public double AVG_VLN1 { get; set; }
        public double AVG_VLN2 { get; set; }
        public double AVG_VLN3 { get; set; }
        public double AVG_VLN4 { get; set; }
        public double AVG_VLL1 { get; set; }
        public double AVG_VLL2 { get; set; }
        public double AVG_VLL3 { get; set; }

        public double AVG_FREQ { get; set; }

        public double MAX_VLN1 { get; set; }
        public double MAX_VLN2 { get; set; }
        public double MAX_VLN3 { get; set; }
        public double MAX_VLN4 { get; set; }
        public double MAX_VLL1 { get; set; }
        public double MAX_VLL2 { get; set; }
        public double MAX_VLL3 { get; set; }
        public double MAX_FREQ { get; set; }


        public double MIN_VLN1 { get; set; }
        public double MIN_VLN2 { get; set; }
        public double MIN_VLN3 { get; set; }
        public double MIN_VLN4 { get; set; }
        public double MIN_VLL1 { get; set; }
        public double MIN_VLL2 { get; set; }
        public double MIN_VLL3 { get; set; }
        public double MIN_FREQ { get; set; }

        /// <summary>
        /// Only the buffer constructor sets it. Save excludes it by name, and the DataRow
        /// constructor leaves it at 0.
        /// </summary>
        internal double RecordIndex { get; set; }

        #endregion


        #region CONSTRUCTORS

        /// <summary>
        /// Reads entries 0 to 53, so the buffer must hold at least 54, or IndexOutOfRangeException
        /// is thrown. The order is end time, start time, then blocks of eight readings for average,
        /// maximum and minimum, and last the index.
        /// </summary>
        public VoltageRecord(string serialNumber, ushort[] buf)
        {
            SerialNumber = serialNumber;

            using (Decoder _decoder = new Decoder())
            {
                END_TIME = _decoder.UnixTimeStampToDateTime(_decoder.TwoUShortToUInt(buf[0], buf[1]));
                START_TIME = _decoder.UnixTimeStampToDateTime(_decoder.TwoUShortToUInt(buf[2], buf[3]));
                // Raw values are in tenths: 2301 * 0.1 gives 230.1, and rounding to one decimal
                // clears floating-point residue.
                AVG_VLN1 = Math.Round(_decoder.TwoUShortToUInt(buf[4], buf[5]) * 0.1, 1);
                AVG_VLN2 = Math.Round(_decoder.TwoUShortToUInt(buf[6], buf[7]) * 0.1, 1);
                AVG_VLN3 = Math.Round(_decoder.TwoUShortToUInt(buf[8], buf[9]) * 0.1, 1);
                AVG_VLN4 = Math.Round(_decoder.TwoUShortToUInt(buf[10], buf[11]) * 0.1, 1);
                AVG_VLL1 = Math.Round(_decoder.TwoUShortToUInt(buf[12], buf[13]) * 0.1, 1);
                AVG_VLL2 = Math.Round(_decoder.TwoUShortToUInt(buf[14], buf[15]) * 0.1, 1);
                AVG_VLL3 = Math.Round(_decoder.TwoUShortToUInt(buf[16], buf[17]) * 0.1, 1);
                // Frequency uses hundredths instead, so raw 5002 * 0.01 gives 50.02, rounded to
                // two decimals.
                AVG_FREQ = Math.Round(_decoder.TwoUShortToUInt(buf[18], buf[19]) * 0.01, 2);

                MAX_VLN1 = Math.Round(_decoder.TwoUShortToUInt(buf[20], buf[21]) * 0.1, 1);
                MAX_VLN2 = Math.Round(_decoder.TwoUShortToUInt(buf[22], buf[23]) * 0.1, 1);
                MAX_VLN3 = Math.Round(_decoder.TwoUShortToUInt(buf[24], buf[25]) * 0.1, 1);
                MAX_VLN4 = Math.Round(_decoder.TwoUShortToUInt(buf[26], buf[27]) * 0.1, 1);
                MAX_VLL1 = Math.Round(_decoder.TwoUShortToUInt(buf[28], buf[29]) * 0.1, 1);
                MAX_VLL2 = Math.Round(_decoder.TwoUShortToUInt(buf[30], buf[31]) * 0.1, 1);
                MAX_VLL3 = Math.Round(_decoder.TwoUShortToUInt(buf[32], buf[33]) * 0.1, 1);
                MAX_FREQ = Math.Round(_decoder.TwoUShortToUInt(buf[34], buf[35]) * 0.01, 2);

                MIN_VLN1 = Math.Round(_decoder.TwoUShortToUInt(buf[36], buf[37]) * 0.1, 1);
                MIN_VLN2 = Math.Round(_decoder.TwoUShortToUInt(buf[38], buf[39]) * 0.1, 1);
                MIN_VLN3 = Math.Round(_decoder.TwoUShortToUInt(buf[40], buf[41]) * 0.1, 1);
                MIN_VLN4 = Math.Round(_decoder.TwoUShortToUInt(buf[42], buf[43]) * 0.1, 1);
                MIN_VLL1 = Math.Round(_decoder.TwoUShortToUInt(buf[44], buf[45]) * 0.1, 1);
                MIN_VLL2 = Math.Round(_decoder.TwoUShortToUInt(buf[46], buf[47]) * 0.1, 1);
                MIN_VLL3 = Math.Round(_decoder.TwoUShortToUInt(buf[48], buf[49]) * 0.1, 1);
                MIN_FREQ = Math.Round(_decoder.TwoUShortToUInt(buf[50], buf[51]) * 0.01, 2);
                RecordIndex = _decoder.TwoUShortToUInt(buf[52], buf[53]);
            }

            // Cuts the whole seconds, so 08:30:17 becomes 08:30:00. Both the insert and the
            // exact-time duplicate lookup then work on times without device seconds.
            if (START_TIME.Second != 0) START_TIME = START_TIME.AddSeconds(-START_TIME.Second);
            if (END_TIME.Second != 0) END_TIME = END_TIME.AddSeconds(-END_TIME.Second);
        }

        public VoltageRecord(System.Data.DataRow dr)
        {
            SerialNumber = Convert.ToString(dr["SerialNumber"]);
            END_TIME = Convert.ToDateTime(dr["END_TIME"]);
            START_TIME = Convert.ToDateTime(dr["START_TIME"]);
            AVG_VLN1 = Convert.ToDouble(dr["AVG_VLN1"]);
            AVG_VLN2 = Convert.ToDouble(dr["AVG_VLN2"]);
            AVG_VLN3 = Convert.ToDouble(dr["AVG_VLN3"]);
            AVG_VLN4 = Convert.ToDouble(dr["AVG_VLN4"]);
            AVG_VLL1 = Convert.ToDouble(dr["AVG_VLL1"]);
            AVG_VLL2 = Convert.ToDouble(dr["AVG_VLL2"]);
            AVG_VLL3 = Convert.ToDouble(dr["AVG_VLL3"]);
            AVG_FREQ = Convert.ToDouble(dr["AVG_FREQ"]);
            MAX_VLN1 = Convert.ToDouble(dr["MAX_VLN1"]);
            MAX_VLN2 = Convert.ToDouble(dr["MAX_VLN2"]);
            MAX_VLN3 = Convert.ToDouble(dr["MAX_VLN3"]);
            MAX_VLN4 = Convert.ToDouble(dr["MAX_VLN4"]);
            MAX_VLL1 = Convert.ToDouble(dr["MAX_VLL1"]);
            MAX_VLL2 = Convert.ToDouble(dr["MAX_VLL2"]);
            MAX_VLL3 = Convert.ToDouble(dr["MAX_VLL3"]);
            MAX_FREQ = Convert.ToDouble(dr["MAX_FREQ"]);
            MIN_VLN1 = Convert.ToDouble(dr["MIN_VLN1"]);
            MIN_VLN2 = Convert.ToDouble(dr["MIN_VLN2"]);
            MIN_VLN3 = Convert.ToDouble(dr["MIN_VLN3"]);
            MIN_VLN4 = Convert.ToDouble(dr["MIN_VLN4"]);
            MIN_VLL1 = Convert.ToDouble(dr["MIN_VLL1"]);
            MIN_VLL2 = Convert.ToDouble(dr["MIN_VLL2"]);
            MIN_VLL3 = Convert.ToDouble(dr["MIN_VLL3"]);
            MIN_FREQ = Convert.ToDouble(dr["MIN_FREQ"]);
        }

        #endregion


        #region FUNCTIONS

        /// <summary>
        /// True only after an insert. A duplicate or an insert error gives false.
        /// </summary>
        internal bool Save()
        {
            try
            {
                // The lookup and the insert each open their own SQLiteDatabase.
                if (CheckIfExists()) return false;

                using (SQLiteDatabase _db = new SQLiteDatabase())
                {
                    Dictionary<string, object> _data = new Dictionary<string, object>();

                    // Dictionary keys are property names and must match table columns, so renaming
                    // a property changes the insert. Properties of any subclass would also be
                    // picked up through GetType().
                    foreach (PropertyInfo pi in GetType().GetProperties(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public).Where(q => q.Name != "RecordIndex"))
                        _data.Add(pi.Name, (pi.GetValue(this, null)));

                    _db.Insert("VoltageRecords", _data);
                }

                return true;
            }
            catch (Exception)
            {
                // Catches everything from reflection and Insert alike and discards the exception,
                // leaving the caller only false.
                return false;
            }

        }

        /// <summary>
        /// Errors count as not existing, so a failing lookup does not block the insert.
        /// </summary>
        bool CheckIfExists()
        {
            try
            {
                using (SQLiteDatabase _db = new SQLiteDatabase())
                {
                    // The values are bound as parameters rather than spliced into the SQL. The
                    // times go in as DateTime objects for the provider to convert.
                    var parms = new SQLiteParameter[] { new SQLiteParameter("@SerialNumber") { Value = SerialNumber }, new SQLiteParameter("@START_TIME") { Value = START_TIME }, new SQLiteParameter("@END_TIME") { Value = END_TIME } };
                    // The serial number must match exactly, not as a LIKE pattern.
                    var dt = _db.GetDataTable("select * from VoltageRecords where SerialNumber = @SerialNumber and START_TIME = @START_TIME and END_TIME = @END_TIME", parms);
                    return dt.Rows.Count > 0;
                }
            }
            catch (Exception)
            {
                return false;
            }

        }

        public override string ToString()
        {
            // The END_TIME text follows the current culture's date format.
            return "Voltage - SN: " + SerialNumber + ", END_TIME: " + END_TIME + ", AVG_VLN1: " + AVG_VLN1;
        }

        #endregion


        /// <summary>
        /// Throws ObjectDisposedException after Dispose and is a no-op before it. It frees nothing.
        /// </summary>
        internal void Free()
        {
            if (_isDisposed) throw new ObjectDisposedException("VoltageRecord");
        }

        public void Dispose()
        {
            Dispose(true);
            // Keeps the finalizer from running again after an explicit Dispose.
            GC.SuppressFinalize(this);
        }

        ~VoltageRecord()
        {
            Dispose(false);
        }

        /// <summary>
        /// Ignores its argument, since there is nothing to release on either path. Later calls find
        /// the flag already set.
        /// </summary>
        protected virtual void Dispose(bool disposedStatus)
        {
            if (!_isDisposed) _isDisposed = true;
        }

    }
}
