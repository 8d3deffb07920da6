using System;
using System.Data;
using System.Linq;
using SQLiteDB;
using ModbusFT.Common;

namespace GALTETOR.Entities
{
    /// <summary>
    /// Interval record of voltage, frequency and unbalance for one meter. It uses the same
    /// construction, minute alignment and duplicate handling as THDRecord.
    /// </summary>
    public class VoltageRecord : RecordBase, IDisposable
    {
        private bool _isDisposed;
        private DataRow dr;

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

        public double AVG_UNB { get; set; }

        public double MAX_VLN1 { get; set; }

        public double MAX_VLN2 { get; set; }

        public double MAX_VLN3 { get; set; }
        
        public double MAX_VLN4 { get; set; }

        public double MAX_VLL1 { get; set; }

        public double MAX_VLL2 { get; set; }

        public double MAX_VLL3 { get; set; }

        public double MAX_FREQ { get; set; }

        public double MAX_UNB { get; set; }

        public double MIN_VLN1 { get; set; }

        public double MIN_VLN2 { get; set; }

        public double MIN_VLN3 { get; set; }
        
        public double MIN_VLN4 { get; set; }

        public double MIN_VLL1 { get; set; }

        public double MIN_VLL2 { get; set; }

        public double MIN_VLL3 { get; set; }

        public double MIN_FREQ { get; set; }

        public double MIN_UNB { get; set; }

        /// <summary>
        /// buf must hold at least 60 registers (indices 0 to 59), or IndexOutOfRangeException is
        /// thrown. After end time, start time and index come 27 floats: AVG from register 6, MAX
        /// from 24, MIN from 42.
        /// </summary>
        public VoltageRecord(string serialNumber, ushort[] buf)
        {
            SerialNumber = serialNumber;

            using (Decoder d = new Decoder())
            {
                // End time is read before start time, as in THDRecord. Floats below pass the
                // higher register first.
                END_TIME = d.UnixTimeStampToDateTime(d.TwoUShortToUInt(buf[0], buf[1]));
                START_TIME = d.UnixTimeStampToDateTime(d.TwoUShortToUInt(buf[2], buf[3]));

                RecordIndex = d.TwoUShortToUInt(buf[4], buf[5]);

                AVG_VLN1 = Math.Round(d.TwoUShortToFloat(buf[7], buf[6]), 1);
                AVG_VLN2 = Math.Round(d.TwoUShortToFloat(buf[9], buf[8]), 1);
                AVG_VLN3 = Math.Round(d.TwoUShortToFloat(buf[11], buf[10]), 1);
                AVG_VLN4 = Math.Round(d.TwoUShortToFloat(buf[13], buf[12]), 1);
                
                AVG_VLL1 = Math.Round(d.TwoUShortToFloat(buf[15], buf[14]), 1);
                AVG_VLL2 = Math.Round(d.TwoUShortToFloat(buf[17], buf[16]), 1);
                AVG_VLL3 = Math.Round(d.TwoUShortToFloat(buf[19], buf[18]), 1);
                
                // Frequency and unbalance keep two decimals, so 49.987 becomes 49.99. Voltages
                // keep one.
                AVG_FREQ = Math.Round(d.TwoUShortToFloat(buf[21], buf[20]), 2);
                
                AVG_UNB = Math.Round(d.TwoUShortToFloat(buf[23], buf[22]), 2);

                MAX_VLN1 = Math.Round(d.TwoUShortToFloat(buf[25], buf[24]), 1);
                MAX_VLN2 = Math.Round(d.TwoUShortToFloat(buf[27], buf[26]), 1);
                MAX_VLN3 = Math.Round(d.TwoUShortToFloat(buf[29], buf[28]), 1);
                MAX_VLN4 = Math.Round(d.TwoUShortToFloat(buf[31], buf[30]), 1);
                
                MAX_VLL1 = Math.Round(d.TwoUShortToFloat(buf[33], buf[32]), 1);
                MAX_VLL2 = Math.Round(d.TwoUShortToFloat(buf[35], buf[34]), 1);
                MAX_VLL3 = Math.Round(d.TwoUShortToFloat(buf[37], buf[36]), 1);

                MAX_FREQ = Math.Round(d.TwoUShortToFloat(buf[39], buf[38]), 2);
                MAX_UNB = Math.Round(d.TwoUShortToFloat(buf[41], buf[40]), 2);

                MIN_VLN1 = Math.Round(d.TwoUShortToFloat(buf[43], buf[42]), 1);
                MIN_VLN2 = Math.Round(d.TwoUShortToFloat(buf[45], buf[44]), 1);
                MIN_VLN3 = Math.Round(d.TwoUShortToFloat(buf[47], buf[46]), 1);
                MIN_VLN4 = Math.Round(d.TwoUShortToFloat(buf[49], buf[48]), 1);
                
                MIN_VLL1 = Math.Round(d.TwoUShortToFloat(buf[51], buf[50]), 1);
                MIN_VLL2 = Math.Round(d.TwoUShortToFloat(buf[53], buf[52]), 1);
                MIN_VLL3 = Math.Round(d.TwoUShortToFloat(buf[55], buf[54]), 1);

                MIN_FREQ = Math.Round(d.TwoUShortToFloat(buf[57], buf[56]), 2);
                MIN_UNB = Math.Round(d.TwoUShortToFloat(buf[59], buf[58]), 2);
            }

            // Times are cut to the whole minute, so 08:00:59 becomes 08:00:00. CheckIfExists can
            // then match records by equality.
            if (START_TIME.Second != 0) START_TIME = START_TIME.AddSeconds(-START_TIME.Second);
            if (END_TIME.Second != 0) END_TIME = END_TIME.AddSeconds(-END_TIME.Second);
        }

