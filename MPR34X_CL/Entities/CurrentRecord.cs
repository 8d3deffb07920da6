using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using static MPR34X_CL.Common.Enums;
using SQLiteDB;
using ModbusFT.Common;
using System.Data.SQLite;

namespace MPR34X_CL.Entities
{
    /// <summary>
    /// Current record
    /// </summary>
    public class CurrentRecord : IDisposable
    {
        #region [Ctor]
        /// <summary>
        /// CTOR
        /// </summary>
        public CurrentRecord(string serialNumber, UInt16[] buf)
        {
            // Expects 30 registers: END_TIME first, then START_TIME (the reverse of EventRecord),
            // then 12 current values, then the record index. There is no try/catch, so a short
            // buffer throws out of the constructor.
            this.SerialNumber = serialNumber;
            using (var dec = new ModbusFT.Common.Decoder())
            {
                // Two registers form a Unix timestamp, which Decoder converts to DateTime.
                this.END_TIME = dec.UnixTimeStampToDateTime(dec.TwoUShortToUInt(buf[0], buf[1]));
                this.START_TIME = dec.UnixTimeStampToDateTime(dec.TwoUShortToUInt(buf[2], buf[3]));
                // Currents come in thousandths, e.g. raw 12345 -> 12.345. Rounding to 3 places
                // removes floating-point residue from the * 0.001.
                this.AVG_IL1 = Math.Round(dec.TwoUShortToUInt(buf[4], buf[5]) * 0.001, 3);
                this.AVG_IL2 = Math.Round(dec.TwoUShortToUInt(buf[6], buf[7]) * 0.001, 3);
                this.AVG_IL3 = Math.Round(dec.TwoUShortToUInt(buf[8], buf[9]) * 0.001, 3);
                this.AVG_ILN = Math.Round(dec.TwoUShortToUInt(buf[10], buf[11]) * 0.001, 3);
                this.MAX_IL1 = Math.Round(dec.TwoUShortToUInt(buf[12], buf[13]) * 0.001, 3);
                this.MAX_IL2 = Math.Round(dec.TwoUShortToUInt(buf[14], buf[15]) * 0.001, 3);
                this.MAX_IL3 = Math.Round(dec.TwoUShortToUInt(buf[16], buf[17]) * 0.001, 3);
                this.MAX_ILN = Math.Round(dec.TwoUShortToUInt(buf[18], buf[19]) * 0.001, 3);
                this.MIN_IL1 = Math.Round(dec.TwoUShortToUInt(buf[20], buf[21]) * 0.001, 3);
                this.MIN_IL2 = Math.Round(dec.TwoUShortToUInt(buf[22], buf[23]) * 0.001, 3);
                this.MIN_IL3 = Math.Round(dec.TwoUShortToUInt(buf[24], buf[25]) * 0.001, 3);
                this.MIN_ILN = Math.Round(dec.TwoUShortToUInt(buf[26], buf[27]) * 0.001, 3);
                // The 32-bit index is kept in a double property. It is not stored by Save.
                this.RecordIndex = dec.TwoUShortToUInt(buf[28], buf[29]);
            }

            // Seconds are cut so both times sit on a whole minute, e.g. 10:15:42 -> 10:15:00.
            // CheckIfExists compares these exact times, so two readings that differ only in
            // seconds count as the same record.
            if (this.START_TIME.Second != 0)
                this.START_TIME = this.START_TIME.AddSeconds(-this.START_TIME.Second);
            if (this.END_TIME.Second != 0)
                this.END_TIME = this.END_TIME.AddSeconds(-this.END_TIME.Second);
        }

        /// <summary>
        /// CTOR
        /// </summary>
        public CurrentRecord(DataRow dr)
        {
            // Rebuilds a stored row. RecordIndex is not a stored column and stays 0. There is no
            // null handling: a DBNull or missing column throws out of the constructor.
            this.SerialNumber = Convert.ToString(dr["SerialNumber"]);
            this.END_TIME = Convert.ToDateTime(dr["END_TIME"]);
            this.START_TIME = Convert.ToDateTime(dr["START_TIME"]);
            this.AVG_IL1 = Convert.ToDouble(dr["AVG_IL1"]);
            this.AVG_IL2 = Convert.ToDouble(dr["AVG_IL2"]);
            this.AVG_IL3 = Convert.ToDouble(dr["AVG_IL3"]);
            this.AVG_ILN = Convert.ToDouble(dr["AVG_ILN"]);
            this.MAX_IL1 = Convert.ToDouble(dr["MAX_IL1"]);
            this.MAX_IL2 = Convert.ToDouble(dr["MAX_IL2"]);
            this.MAX_IL3 = Convert.ToDouble(dr["MAX_IL3"]);
            this.MAX_ILN = Convert.ToDouble(dr["MAX_ILN"]);
            this.MIN_IL1 = Convert.ToDouble(dr["MIN_IL1"]);
            this.MIN_IL2 = Convert.ToDouble(dr["MIN_IL2"]);
            this.MIN_IL3 = Convert.ToDouble(dr["MIN_IL3"]);
            this.MIN_ILN = Convert.ToDouble(dr["MIN_ILN"]);
        }
        #endregion

