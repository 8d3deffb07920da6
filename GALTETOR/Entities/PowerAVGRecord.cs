/*
 * Turns one averaged-power log entry, read from a meter as a block of 16-bit registers or loaded
 * from a stored table row, into a record object. It saves the record to GALTETOR_PowerAVGRecords
 * unless a row with the same serial number, start time and end time already exists. The register
 * constructor decodes two times, a record index and forty float values, and clears the seconds of
 * both times so the duplicate check compares values with zero seconds. Save runs CheckIfExists
 * first and returns false for duplicates and for any error. Disposal only sets a flag that Free
 * checks.
 */
using ModbusFT.Common;
using static GALTETOR.Common.Enums;
using SQLiteDB;
using System;
using System.Data;
using System.Reflection;

namespace GALTETOR.Entities
{
    /// <summary>
    /// One averaged power interval for a meter, with phase, total and quadrant values in two sets,
    /// the second under the C-prefixed names. It is built from device registers or from a row of
    /// GALTETOR_PowerAVGRecords.
    /// </summary>
    public class PowerAVGRecord : RecordBase, IDisposable
    {
        private bool _isDisposed = false;

        /// <summary>
        /// Set from the constructor argument or the SerialNumber column; CheckIfExists matches on
        /// it together with START_TIME and END_TIME.
        /// </summary>
        internal string SerialNumber { get; set; }

        /// <summary>
        /// The register block holds END_TIME first and START_TIME second; both have their seconds
        /// cleared when built from registers, but are taken unchanged from a DataRow.
        /// </summary>
        public DateTime START_TIME   { get; set; }
        public DateTime END_TIME     { get; set; }

        /// <summary>
        /// The first twenty values come from words 6 to 45 of the register block, two words per
        /// float, in the declaration order of these properties.
        /// </summary>
        public double AVG_L1IMPP     { get; set; }
        public double AVG_L2IMPP     { get; set; }
        public double AVG_L3IMPP     { get; set; }
        public double AVG_SUMP       { get; set; }
        public double AVG_SUMIMPP    { get; set; }
        public double AVG_SUMEXPP    { get; set; }

        public double AVG_L1VARP     { get; set; }
        public double AVG_L2VARP     { get; set; }
        public double AVG_L3VARP     { get; set; }
        public double AVG_QSUMVARP   { get; set; }
        public double AVG_Q1VARP     { get; set; }
        public double AVG_Q2VARP     { get; set; }
        public double AVG_Q3VARP     { get; set; }
        public double AVG_Q4VARP     { get; set; }

        public double AVG_Q1VAP      { get; set; }
        public double AVG_Q2VAP      { get; set; }
        public double AVG_Q3VAP      { get; set; }
        public double AVG_QSUMVAP    { get; set; }
        public double AVG_QSUMIMPVAP { get; set; }
        public double AVG_QSUMEXPVAP { get; set; }

        /// <summary>
        /// The C-prefixed twenty values follow at words 46 to 85, grouped six, eight and six like
        /// the first set.
        /// </summary>
        public double AVG_CL1IMPP     { get; set; }
        public double AVG_CL2IMPP     { get; set; }
        public double AVG_CL3IMPP     { get; set; }
        public double AVG_CSUMP       { get; set; }
        public double AVG_CSUMIMPP    { get; set; }
        public double AVG_CSUMEXPP    { get; set; }

        public double AVG_CL1VARP     { get; set; }
        public double AVG_CL2VARP     { get; set; }
        public double AVG_CL3VARP     { get; set; }
        public double AVG_CQSUMVARP   { get; set; }
        public double AVG_CQ1VARP     { get; set; }
        public double AVG_CQ2VARP     { get; set; }
        public double AVG_CQ3VARP     { get; set; }
        public double AVG_CQ4VARP     { get; set; }

        public double AVG_CL1VAP      { get; set; }
        public double AVG_CL2VAP      { get; set; }
        public double AVG_CL3VAP      { get; set; }
        public double AVG_CQSUMVAP    { get; set; }
        public double AVG_CQSUMIMPVAP { get; set; }
        public double AVG_CQSUMEXPVAP { get; set; }