        /// <summary>
        /// Values are taken as stored, without rounding or minute alignment. A DBNull in a numeric
        /// or time column makes Convert throw.
        /// </summary>
        public VoltageRecord(DataRow dr)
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

            AVG_UNB = Convert.ToDouble(dr["AVG_UNB"]);

            MAX_VLN1 = Convert.ToDouble(dr["MAX_VLN1"]);
            MAX_VLN2 = Convert.ToDouble(dr["MAX_VLN2"]);
            MAX_VLN3 = Convert.ToDouble(dr["MAX_VLN3"]);
            MAX_VLN4 = Convert.ToDouble(dr["MAX_VLN4"]);

            MAX_VLL1 = Convert.ToDouble(dr["MAX_VLL1"]);
            MAX_VLL2 = Convert.ToDouble(dr["MAX_VLL2"]);
            MAX_VLL3 = Convert.ToDouble(dr["MAX_VLL3"]);

            MAX_FREQ = Convert.ToDouble(dr["MAX_FREQ"]);
            MAX_UNB = Convert.ToDouble(dr["MAX_UNB"]);

            MIN_VLN1 = Convert.ToDouble(dr["MIN_VLN1"]);
            MIN_VLN2 = Convert.ToDouble(dr["MIN_VLN2"]);
            MIN_VLN3 = Convert.ToDouble(dr["MIN_VLN3"]);
            MIN_VLN4 = Convert.ToDouble(dr["MIN_VLN4"]);

            MIN_VLL1 = Convert.ToDouble(dr["MIN_VLL1"]);
            MIN_VLL2 = Convert.ToDouble(dr["MIN_VLL2"]);
            MIN_VLL3 = Convert.ToDouble(dr["MIN_VLL3"]);

            MIN_FREQ = Convert.ToDouble(dr["MIN_FREQ"]);
            MIN_UNB = Convert.ToDouble(dr["MIN_UNB"]);

            RecordIndex = Convert.ToUInt32(dr["RecordIndex"]);
        }

        /// <summary>
        /// A match, a failed lookup or any exception all return false, and the exception is not
        /// passed on.
        /// </summary>
        internal bool Save()
        {
            try
            {
                if (CheckIfExists()) { return false; }
                else { return Save("GALTETOR_VoltageRecords"); }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Matches on serial number, start time and end time only.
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
                    string sql = "select * from GALTETOR_VoltageRecords where SerialNumber = @SerialNumber and START_TIME = @START_TIME and END_TIME = @END_TIME";

                    if (db.GetDataTable(sql, parameters).Rows.Count > 0)
                        return true;
                    else
                        return false;
                }
            }
            catch (Exception)
            {
                // Reporting a match on error keeps Save from writing when the lookup fails.
                return true;
            }
        }

        public override string ToString()
        {
            try
            {
                return "Voltage - SN: " + SerialNumber + ", END_TIME: " + END_TIME + ", AVG_VLN1: " + AVG_VLN1 + " RecordIndex: " + RecordIndex;
            }
            catch (Exception ex)
            {
                // The error is written to the console and an empty string is returned instead of
                // throwing.
                Console.WriteLine(GetType().FullName + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + "() - ex: " + ex.Message);
                return string.Empty;
            }
        }

        /// <summary>
        /// Throws only once Dispose has run.
        /// </summary>
        internal void Free()
        {
            if (_isDisposed)
                throw new ObjectDisposedException("VoltageRecord");
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~VoltageRecord()
        {
            Dispose(false);
        }

        /// <summary>
        /// Only sets the flag, so repeated calls and the finalizer call have the same effect.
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
