using System;
using System.Data;
using System.Linq;
using SQLiteDB;
using ModbusFT.Common;

namespace GALTETOR.Entities
{
    /// <summary>
    /// Interval record of harmonic-distortion values for one meter, each quantity held as average,
    /// maximum and minimum over START_TIME to END_TIME. Instances are built either from a raw
    /// register block or from a stored row.
    /// </summary>
    public class THDRecord : RecordBase, IDisposable
    {
        private bool _isDisposed;

        internal string SerialNumber { get; set; }

        public DateTime START_TIME { get; set; }

        public DateTime END_TIME { get; set; }

        public double AVG_THDV1 { get; set; }

        public double AVG_THDV2 { get; set; }

        public double AVG_THDV3 { get; set; }

        public double AVG_THDV4 { get; set; }

        public double AVG_THDU1 { get; set; }

        public double AVG_THDU2 { get; set; }

        public double AVG_THDU3 { get; set; }

        public double AVG_THDI1 { get; set; }

        public double AVG_THDI2 { get; set; }

        public double AVG_THDI3 { get; set; }

        public double AVG_THDIN { get; set; }

        public double AVG_THDCI1 { get; set; }

        public double AVG_THDCI2 { get; set; }

        public double AVG_THDCI3 { get; set; }

        public double MAX_THDV1 { get; set; }

        public double MAX_THDV2 { get; set; }

        public double MAX_THDV3 { get; set; }

        public double MAX_THDV4 { get; set; }

        public double MAX_THDU1 { get; set; }

        public double MAX_THDU2 { get; set; }

        public double MAX_THDU3 { get; set; }

        public double MAX_THDI1 { get; set; }

        public double MAX_THDI2 { get; set; }

        public double MAX_THDI3 { get; set; }

        public double MAX_THDIN { get; set; }

        public double MAX_THDCI1 { get; set; }

        public double MAX_THDCI2 { get; set; }

        public double MAX_THDCI3 { get; set; }

        public double MIN_THDV1 { get; set; }

        public double MIN_THDV2 { get; set; }

        public double MIN_THDV3 { get; set; }

        public double MIN_THDV4 { get; set; }

        public double MIN_THDU1 { get; set; }

        public double MIN_THDU2 { get; set; }

        public double MIN_THDU3 { get; set; }

        public double MIN_THDI1 { get; set; }

        public double MIN_THDI2 { get; set; }

        public double MIN_THDI3 { get; set; }

        public double MIN_THDIN { get; set; }

        public double MIN_THDCI1 { get; set; }

        public double MIN_THDCI2 { get; set; }
        
        public double MIN_THDCI3 { get; set; }

