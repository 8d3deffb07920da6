/*
 * Holds one power interval record for a device serial number: start and end times, the average,
 * maximum and minimum P, Q1 to Q4 and S sums, and average cos-phi and PF values. One constructor
 * decodes a raw register buffer through ModbusFT.Common.Decoder. The other rebuilds a record from
 * a PowerRecords row. Save first calls CheckIfExists, which looks for a row with the same serial
 * number, start time and end time, and inserts only when none is found, building the columns by
 * reflection over the properties. The disposal members only track a flag that Free checks.
 */
using ModbusFT.Common;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Text;

namespace MPR34X_CL.Entities
{
    using SQLiteDB;
    using System.Data.SQLite;

    public class PowerRecord : IDisposable
    {
        /// <summary>
        /// Set by Dispose and checked by Free; no other state is released.
        /// </summary>
        private bool _isDisposed = false;
        /// <summary>
        /// Internal, but Save's reflection still picks it up, so it is written to the SerialNumber
        /// column and is part of the duplicate key.
        /// </summary>
        internal string SerialNumber { get; set; }
        public DateTime START_TIME { get; set; }
        public DateTime END_TIME { get; set; }
        public double AVG_PSUMIMP { get; set; }
        public double AVG_PSUMEXP { get; set; }
        public double AVG_QSUM1 { get; set; }
        public double AVG_QSUM2 { get; set; }
        public double AVG_QSUM3 { get; set; }
        public double AVG_QSUM4 { get; set; }
        public double AVG_SSUMIMP { get; set; }
        public double AVG_SSUMEXP { get; set; }
        public double AVG_COSPHI_SUMIMPL { get; set; }
        public double AVG_COSPHI_SUMIMPC { get; set; }
        public double AVG_COSPHI_SUMEXPL { get; set; }
        public double AVG_COSPHI_SUMEXPC { get; set; }
        public double AVG_PF_SUM { get; set; }
        public double MAX_PSUMIMP { get; set; }
        public double MAX_PSUMEXP { get; set; }
        public double MAX_QSUM1 { get; set; }
        public double MAX_QSUM2 { get; set; }
        public double MAX_QSUM3 { get; set; }
        public double MAX_QSUM4 { get; set; }
        public double MAX_SSUMIMP { get; set; }
        public double MAX_SSUMEXP { get; set; }
        public double MIN_PSUMIMP { get; set; }
        public double MIN_PSUMEXP { get; set; }
        public double MIN_QSUM1 { get; set; }
        public double MIN_QSUM2 { get; set; }
        public double MIN_QSUM3 { get; set; }
        public double MIN_QSUM4 { get; set; }
        public double MIN_SSUMIMP { get; set; }
        public double MIN_SSUMEXP { get; set; }
        /// <summary>
        /// Decoded from the buffer, but Save leaves it out and the DataRow constructor never sets
        /// it, so there it stays 0.
        /// </summary>
        internal double RecordIndex { get; set; }

