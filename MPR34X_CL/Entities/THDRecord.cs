/*
 * Turns one block of device registers, or one stored data row, into a record with start and end
 * times and 27 average, maximum and minimum readings, and writes it at most once to the THDRecords
 * SQLite table. The buffer constructor decodes register pairs with Decoder, scales each reading by
 * 0.1 and cuts the seconds from both times. The DataRow constructor reads the same columns back.
 * Save first calls CheckIfExists on serial number and both times, then inserts every property
 * except RecordIndex, found by reflection. Dispose only sets a flag, which Free checks.
 */
using ModbusFT.Common;
using SQLiteDB;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;


namespace MPR34X_CL.Entities
{
    public class THDRecord : IDisposable
    {
        /// <summary>
        /// Set by Dispose(bool) and never cleared again; Free reads it to throw after disposal.
        /// </summary>
        bool _isDisposed = false;

        #region PROPERTIES

        /// <summary>
        /// Internal, but Save still writes it because its reflection includes non-public
        /// properties. It is also part of the duplicate key in CheckIfExists.
        /// </summary>
        internal string SerialNumber { get; set; }
        public DateTime START_TIME { get; set; }
        public DateTime END_TIME { get; set; }

        public double AVG_THDV1 { get; set; }
        public double AVG_THDV2 { get; set; }
        public double AVG_THDV3 { get; set; }

        public double AVG_THDU1 { get; set; }
        public double AVG_THDU2 { get; set; }
        public double AVG_THDU3 { get; set; }

        public double AVG_THDI1 { get; set; }
        public double AVG_THDI2 { get; set; }
        public double AVG_THDI3 { get; set; }

        public double MAX_THDV1 { get; set; }
        public double MAX_THDV2 { get; set; }
        public double MAX_THDV3 { get; set; }

        public double MAX_THDU1 { get; set; }
        public double MAX_THDU2 { get; set; }
        public double MAX_THDU3 { get; set; }

        public double MAX_THDI1 { get; set; }
        public double MAX_THDI2 { get; set; }
        public double MAX_THDI3 { get; set; }

        public double MIN_THDV1 { get; set; }
        public double MIN_THDV2 { get; set; }
        public double MIN_THDV3 { get; set; }

        public double MIN_THDU1 { get; set; }
        public double MIN_THDU2 { get; set; }
        public double MIN_THDU3 { get; set; }

        public double MIN_THDI1 { get; set; }
        public double MIN_THDI2 { get; set; }
        public double MIN_THDI3 { get; set; }

        /// <summary>
        /// Decoded from the buffer's last register pair. The DataRow constructor leaves it at 0,
        /// and Save skips it by name, so it never reaches the table.
        /// </summary>
        internal double RecordIndex { get; set; }

        #endregion


        #region CONSTRUCTORS