        /// <summary>
        /// buf must hold at least 90 registers (indices 0 to 89). A shorter array throws
        /// IndexOutOfRangeException partway through decoding. Layout is end time, start time,
        /// record index, then 42 floats of two registers each.
        /// </summary>
        public THDRecord(string serialNumber, ushort[] buf)
        {
            SerialNumber = serialNumber;

            using (Decoder d = new Decoder())
            {
                // The end time comes before the start time in the block. Timestamps and the index
                // pass the lower register first, but each float below passes the higher one first.
                // Keep these pairings when moving fields.
                END_TIME = d.UnixTimeStampToDateTime(d.TwoUShortToUInt(buf[0], buf[1]));
                START_TIME = d.UnixTimeStampToDateTime(d.TwoUShortToUInt(buf[2], buf[3]));

                RecordIndex = d.TwoUShortToUInt(buf[4], buf[5]);

                // Every THD value is rounded to one decimal, so 3.4567 becomes 3.5. Floats run
                // V1-V4, U1-U3, I1-I3, IN, CI1-CI3. That group repeats for AVG from register 6,
                // MAX from 34 and MIN from 62.
                AVG_THDV1 = Math.Round(d.TwoUShortToFloat(buf[7], buf[6]), 1);
                AVG_THDV2 = Math.Round(d.TwoUShortToFloat(buf[9], buf[8]), 1);
                AVG_THDV3 = Math.Round(d.TwoUShortToFloat(buf[11], buf[10]), 1);
                AVG_THDV4 = Math.Round(d.TwoUShortToFloat(buf[13], buf[12]), 1);

                AVG_THDU1 = Math.Round(d.TwoUShortToFloat(buf[15], buf[14]), 1);
                AVG_THDU2 = Math.Round(d.TwoUShortToFloat(buf[17], buf[16]), 1);
                AVG_THDU3 = Math.Round(d.TwoUShortToFloat(buf[19], buf[18]), 1);
                
                AVG_THDI1 = Math.Round(d.TwoUShortToFloat(buf[21], buf[20]), 1);
                AVG_THDI2 = Math.Round(d.TwoUShortToFloat(buf[23], buf[22]), 1);
                AVG_THDI3 = Math.Round(d.TwoUShortToFloat(buf[25], buf[24]), 1);
                AVG_THDIN = Math.Round(d.TwoUShortToFloat(buf[27], buf[26]), 1);

                AVG_THDCI1 = Math.Round(d.TwoUShortToFloat(buf[29], buf[28]), 1);
                AVG_THDCI2 = Math.Round(d.TwoUShortToFloat(buf[31], buf[30]), 1);
                AVG_THDCI3 = Math.Round(d.TwoUShortToFloat(buf[33], buf[32]), 1);

                MAX_THDV1 = Math.Round(d.TwoUShortToFloat(buf[35], buf[34]), 1);
                MAX_THDV2 = Math.Round(d.TwoUShortToFloat(buf[37], buf[36]), 1);
                MAX_THDV3 = Math.Round(d.TwoUShortToFloat(buf[39], buf[38]), 1);
                MAX_THDV4 = Math.Round(d.TwoUShortToFloat(buf[41], buf[40]), 1);

                MAX_THDU1 = Math.Round(d.TwoUShortToFloat(buf[43], buf[42]), 1);
                MAX_THDU2 = Math.Round(d.TwoUShortToFloat(buf[45], buf[44]), 1);
                MAX_THDU3 = Math.Round(d.TwoUShortToFloat(buf[47], buf[46]), 1);

                MAX_THDI1 = Math.Round(d.TwoUShortToFloat(buf[49], buf[48]), 1);
                MAX_THDI2 = Math.Round(d.TwoUShortToFloat(buf[51], buf[50]), 1);
                MAX_THDI3 = Math.Round(d.TwoUShortToFloat(buf[53], buf[52]), 1);
                MAX_THDIN = Math.Round(d.TwoUShortToFloat(buf[55], buf[54]), 1);

                MAX_THDCI1 = Math.Round(d.TwoUShortToFloat(buf[57], buf[56]), 1);
                MAX_THDCI2 = Math.Round(d.TwoUShortToFloat(buf[59], buf[58]), 1);
                MAX_THDCI3 = Math.Round(d.TwoUShortToFloat(buf[61], buf[60]), 1);

                MIN_THDV1 = Math.Round(d.TwoUShortToFloat(buf[63], buf[62]), 1);
                MIN_THDV2 = Math.Round(d.TwoUShortToFloat(buf[65], buf[64]), 1);
                MIN_THDV3 = Math.Round(d.TwoUShortToFloat(buf[67], buf[66]), 1);
                MIN_THDV4 = Math.Round(d.TwoUShortToFloat(buf[69], buf[68]), 1);

                MIN_THDU1 = Math.Round(d.TwoUShortToFloat(buf[71], buf[70]), 1);
                MIN_THDU2 = Math.Round(d.TwoUShortToFloat(buf[73], buf[72]), 1);
                MIN_THDU3 = Math.Round(d.TwoUShortToFloat(buf[75], buf[74]), 1);

                MIN_THDI1 = Math.Round(d.TwoUShortToFloat(buf[77], buf[76]), 1);
                MIN_THDI2 = Math.Round(d.TwoUShortToFloat(buf[79], buf[78]), 1);
                MIN_THDI3 = Math.Round(d.TwoUShortToFloat(buf[81], buf[80]), 1);
                MIN_THDIN = Math.Round(d.TwoUShortToFloat(buf[83], buf[82]), 1);

                MIN_THDCI1 = Math.Round(d.TwoUShortToFloat(buf[85], buf[84]), 1);
                MIN_THDCI2 = Math.Round(d.TwoUShortToFloat(buf[87], buf[86]), 1);
                MIN_THDCI3 = Math.Round(d.TwoUShortToFloat(buf[89], buf[88]), 1);
            }

            // Seconds are dropped so both times sit on a whole minute, so 10:15:42 becomes
            // 10:15:00. CheckIfExists compares these times for equality, so stored and new records
            // only match when both are aligned this way.
            if (START_TIME.Second != 0) START_TIME = START_TIME.AddSeconds(-START_TIME.Second);
            if (END_TIME.Second != 0) END_TIME = END_TIME.AddSeconds(-END_TIME.Second);
        }