        /// <summary>
        /// Expects at least 64 registers, buf[0..63]. Nothing here catches errors, so a shorter
        /// buffer throws IndexOutOfRangeException to the caller.
        /// </summary>
        public PowerRecord(string serialNumber, ushort[] buf)
        {
            SerialNumber = serialNumber;
            using (ModbusFT.Common.Decoder d = new ModbusFT.Common.Decoder())
            {
                END_TIME = d.UnixTimeStampToDateTime(d.TwoUShortToUInt(buf[0], buf[1])); // Olusturulma tarihi
                START_TIME = d.UnixTimeStampToDateTime(d.TwoUShortToUInt(buf[2], buf[3]));  // Calismaya basladigi tarih

                // Float pairs pass the higher index first (5, 4), while the integer and time pairs
                // pass the lower index first; keep this order per field when changing the layout.
                // Results are rounded to 2 decimals with Math.Round's default to-even rule at
                // midpoints.
                AVG_PSUMIMP = Math.Round(d.TwoUShortToFloat(buf[5], buf[4]), 2);
                AVG_PSUMEXP = Math.Round(d.TwoUShortToFloat(buf[7], buf[6]), 2);
                AVG_QSUM1 = Math.Round(d.TwoUShortToFloat(buf[9], buf[8]), 2);
                AVG_QSUM2 = Math.Round(d.TwoUShortToFloat(buf[11], buf[10]), 2);
                AVG_QSUM3 = Math.Round(d.TwoUShortToFloat(buf[13], buf[12]), 2);
                AVG_QSUM4 = Math.Round(d.TwoUShortToFloat(buf[15], buf[14]), 2);
                AVG_SSUMIMP = Math.Round(d.TwoUShortToFloat(buf[17], buf[16]), 2);
                AVG_SSUMEXP = Math.Round(d.TwoUShortToFloat(buf[19], buf[18]), 2);
                // The integer is scaled by 0.001 and then rounded to 3 decimals, so a decoded 987
                // becomes 0.987.
                AVG_COSPHI_SUMIMPL = Math.Round(d.TwoUShortToInt(buf[20], buf[21]) * 0.001, 3);
                AVG_COSPHI_SUMIMPC = Math.Round(d.TwoUShortToInt(buf[22], buf[23]) * 0.001, 3);
                AVG_COSPHI_SUMEXPL = Math.Round(d.TwoUShortToInt(buf[24], buf[25]) * 0.001, 3);
                AVG_COSPHI_SUMEXPC = Math.Round(d.TwoUShortToInt(buf[26], buf[27]) * 0.001, 3);
                AVG_PF_SUM = Math.Round(d.TwoUShortToInt(buf[28], buf[29]) * 0.001, 3);
                MAX_PSUMIMP = Math.Round(d.TwoUShortToFloat(buf[31], buf[30]), 2);
                MAX_PSUMEXP = Math.Round(d.TwoUShortToFloat(buf[33], buf[32]), 2);
                MAX_QSUM1 = Math.Round(d.TwoUShortToFloat(buf[35], buf[34]), 2);
                MAX_QSUM2 = Math.Round(d.TwoUShortToFloat(buf[37], buf[36]), 2);
                MAX_QSUM3 = Math.Round(d.TwoUShortToFloat(buf[39], buf[38]), 2);
                MAX_QSUM4 = Math.Round(d.TwoUShortToFloat(buf[41], buf[40]), 2);
                MAX_SSUMIMP = Math.Round(d.TwoUShortToFloat(buf[43], buf[42]), 2);
                MAX_SSUMEXP = Math.Round(d.TwoUShortToFloat(buf[45], buf[44]), 2);
                MIN_PSUMIMP = Math.Round(d.TwoUShortToFloat(buf[47], buf[46]), 2);
                MIN_PSUMEXP = Math.Round(d.TwoUShortToFloat(buf[49], buf[48]), 2);
                MIN_QSUM1 = Math.Round(d.TwoUShortToFloat(buf[51], buf[50]), 2);
                MIN_QSUM2 = Math.Round(d.TwoUShortToFloat(buf[53], buf[52]), 2);
                MIN_QSUM3 = Math.Round(d.TwoUShortToFloat(buf[55], buf[54]), 2);
                MIN_QSUM4 = Math.Round(d.TwoUShortToFloat(buf[57], buf[56]), 2);
                MIN_SSUMIMP = Math.Round(d.TwoUShortToFloat(buf[59], buf[58]), 2);
                MIN_SSUMEXP = Math.Round(d.TwoUShortToFloat(buf[61], buf[60]), 2);
                // Pair 62-63 is the last one read, and this value is kept in memory only.
                RecordIndex = d.TwoUShortToUInt(buf[62], buf[63]);

                // Drops the seconds so both times are minute-aligned, e.g. 10:15:37 becomes
                // 10:15:00. CheckIfExists matches START_TIME and END_TIME exactly, so this decides
                // which records count as duplicates.
                if (START_TIME.Second != 0)
                    START_TIME = START_TIME.AddSeconds(-START_TIME.Second);
                if (END_TIME.Second != 0)
                    END_TIME = END_TIME.AddSeconds(-END_TIME.Second);
            }
        }
        /// <summary>
        /// Rebuilds a record from a PowerRecords row by column name. A missing column throws
        /// ArgumentException and a DBNull value makes Convert throw InvalidCastException.
        /// RecordIndex is not read and stays 0, and values are taken as stored, with no rounding or
        /// second trimming.
        /// </summary>
        public PowerRecord(DataRow dr)
        {
            SerialNumber = Convert.ToString(dr["SerialNumber"]);
            END_TIME = Convert.ToDateTime(dr["END_TIME"]);
            START_TIME = Convert.ToDateTime(dr["START_TIME"]);
            AVG_PSUMIMP = Convert.ToDouble(dr["AVG_PSUMIMP"]);
            AVG_PSUMEXP = Convert.ToDouble(dr["AVG_PSUMEXP"]);
            AVG_QSUM1 = Convert.ToDouble(dr["AVG_QSUM1"]);
            AVG_QSUM2 = Convert.ToDouble(dr["AVG_QSUM2"]);
            AVG_QSUM3 = Convert.ToDouble(dr["AVG_QSUM3"]);
            AVG_QSUM4 = Convert.ToDouble(dr["AVG_QSUM4"]);
            AVG_SSUMIMP = Convert.ToDouble(dr["AVG_SSUMIMP"]);
            AVG_SSUMEXP = Convert.ToDouble(dr["AVG_SSUMEXP"]);
            AVG_COSPHI_SUMIMPL = Convert.ToDouble(dr["AVG_COSPHI_SUMIMPL"]);
            AVG_COSPHI_SUMIMPC = Convert.ToDouble(dr["AVG_COSPHI_SUMIMPC"]);
            AVG_COSPHI_SUMEXPL = Convert.ToDouble(dr["AVG_COSPHI_SUMEXPL"]);
            AVG_COSPHI_SUMEXPC = Convert.ToDouble(dr["AVG_COSPHI_SUMEXPC"]);
            AVG_PF_SUM = Convert.ToDouble(dr["AVG_PF_SUM"]);
            MAX_PSUMIMP = Convert.ToDouble(dr["MAX_PSUMIMP"]);
            MAX_PSUMEXP = Convert.ToDouble(dr["MAX_PSUMEXP"]);
            MAX_QSUM1 = Convert.ToDouble(dr["MAX_QSUM1"]);
            MAX_QSUM2 = Convert.ToDouble(dr["MAX_QSUM2"]);
            MAX_QSUM3 = Convert.ToDouble(dr["MAX_QSUM3"]);
            MAX_QSUM4 = Convert.ToDouble(dr["MAX_QSUM4"]);
            MAX_SSUMIMP = Convert.ToDouble(dr["MAX_SSUMIMP"]);
            MAX_SSUMEXP = Convert.ToDouble(dr["MAX_SSUMEXP"]);
            MIN_PSUMIMP = Convert.ToDouble(dr["MIN_PSUMIMP"]);
            MIN_PSUMEXP = Convert.ToDouble(dr["MIN_PSUMEXP"]);
            MIN_QSUM1 = Convert.ToDouble(dr["MIN_QSUM1"]);
            MIN_QSUM2 = Convert.ToDouble(dr["MIN_QSUM2"]);
            MIN_QSUM3 = Convert.ToDouble(dr["MIN_QSUM3"]);
            MIN_QSUM4 = Convert.ToDouble(dr["MIN_QSUM4"]);
            MIN_SSUMIMP = Convert.ToDouble(dr["MIN_SSUMIMP"]);
            MIN_SSUMEXP = Convert.ToDouble(dr["MIN_SSUMEXP"]);
        }