        /// <summary>
        /// buf must hold at least 86 words (indexes 0 to 85); a shorter array throws
        /// IndexOutOfRangeException out of the constructor because nothing here catches it. Words
        /// 0-1 give END_TIME, 2-3 START_TIME and 4-5 RecordIndex, each pair passed to the decoder
        /// in ascending index order.
        /// </summary>
        public PowerAVGRecord(string serialNumber, UInt16[] buf)
        {
            SerialNumber = serialNumber;

            // The decoder is disposed when the using block ends, after all forty values are read.
            using (ModbusFT.Common.Decoder decoder = new Decoder())
            {
                END_TIME   = decoder.UnixTimeStampToDateTime(decoder.TwoUShortToUInt(buf[0], buf[1]));
                START_TIME = decoder.UnixTimeStampToDateTime(decoder.TwoUShortToUInt(buf[2], buf[3]));

                RecordIndex = decoder.TwoUShortToUInt(buf[4], buf[5]);

                // Float pairs pass the higher index first, the reverse of the time and index pairs
                // above, so each float's two words reach TwoUShortToFloat swapped. Each result is
                // rounded to two decimals, so 230.4567 becomes 230.46.
                AVG_L1IMPP = Math.Round(decoder.TwoUShortToFloat(buf[7], buf[6]), 2);
                AVG_L2IMPP = Math.Round(decoder.TwoUShortToFloat(buf[9], buf[8]), 2);
                AVG_L3IMPP = Math.Round(decoder.TwoUShortToFloat(buf[11], buf[10]), 2);
                AVG_SUMP = Math.Round(decoder.TwoUShortToFloat(buf[13], buf[12]), 2);
                AVG_SUMIMPP = Math.Round(decoder.TwoUShortToFloat(buf[15], buf[14]), 2);
                AVG_SUMEXPP = Math.Round(decoder.TwoUShortToFloat(buf[17], buf[16]), 2);

                AVG_L1VARP = Math.Round(decoder.TwoUShortToFloat(buf[19], buf[18]), 2);
                AVG_L2VARP = Math.Round(decoder.TwoUShortToFloat(buf[21], buf[20]), 2);
                AVG_L3VARP = Math.Round(decoder.TwoUShortToFloat(buf[23], buf[22]), 2);
                AVG_QSUMVARP = Math.Round(decoder.TwoUShortToFloat(buf[25], buf[24]), 2);
                AVG_Q1VARP = Math.Round(decoder.TwoUShortToFloat(buf[27], buf[26]), 2);
                AVG_Q2VARP = Math.Round(decoder.TwoUShortToFloat(buf[29], buf[28]), 2);
                AVG_Q3VARP = Math.Round(decoder.TwoUShortToFloat(buf[31], buf[30]), 2);
                AVG_Q4VARP = Math.Round(decoder.TwoUShortToFloat(buf[33], buf[32]), 2);

                AVG_Q1VAP = Math.Round(decoder.TwoUShortToFloat(buf[35], buf[34]), 2);
                AVG_Q2VAP = Math.Round(decoder.TwoUShortToFloat(buf[37], buf[36]), 2);
                AVG_Q3VAP = Math.Round(decoder.TwoUShortToFloat(buf[39], buf[38]), 2);
                AVG_QSUMVAP = Math.Round(decoder.TwoUShortToFloat(buf[41], buf[40]), 2);
                AVG_QSUMIMPVAP = Math.Round(decoder.TwoUShortToFloat(buf[43], buf[42]), 2);
                AVG_QSUMEXPVAP = Math.Round(decoder.TwoUShortToFloat(buf[45], buf[44]), 2);

                AVG_CL1IMPP = Math.Round(decoder.TwoUShortToFloat(buf[47], buf[46]), 2);
                AVG_CL2IMPP = Math.Round(decoder.TwoUShortToFloat(buf[49], buf[48]), 2);
                AVG_CL3IMPP = Math.Round(decoder.TwoUShortToFloat(buf[51], buf[50]), 2);
                AVG_CSUMP = Math.Round(decoder.TwoUShortToFloat(buf[53], buf[52]), 2);
                AVG_CSUMIMPP = Math.Round(decoder.TwoUShortToFloat(buf[55], buf[54]), 2);
                AVG_CSUMEXPP = Math.Round(decoder.TwoUShortToFloat(buf[57], buf[56]), 2);

                AVG_CL1VARP = Math.Round(decoder.TwoUShortToFloat(buf[59], buf[58]), 2);
                AVG_CL2VARP = Math.Round(decoder.TwoUShortToFloat(buf[61], buf[60]), 2);
                AVG_CL3VARP = Math.Round(decoder.TwoUShortToFloat(buf[63], buf[62]), 2);
                AVG_CQSUMVARP = Math.Round(decoder.TwoUShortToFloat(buf[65], buf[64]), 2);
                AVG_CQ1VARP = Math.Round(decoder.TwoUShortToFloat(buf[67], buf[66]), 2);
                AVG_CQ2VARP = Math.Round(decoder.TwoUShortToFloat(buf[69], buf[68]), 2);
                AVG_CQ3VARP = Math.Round(decoder.TwoUShortToFloat(buf[71], buf[70]), 2);
                AVG_CQ4VARP = Math.Round(decoder.TwoUShortToFloat(buf[73], buf[72]), 2);

                AVG_CL1VAP = Math.Round(decoder.TwoUShortToFloat(buf[75], buf[74]), 2);
                AVG_CL2VAP = Math.Round(decoder.TwoUShortToFloat(buf[77], buf[76]), 2);
                AVG_CL3VAP = Math.Round(decoder.TwoUShortToFloat(buf[79], buf[78]), 2);
                AVG_CQSUMVAP = Math.Round(decoder.TwoUShortToFloat(buf[81], buf[80]), 2);
                AVG_CQSUMIMPVAP = Math.Round(decoder.TwoUShortToFloat(buf[83], buf[82]), 2);
                AVG_CQSUMEXPVAP = Math.Round(decoder.TwoUShortToFloat(buf[85], buf[84]), 2);
            }

            /* prevent second difference */
            if (START_TIME.Second != 0)
            {
                // Subtracting the current seconds clears them and leaves minutes and sub-second
                // parts untouched, so 10:15:42 becomes 10:15:00. Without this, timestamps that
                // differ only in seconds would not be equal in the CheckIfExists query.
                START_TIME = START_TIME.AddSeconds(-START_TIME.Second);
            }

            if (END_TIME.Second != 0)
            {
                // END_TIME is trimmed the same way, so both time parts of the duplicate key follow
                // one rule.
                END_TIME = END_TIME.AddSeconds(-END_TIME.Second);
            }
        }