        /// <summary>
        /// Needs at least 60 entries, and a shorter buffer throws IndexOutOfRangeException partway
        /// through. Entries are read in pairs: end time, start time, then nine averages, nine
        /// maxima, nine minima, and finally the index.
        /// </summary>
        public THDRecord(string serialNumber, ushort[] buf)
        {
            SerialNumber = serialNumber;

            using (Decoder _decoder = new Decoder())
            {
                END_TIME = _decoder.UnixTimeStampToDateTime(_decoder.TwoUShortToUInt(buf[0], buf[1]));
                START_TIME = _decoder.UnixTimeStampToDateTime(_decoder.TwoUShortToUInt(buf[2], buf[3]));
                // Each reading arrives as a raw integer in tenths, so raw 1234 gives 1234 * 0.1 =
                // 123.4. Math.Round to one decimal removes binary floating-point residue left by
                // the multiplication.
                AVG_THDV1 = Math.Round(_decoder.TwoUShortToUInt(buf[4], buf[5]) * 0.1, 1);
                AVG_THDV2 = Math.Round(_decoder.TwoUShortToUInt(buf[6], buf[7]) * 0.1, 1);
                AVG_THDV3 = Math.Round(_decoder.TwoUShortToUInt(buf[8], buf[9]) * 0.1, 1);
                AVG_THDU1 = Math.Round(_decoder.TwoUShortToUInt(buf[10], buf[11]) * 0.1, 1);
                AVG_THDU2 = Math.Round(_decoder.TwoUShortToUInt(buf[12], buf[13]) * 0.1, 1);
                AVG_THDU3 = Math.Round(_decoder.TwoUShortToUInt(buf[14], buf[15]) * 0.1, 1);
                AVG_THDI1 = Math.Round(_decoder.TwoUShortToUInt(buf[16], buf[17]) * 0.1, 1);
                AVG_THDI2 = Math.Round(_decoder.TwoUShortToUInt(buf[18], buf[19]) * 0.1, 1);
                AVG_THDI3 = Math.Round(_decoder.TwoUShortToUInt(buf[20], buf[21]) * 0.1, 1);
                MAX_THDV1 = Math.Round(_decoder.TwoUShortToUInt(buf[22], buf[23]) * 0.1, 1);
                MAX_THDV2 = Math.Round(_decoder.TwoUShortToUInt(buf[24], buf[25]) * 0.1, 1);
                MAX_THDV3 = Math.Round(_decoder.TwoUShortToUInt(buf[26], buf[27]) * 0.1, 1);
                MAX_THDU1 = Math.Round(_decoder.TwoUShortToUInt(buf[28], buf[29]) * 0.1, 1);
                MAX_THDU2 = Math.Round(_decoder.TwoUShortToUInt(buf[30], buf[31]) * 0.1, 1);
                MAX_THDU3 = Math.Round(_decoder.TwoUShortToUInt(buf[32], buf[33]) * 0.1, 1);
                MAX_THDI1 = Math.Round(_decoder.TwoUShortToUInt(buf[34], buf[35]) * 0.1, 1);
                MAX_THDI2 = Math.Round(_decoder.TwoUShortToUInt(buf[36], buf[37]) * 0.1, 1);
                MAX_THDI3 = Math.Round(_decoder.TwoUShortToUInt(buf[38], buf[39]) * 0.1, 1);
                MIN_THDV1 = Math.Round(_decoder.TwoUShortToUInt(buf[40], buf[41]) * 0.1, 1);
                MIN_THDV2 = Math.Round(_decoder.TwoUShortToUInt(buf[42], buf[43]) * 0.1, 1);
                MIN_THDV3 = Math.Round(_decoder.TwoUShortToUInt(buf[44], buf[45]) * 0.1, 1);
                MIN_THDU1 = Math.Round(_decoder.TwoUShortToUInt(buf[46], buf[47]) * 0.1, 1);
                MIN_THDU2 = Math.Round(_decoder.TwoUShortToUInt(buf[48], buf[49]) * 0.1, 1);
                MIN_THDU3 = Math.Round(_decoder.TwoUShortToUInt(buf[50], buf[51]) * 0.1, 1);
                MIN_THDI1 = Math.Round(_decoder.TwoUShortToUInt(buf[52], buf[53]) * 0.1, 1);
                MIN_THDI2 = Math.Round(_decoder.TwoUShortToUInt(buf[54], buf[55]) * 0.1, 1);
                MIN_THDI3 = Math.Round(_decoder.TwoUShortToUInt(buf[56], buf[57]) * 0.1, 1);
                RecordIndex = _decoder.TwoUShortToUInt(buf[58], buf[59]);
            }

            // Removes the whole seconds, so 10:15:42 becomes 10:15:00. The stored times and the
            // times compared in CheckIfExists then carry no seconds from the device.
            if (START_TIME.Second != 0) START_TIME = START_TIME.AddSeconds(-START_TIME.Second);
            if (END_TIME.Second != 0) END_TIME = END_TIME.AddSeconds(-END_TIME.Second);
        }

