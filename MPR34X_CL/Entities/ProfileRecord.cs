/*
 * Holds one profile interval record for a device serial number: a start and end time, nine float
 * values and four raw 16-bit counters, PC1 to PC4. The buffer constructor decodes registers
 * through ModbusFT.Common.Decoder, and the DataRow constructor reads back a ProfileRecords row.
 * Save writes the record to ProfileRecords by reflecting over its properties, but only after
 * CheckIfExists finds no row with the same serial number, start time and end time. Both Save and
 * CheckIfExists return false on any exception.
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

    public class ProfileRecord : IDisposable
    {
        private bool _isDisposed = false;
        internal string SerialNumber { get; set; }
        public DateTime START_TIME { get; set; }
        public DateTime END_TIME { get; set; }
        public double Q14PH { get; set; }
        public double Q1QH { get; set; }
        public double Q4QH { get; set; }
        public double Q14SH { get; set; }
        public double Q23PH { get; set; }
        public double Q2QH { get; set; }
        public double Q3QH { get; set; }
        public double Q23SH { get; set; }
        public double Q14TG { get; set; }
        public ushort PC1 { get; set; }
        public ushort PC2 { get; set; }
        public ushort PC3 { get; set; }
        public ushort PC4 { get; set; }
        internal double RecordIndex { get; set; }

        /// <summary>
        /// Needs at least 28 registers, buf[0..27], and a shorter buffer throws
        /// IndexOutOfRangeException to the caller. Unlike PowerRecord and TemperatureRecord, the
        /// decoded times keep their seconds, so the duplicate check compares them to the second.
        /// </summary>
        public ProfileRecord(string serialNumber, ushort[] buf)
        {
            SerialNumber = serialNumber;
            using (ModbusFT.Common.Decoder d = new ModbusFT.Common.Decoder())
            {
                END_TIME = d.UnixTimeStampToDateTime(d.TwoUShortToUInt(buf[0], buf[1])); // Olusturulma tarihi
                START_TIME = d.UnixTimeStampToDateTime(d.TwoUShortToUInt(buf[2], buf[3]));  // Calismaya basladigi tarih
                // Each float pair passes the higher register index first, and the result is
                // rounded to 2 decimals.
                Q14PH = Math.Round(d.TwoUShortToFloat(buf[5], buf[4]), 2);
                Q1QH = Math.Round(d.TwoUShortToFloat(buf[7], buf[6]), 2);
                Q4QH = Math.Round(d.TwoUShortToFloat(buf[9], buf[8]), 2);
                Q14SH = Math.Round(d.TwoUShortToFloat(buf[11], buf[10]), 2);
                Q23PH = Math.Round(d.TwoUShortToFloat(buf[13], buf[12]), 2);
                Q2QH = Math.Round(d.TwoUShortToFloat(buf[15], buf[14]), 2);
                Q3QH = Math.Round(d.TwoUShortToFloat(buf[17], buf[16]), 2);
                Q23SH = Math.Round(d.TwoUShortToFloat(buf[19], buf[18]), 2);
                Q14TG = Math.Round(d.TwoUShortToFloat(buf[21], buf[20]), 2);
                // Copied as raw register words, with no decoding or scaling.
                PC1 = buf[22];
                PC2 = buf[23];
                PC3 = buf[24];
                PC4 = buf[25];
                // Read from pair 26-27, but Save leaves it out and a DataRow never sets it.
                RecordIndex = d.TwoUShortToUInt(buf[26], buf[27]);
            }
        }
        public ProfileRecord(DataRow dr)
        {
            SerialNumber = Convert.ToString(dr["SerialNumber"]);
            END_TIME = Convert.ToDateTime(dr["END_TIME"]);
            START_TIME = Convert.ToDateTime(dr["START_TIME"]);
            Q14PH = Convert.ToDouble(dr["Q14PH"]);
            Q1QH = Convert.ToDouble(dr["Q1QH"]);
            Q4QH = Convert.ToDouble(dr["Q4QH"]);
            Q14SH = Convert.ToDouble(dr["Q14SH"]);
            Q23PH = Convert.ToDouble(dr["Q23PH"]);
            Q2QH = Convert.ToDouble(dr["Q2QH"]);
            Q3QH = Convert.ToDouble(dr["Q3QH"]);
            Q23SH = Convert.ToDouble(dr["Q23SH"]);
            Q14TG = Convert.ToDouble(dr["Q14TG"]);
            // Convert.ToUInt16 throws OverflowException for stored values outside 0 to 65535, and
            // InvalidCastException for DBNull.
            PC1 = Convert.ToUInt16(dr["PC1"]);
            PC2 = Convert.ToUInt16(dr["PC2"]);
            PC3 = Convert.ToUInt16(dr["PC3"]);
            PC4 = Convert.ToUInt16(dr["PC4"]);
        }

        /// <summary>
        /// Returns false for a duplicate and for any exception alike, and true only after db.Insert
        /// returns.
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
                    // The internal SerialNumber is included because NonPublic is requested;
                    // RecordIndex is the only property filtered out.
                    foreach (var p in GetType().GetProperties(
                                     BindingFlags.Instance |
                                     BindingFlags.Public |
                                     BindingFlags.NonPublic).Where(q => q.Name != "RecordIndex"))
                        values.Add(p.Name, p.GetValue(this, null));
                    db.Insert("ProfileRecords", values);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Uses a SQLiteDatabase separate from the one Save inserts with, and binds the values as
        /// parameters rather than joining them into the query text.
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
                    DataTable dT = db.GetDataTable("select * from ProfileRecords where SerialNumber = @SerialNumber and START_TIME = @START_TIME and END_TIME = @END_TIME", parameters);
                    return dT.Rows.Count > 0;
                }
            }
            catch (Exception)
            {
                // Any error is treated as no duplicate, so Save still tries the insert.
                return false;
            }
        }

        /// <summary>
        /// Shows only the serial number, END_TIME and Q14PH, formatted with the current culture.
        /// </summary>
        public override string ToString()
        {
            return String.Concat("Profile - SN: ", this.SerialNumber
                , ", END_TIME: ", this.END_TIME
                , ", Q14PH: ", this.Q14PH
                );
        }

        /// <summary>
        /// Only a guard: throws ObjectDisposedException once Dispose has run.
        /// </summary>
        internal void Free()
        {
            if (_isDisposed)
                throw new ObjectDisposedException("ProfileRecord");
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~ProfileRecord()
        {
            Dispose(false);
        }

        /// <summary>
        /// Sets the flag on the first call; there is nothing else to release.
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