        /// <summary>
        /// Each column is read by name, so the row must contain every listed column. A missing
        /// column throws ArgumentException, and DBNull in a numeric or date column throws
        /// InvalidCastException from Convert. Times are used as stored, without the seconds
        /// trimming of the register constructor.
        /// </summary>
        public PowerAVGRecord(DataRow dr)
        {
            SerialNumber = Convert.ToString(dr["SerialNumber"]);

            END_TIME = Convert.ToDateTime(dr["END_TIME"]);
            START_TIME = Convert.ToDateTime(dr["START_TIME"]);

            AVG_L1IMPP = Convert.ToDouble(dr["AVG_L1IMPP"]);
            AVG_L2IMPP = Convert.ToDouble(dr["AVG_L2IMPP"]);
            AVG_L3IMPP = Convert.ToDouble(dr["AVG_L3IMPP"]);
            AVG_SUMP = Convert.ToDouble(dr["AVG_SUMP"]);
            AVG_SUMIMPP = Convert.ToDouble(dr["AVG_SUMIMPP"]);
            AVG_SUMEXPP = Convert.ToDouble(dr["AVG_SUMEXPP"]);

            AVG_L1VARP = Convert.ToDouble(dr["AVG_L1VARP"]);
            AVG_L2VARP = Convert.ToDouble(dr["AVG_L2VARP"]);
            AVG_L3VARP = Convert.ToDouble(dr["AVG_L3VARP"]);
            AVG_QSUMVARP = Convert.ToDouble(dr["AVG_QSUMVARP"]);
            AVG_Q1VARP = Convert.ToDouble(dr["AVG_Q1VARP"]);
            AVG_Q2VARP = Convert.ToDouble(dr["AVG_Q2VARP"]);
            AVG_Q3VARP = Convert.ToDouble(dr["AVG_Q3VARP"]);
            AVG_Q4VARP = Convert.ToDouble(dr["AVG_Q4VARP"]);

            AVG_Q1VAP = Convert.ToDouble(dr["AVG_Q1VAP"]);
            AVG_Q2VAP = Convert.ToDouble(dr["AVG_Q2VAP"]);
            AVG_Q3VAP = Convert.ToDouble(dr["AVG_Q3VAP"]);
            AVG_QSUMVAP = Convert.ToDouble(dr["AVG_QSUMVAP"]);
            AVG_QSUMIMPVAP = Convert.ToDouble(dr["AVG_QSUMIMPVAP"]);
            AVG_QSUMEXPVAP = Convert.ToDouble(dr["AVG_QSUMEXPVAP"]);

            AVG_CL1IMPP = Convert.ToDouble(dr["AVG_CL1IMPP"]);
            AVG_CL2IMPP = Convert.ToDouble(dr["AVG_CL2IMPP"]);
            AVG_CL3IMPP = Convert.ToDouble(dr["AVG_CL3IMPP"]);
            AVG_CSUMP = Convert.ToDouble(dr["AVG_CSUMP"]);
            AVG_CSUMIMPP = Convert.ToDouble(dr["AVG_CSUMIMPP"]);
            AVG_CSUMEXPP = Convert.ToDouble(dr["AVG_CSUMEXPP"]);

            AVG_CL1VARP = Convert.ToDouble(dr["AVG_CL1VARP"]);
            AVG_CL2VARP = Convert.ToDouble(dr["AVG_CL2VARP"]);
            AVG_CL3VARP = Convert.ToDouble(dr["AVG_CL3VARP"]);
            AVG_CQSUMVARP = Convert.ToDouble(dr["AVG_CQSUMVARP"]);
            AVG_CQ1VARP = Convert.ToDouble(dr["AVG_CQ1VARP"]);
            AVG_CQ2VARP = Convert.ToDouble(dr["AVG_CQ2VARP"]);
            AVG_CQ3VARP = Convert.ToDouble(dr["AVG_CQ3VARP"]);
            AVG_CQ4VARP = Convert.ToDouble(dr["AVG_CQ4VARP"]);

            AVG_CL1VAP = Convert.ToDouble(dr["AVG_CL1VAP"]);
            AVG_CL2VAP = Convert.ToDouble(dr["AVG_CL2VAP"]);
            AVG_CL3VAP = Convert.ToDouble(dr["AVG_CL3VAP"]);
            AVG_CQSUMVAP = Convert.ToDouble(dr["AVG_CQSUMVAP"]);
            AVG_CQSUMIMPVAP = Convert.ToDouble(dr["AVG_CQSUMIMPVAP"]);
            AVG_CQSUMEXPVAP = Convert.ToDouble(dr["AVG_CQSUMEXPVAP"]);

            // Convert.ToUInt32 throws OverflowException if the stored value is negative or above
            // UInt32.MaxValue.
            RecordIndex = Convert.ToUInt32(dr["RecordIndex"]);
        }