        #region [Public Properties]
        /// <summary>
        /// Serial number
        /// </summary>
        internal string SerialNumber { get; set; }

        /// <summary>
        /// Start time
        /// </summary>
        public DateTime START_TIME { get; set; }

        /// <summary>
        /// End time
        /// </summary>
        public DateTime END_TIME { get; set; }

        /// <summary>
        /// Average of L1 current
        /// </summary>
        public double AVG_IL1 { get; set; }

        /// <summary>
        /// Average of L2 current
        /// </summary>
        public double AVG_IL2 { get; set; }

        /// <summary>
        /// Average of L3 current
        /// </summary>
        public double AVG_IL3 { get; set; }

        /// <summary>
        /// Average of N current
        /// </summary>
        public double AVG_ILN { get; set; }

        /// <summary>
        /// Maximum of L1 current
        /// </summary>
        public double MAX_IL1 { get; set; }

        /// <summary>
        /// Maximum of L2 current
        /// </summary>
        public double MAX_IL2 { get; set; }

        /// <summary>
        /// Maximum of L3 current
        /// </summary>
        public double MAX_IL3 { get; set; }

        /// <summary>
        /// Maximum of N current
        /// </summary>
        public double MAX_ILN { get; set; }

        /// <summary>
        /// Minimum of L1 current
        /// </summary>
        public double MIN_IL1 { get; set; }

        /// <summary>
        /// Minimum of L2 current
        /// </summary>
        public double MIN_IL2 { get; set; }

        /// <summary>
        /// Minimum of L3 current
        /// </summary>
        public double MIN_IL3 { get; set; }

        /// <summary>
        /// Minimum of N current
        /// </summary>
        public double MIN_ILN { get; set; }

        /// <summary>
        /// Record index
        /// </summary>
        internal double RecordIndex { get; set; }
        #endregion

        #region [Internal Methods]
        /// <summary>
        /// Returns false both for a duplicate and for any failure, so callers cannot tell the two
        /// apart. Column names are the property names, including the internal SerialNumber picked
        /// up by NonPublic. Any new property becomes an inserted column unless it is excluded in
        /// the filter.
        /// </summary>
        internal bool Save()
        {
            try
            {
                if (CheckIfExists())
                    return false;

                using (var db = new SQLiteDatabase())
                {
                    var param = new Dictionary<string, object>();
                    var propList = this.GetType()
                        .GetProperties(System.Reflection.BindingFlags.Public |
                                       System.Reflection.BindingFlags.NonPublic |
                                       System.Reflection.BindingFlags.Instance)
                        .Where(q => q.Name != "RecordIndex");

                    foreach (var prop in propList)
                        param.Add(prop.Name, prop.GetValue(this, null));

                    db.Insert("CurrentRecords", param);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The duplicate key is serial number plus start and end time, each matched exactly. A
        /// query error returns false, so Save still tries the insert.
        /// </summary>
        private bool CheckIfExists()
        {
            try
            {
                using (var db = new SQLiteDatabase())
                {
                    SQLiteParameter[] param = {
                        new SQLiteParameter("@SerialNumber"){ Value = this.SerialNumber },
                        new SQLiteParameter("@START_TIME"){ Value = this.START_TIME },
                        new SQLiteParameter("@END_TIME"){ Value = this.END_TIME }
                    };
                    return db.GetDataTable("select * from CurrentRecords where SerialNumber = @SerialNumber and START_TIME = @START_TIME and END_TIME = @END_TIME", param).Rows.Count > 0;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
        #endregion

        #region [Public Methods]
        /// <summary>
        /// Return all values
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Only a summary is printed: serial, end time and the L1 average.
            return $"Current - SN: {SerialNumber}, END_TIME: {END_TIME}, AVG_IL1: {AVG_IL1}";
        }
        #endregion

        #region [Dispose]
        private bool _isDisposed;

        /// <summary>
        /// Throws ObjectDisposedException after Dispose and otherwise does nothing.
        /// </summary>
        internal void Free()
        {
            if (_isDisposed)
            {
                throw new ObjectDisposedException("CurrentRecord");
            }
        }

        public void Dispose()
        {
            // Call the private Dispose(bool) helper and indicate 
            // that we are explicitly disposing
            this.Dispose(true);

            // Tell the garbage collector that the object doesn't require any
            // cleanup when collected since Dispose was called explicitly.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Class destructor
        /// </summary>
        ~CurrentRecord()
        {
            // Call the private Dispose(bool) helper and indicate 
            // that we are implicitly disposing
            this.Dispose(false);
        }

        /// <summary>
        /// The bulk of the clean-up code is implemented in Dispose(bool)
        /// </summary>
        /// <param name="disposedStatus">value to determine if the method has been called by the user (true) or by the runtime from inside the finalizer (false)</param>
        protected virtual void Dispose(bool disposedStatus)
        {
            // Only the flag changes. No resources are released, so repeated calls are harmless.
            if (!_isDisposed)
            {
                _isDisposed = true;
            }
        }
        #endregion
    }
}