        public THDRecord(System.Data.DataRow dr)
        {
            SerialNumber = Convert.ToString(dr["SerialNumber"]);
            END_TIME = Convert.ToDateTime(dr["END_TIME"]);
            START_TIME = Convert.ToDateTime(dr["START_TIME"]);
            AVG_THDV1 = Convert.ToDouble(dr["AVG_THDV1"]);
            AVG_THDV2 = Convert.ToDouble(dr["AVG_THDV2"]);
            AVG_THDV3 = Convert.ToDouble(dr["AVG_THDV3"]);
            AVG_THDU1 = Convert.ToDouble(dr["AVG_THDU1"]);
            AVG_THDU2 = Convert.ToDouble(dr["AVG_THDU2"]);
            AVG_THDU3 = Convert.ToDouble(dr["AVG_THDU3"]);
            AVG_THDI1 = Convert.ToDouble(dr["AVG_THDI1"]);
            AVG_THDI2 = Convert.ToDouble(dr["AVG_THDI2"]);
            AVG_THDI3 = Convert.ToDouble(dr["AVG_THDI3"]);
            MAX_THDV1 = Convert.ToDouble(dr["MAX_THDV1"]);
            MAX_THDV2 = Convert.ToDouble(dr["MAX_THDV2"]);
            MAX_THDV3 = Convert.ToDouble(dr["MAX_THDV3"]);
            MAX_THDU1 = Convert.ToDouble(dr["MAX_THDU1"]);
            MAX_THDU2 = Convert.ToDouble(dr["MAX_THDU2"]);
            MAX_THDU3 = Convert.ToDouble(dr["MAX_THDU3"]);
            MAX_THDI1 = Convert.ToDouble(dr["MAX_THDI1"]);
            MAX_THDI2 = Convert.ToDouble(dr["MAX_THDI2"]);
            MAX_THDI3 = Convert.ToDouble(dr["MAX_THDI3"]);
            MIN_THDV1 = Convert.ToDouble(dr["MIN_THDV1"]);
            MIN_THDV2 = Convert.ToDouble(dr["MIN_THDV2"]);
            MIN_THDV3 = Convert.ToDouble(dr["MIN_THDV3"]);
            MIN_THDU1 = Convert.ToDouble(dr["MIN_THDU1"]);
            MIN_THDU2 = Convert.ToDouble(dr["MIN_THDU2"]);
            MIN_THDU3 = Convert.ToDouble(dr["MIN_THDU3"]);
            MIN_THDI1 = Convert.ToDouble(dr["MIN_THDI1"]);
            MIN_THDI2 = Convert.ToDouble(dr["MIN_THDI2"]);
            MIN_THDI3 = Convert.ToDouble(dr["MIN_THDI3"]);
        }

        #endregion


        #region FUNCTIONS

        /// <summary>
        /// Returns true only when a new row was inserted. An existing row and an insert error both
        /// return false.
        /// </summary>
        internal bool Save()
        {
            try
            {
                // The lookup opens its own connection, so one save uses two connections in turn,
                // one for the check and one for the insert.
                if (CheckIfExists()) return false;

                using (SQLiteDatabase _db = new SQLiteDatabase())
                {
                    Dictionary<string, object> _data = new Dictionary<string, object>();

                    // Column names come straight from property names, so renaming or adding a
                    // property changes what Insert receives. Because GetType() is used, a
                    // subclass's properties would be collected as well. Only RecordIndex is
                    // filtered out.
                    foreach (PropertyInfo pi in GetType().GetProperties(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public).Where(q => q.Name != "RecordIndex"))
                        _data.Add(pi.Name, (pi.GetValue(this, null)));

                    _db.Insert("THDRecords", _data);
                }

                return true;
            }
            catch (Exception)
            {
                // Every exception ends here, whether from reflection or Insert, and its detail is
                // dropped. A caller sees only false.
                return false;
            }

        }

        /// <summary>
        /// Any error here returns false, so Save then still tries the insert.
        /// </summary>
        bool CheckIfExists()
        {
            try
            {
                using (SQLiteDatabase _db = new SQLiteDatabase())
                {
                    // All three values are bound as parameters, so the serial number needs no
                    // quoting. The DateTime values are handed to the provider as DateTime objects
                    // for conversion.
                    var parms = new System.Data.SQLite.SQLiteParameter[] { new System.Data.SQLite.SQLiteParameter("@SerialNumber") { Value = SerialNumber }, new System.Data.SQLite.SQLiteParameter("@START_TIME") { Value = START_TIME }, new System.Data.SQLite.SQLiteParameter("@END_TIME") { Value = END_TIME } };
                    // SerialNumber and both times must match exactly.
                    var dt = _db.GetDataTable("select * from THDRecords where SerialNumber = @SerialNumber and START_TIME = @START_TIME and END_TIME = @END_TIME", parms);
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
            // END_TIME is formatted with the current culture, so this text differs between
            // machines.
            return "THD - SN: " + SerialNumber + ", END_TIME: " + END_TIME + ", AVG_THDV1: " + AVG_THDV1;
        }

        #endregion


        /// <summary>
        /// Acts only as a guard: it throws ObjectDisposedException once Dispose has run and
        /// otherwise does nothing. It releases nothing.
        /// </summary>
        internal void Free()
        {
            if (_isDisposed) throw new ObjectDisposedException("THDRecord");
        }

        public void Dispose()
        {
            Dispose(true);
            // Skips the finalizer once disposal has run explicitly.
            GC.SuppressFinalize(this);
        }

        ~THDRecord()
        {
            Dispose(false);
        }

        /// <summary>
        /// The argument is ignored. The Dispose path and the finalizer path both just set the flag,
        /// and repeated calls leave it set.
        /// </summary>
        protected virtual void Dispose(bool disposedStatus)
        {
            if (!_isDisposed) _isDisposed = true;
        }


    }

}