        /// <summary>
        /// Returns true only when no matching row exists and the inherited Save for
        /// GALTETOR_PowerAVGRecords reports success. A duplicate, a failed lookup and any exception
        /// all return false, so callers cannot tell these cases apart.
        /// </summary>
        internal bool Save()
        {
            try
            {
                if (CheckIfExists())
                {
                    return false;
                }

                return Save("GALTETOR_PowerAVGRecords");
            }
            catch (Exception) { return false; }
        }

        /// <summary>
        /// Opens its own SQLiteDatabase for the lookup and binds the three key values as
        /// parameters. Any exception returns true, so an error during the lookup also stops Save
        /// from writing.
        /// </summary>
        private bool CheckIfExists()
        {
            try
            {
                using (SQLiteDatabase sqlDB = new SQLiteDatabase())
                {
                    var parameters = new System.Data.SQLite.SQLiteParameter[] {
                        new System.Data.SQLite.SQLiteParameter("@SerialNumber", SerialNumber),
                        new System.Data.SQLite.SQLiteParameter("@START_TIME", START_TIME),
                        new System.Data.SQLite.SQLiteParameter("@END_TIME", END_TIME),
                    };

                    // SerialNumber and both times must equal the stored values exactly.
                    DataTable dt = sqlDB.GetDataTable("select * from GALTETOR_PowerAVGRecords where SerialNumber = @SerialNumber "
                                                    + "and START_TIME = @START_TIME and END_TIME = @END_TIME", parameters);
                    // Any row count above zero counts as a match; the selected columns are not
                    // inspected.
                    return (dt.Rows.Count > 0);
                }
            }
            catch (Exception) { return true; }
        }

        /// <summary>
        /// Builds a one-line summary of serial number, END_TIME, AVG_SUMP and RecordIndex with the
        /// current culture's default formats. On an exception it logs to the console and returns an
        /// empty string.
        /// </summary>
        public override string ToString()
        {
            try
            {
                return "PowerAVG - SN: " + SerialNumber +
                    ", END_TIME: " + END_TIME +
                    ", AVG_SUMP: " + AVG_SUMP +
                    " RecordIndex: " + RecordIndex;
            }
            catch (Exception ex)
            {
                Console.WriteLine(this.GetType().FullName + "." + MethodBase.GetCurrentMethod().Name + "() - ex: " + ex.Message);
                return string.Empty;
            }
        }

        /// <summary>
        /// Throws ObjectDisposedException once Dispose has run and does nothing otherwise.
        /// </summary>
        internal void Free()
        {
            if (_isDisposed)
            {
                throw new ObjectDisposedException("PowerAVGRecord");
            }
        }

        public void Dispose()
        {
            // Dispose(true) sets the flag, and SuppressFinalize stops the finalizer from running
            // afterwards.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~PowerAVGRecord()
        {
            // Runs only if Dispose was never called, and it also just sets the flag.
            Dispose(false);
        }

        /// <summary>
        /// No resources are released here; the only effect is setting _isDisposed, and repeated
        /// calls leave it true.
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