        /// <summary>
        /// Column names must equal the property names. Values are taken as stored, without rounding
        /// or minute alignment. A DBNull in a numeric or time column makes Convert throw.
        /// </summary>
        public THDRecord(DataRow dr)
        {
            SerialNumber = Convert.ToString(dr["SerialNumber"]);
            END_TIME = Convert.ToDateTime(dr["END_TIME"]);
            START_TIME = Convert.ToDateTime(dr["START_TIME"]);

            AVG_THDV1 = Convert.ToDouble(dr["AVG_THDV1"]);
            AVG_THDV2 = Convert.ToDouble(dr["AVG_THDV2"]);
            AVG_THDV3 = Convert.ToDouble(dr["AVG_THDV3"]);
            AVG_THDV4 = Convert.ToDouble(dr["AVG_THDV4"]);

            AVG_THDU1 = Convert.ToDouble(dr["AVG_THDU1"]);
            AVG_THDU2 = Convert.ToDouble(dr["AVG_THDU2"]);
            AVG_THDU3 = Convert.ToDouble(dr["AVG_THDU3"]);

            AVG_THDI1 = Convert.ToDouble(dr["AVG_THDI1"]);
            AVG_THDI2 = Convert.ToDouble(dr["AVG_THDI2"]);
            AVG_THDI3 = Convert.ToDouble(dr["AVG_THDI3"]);
            AVG_THDIN = Convert.ToDouble(dr["AVG_THDIN"]);

            AVG_THDCI1 = Convert.ToDouble(dr["AVG_THDCI1"]);
            AVG_THDCI2 = Convert.ToDouble(dr["AVG_THDCI2"]);
            AVG_THDCI3 = Convert.ToDouble(dr["AVG_THDCI3"]);

            MAX_THDV1 = Convert.ToDouble(dr["MAX_THDV1"]);
            MAX_THDV2 = Convert.ToDouble(dr["MAX_THDV2"]);
            MAX_THDV3 = Convert.ToDouble(dr["MAX_THDV3"]);
            MAX_THDV4 = Convert.ToDouble(dr["MAX_THDV4"]);

            MAX_THDU1 = Convert.ToDouble(dr["MAX_THDU1"]);
            MAX_THDU2 = Convert.ToDouble(dr["MAX_THDU2"]);
            MAX_THDU3 = Convert.ToDouble(dr["MAX_THDU3"]);

            MAX_THDI1 = Convert.ToDouble(dr["MAX_THDI1"]);
            MAX_THDI2 = Convert.ToDouble(dr["MAX_THDI2"]);
            MAX_THDI3 = Convert.ToDouble(dr["MAX_THDI3"]);
            MAX_THDIN = Convert.ToDouble(dr["MAX_THDIN"]);

            MAX_THDCI1 = Convert.ToDouble(dr["MAX_THDCI1"]);
            MAX_THDCI2 = Convert.ToDouble(dr["MAX_THDCI2"]);
            MAX_THDCI3 = Convert.ToDouble(dr["MAX_THDCI3"]);

            MIN_THDV1 = Convert.ToDouble(dr["MIN_THDV1"]);
            MIN_THDV2 = Convert.ToDouble(dr["MIN_THDV2"]);
            MIN_THDV3 = Convert.ToDouble(dr["MIN_THDV3"]);
            MIN_THDV4 = Convert.ToDouble(dr["MIN_THDV4"]);

            MIN_THDU1 = Convert.ToDouble(dr["MIN_THDU1"]);
            MIN_THDU2 = Convert.ToDouble(dr["MIN_THDU2"]);
            MIN_THDU3 = Convert.ToDouble(dr["MIN_THDU3"]);

            MIN_THDI1 = Convert.ToDouble(dr["MIN_THDI1"]);
            MIN_THDI2 = Convert.ToDouble(dr["MIN_THDI2"]);
            MIN_THDI3 = Convert.ToDouble(dr["MIN_THDI3"]);
            MIN_THDIN = Convert.ToDouble(dr["MIN_THDIN"]);

            MIN_THDCI1 = Convert.ToDouble(dr["MIN_THDCI1"]);
            MIN_THDCI2 = Convert.ToDouble(dr["MIN_THDCI2"]);
            MIN_THDCI3 = Convert.ToDouble(dr["MIN_THDCI3"]);

            RecordIndex = Convert.ToUInt32(dr["RecordIndex"]);
        }