        /// <summary>
        /// Returns false both when a matching row already exists and when anything throws, so the
        /// result alone does not separate a duplicate from a failure. True means db.Insert returned
        /// without throwing.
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
                    // Every instance property, public or not, becomes a column named after it, so
                    // adding a property adds a column the PowerRecords table must have. Fields
                    // such as _isDisposed are not properties and are never written.
                    foreach (var p in GetType().GetProperties(
                                     BindingFlags.Instance |
                                     BindingFlags.Public |
                                     BindingFlags.NonPublic).Where(q => q.Name != "RecordIndex"))
                        values.Add(p.Name, p.GetValue(this, null));
                    db.Insert("PowerRecords", values);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Opens its own SQLiteDatabase, separate from the one Save uses for the insert, and runs a
        /// parameterised query keyed on serial number, start time and end time.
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
                    // The serial number must match exactly, not as a LIKE pattern.
                    DataTable dT = db.GetDataTable("select * from PowerRecords where SerialNumber = @SerialNumber and START_TIME = @START_TIME and END_TIME = @END_TIME", parameters);
                    // Any matching row, even one whose measured values differ, makes Save skip the
                    // insert.
                    return dT.Rows.Count > 0;
                }
            }
            catch (Exception)
            {
                // Any error counts as no existing row, so Save still tries the insert.
                return false;
            }
        }

        /// <summary>
        /// Shows only the serial number, END_TIME and AVG_PSUMIMP; the date and number are
        /// formatted with the current culture.
        /// </summary>
        public override string ToString()
        {
            return String.Concat("Power - SN: ", this.SerialNumber
                , ", END_TIME: ", this.END_TIME
                , ", AVG_PSUMIMP: ", this.AVG_PSUMIMP
                );
        }

        /// <summary>
        /// Throws ObjectDisposedException once Dispose has run and otherwise does nothing.
        /// </summary>
        internal void Free()
        {
            if (_isDisposed)
                throw new ObjectDisposedException("PowerRecord");
        }
        /// <summary>
        /// Marks the object disposed and suppresses finalization, so ~PowerRecord does not run for
        /// an object already disposed.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~PowerRecord()
        {
            Dispose(false);
        }

        /// <summary>
        /// Flips _isDisposed only on the first call; later calls, and the finalizer path with
        /// false, change nothing else.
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