        /// <summary>
        /// Returns the base Save result only when no match exists. A match, a failed lookup or any
        /// exception all return false with the exception swallowed, so callers cannot tell these
        /// cases apart.
        /// </summary>
        internal bool Save()
        {
            try
            {
                if (CheckIfExists()) { return false; }
                else { return Save("GALTETOR_THDRecords"); }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The duplicate key is serial number, start time and end time. RecordIndex and the
        /// measured values are not compared.
        /// </summary>
        private bool CheckIfExists()
        {
            try
            {
                using (SQLiteDatabase db = new SQLiteDatabase())
                {
                    System.Data.SQLite.SQLiteParameter[] parameters = new System.Data.SQLite.SQLiteParameter[]
                    {
                        new System.Data.SQLite.SQLiteParameter("@SerialNumber"){Value = SerialNumber},
                        new System.Data.SQLite.SQLiteParameter("@START_TIME"){Value = START_TIME},
                        new System.Data.SQLite.SQLiteParameter("@END_TIME"){Value = END_TIME}
                    };

                    // The serial number must match exactly, not as a LIKE pattern.
                    string sql = "select * from GALTETOR_THDRecords where SerialNumber = @SerialNumber and START_TIME = @START_TIME and END_TIME = @END_TIME";

                    if (db.GetDataTable(sql, parameters).Rows.Count > 0)
                        return true;
                    else
                        return false;
                }
            }
            catch (Exception)
            {
                // Returning true on error makes Save skip the insert, so a failed lookup never
                // leads to a write.
                return true;
            }
        }

        public override string ToString()
        {
            try
            {
                return "THD - SN: " + SerialNumber + ", END_TIME: " + END_TIME + ", AVG_THDV1: " + AVG_THDV1 + " RecordIndex: " + RecordIndex;
            }
            catch (Exception ex)
            {
                // On error the message goes to the console and an empty string is returned, so
                // ToString does not throw.
                Console.WriteLine(GetType().FullName + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + "() - ex: " + ex.Message);
                return string.Empty;
            }
        }

        /// <summary>
        /// Throws ObjectDisposedException only after Dispose has run. Otherwise it has no effect.
        /// </summary>
        internal void Free()
        {
            if (_isDisposed)
                throw new ObjectDisposedException("THDRecord");
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~THDRecord()
        {
            Dispose(false);
        }

        /// <summary>
        /// No resources are held. The only effect is setting the flag, so repeated calls and the
        /// call from the finalizer behave the same.
        /// </summary>
        protected virtual void Dispose(bool disposedStatus)
        {
            if (!_isDisposed)
            {
                _isDisposed = true;
            }
        }
    }
}
