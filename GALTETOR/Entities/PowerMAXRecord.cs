/*
 * Holds one PowerMAX record for a device serial number. The record is built either from 86 raw
 * registers or from a database row. It is stored in the GALTETOR_PowerMAXRecords table unless a
 * row with the same serial number, START_TIME and END_TIME already exists. The register
 * constructor decodes END_TIME, START_TIME and the record index from the first six registers, then
 * 40 floats from the remaining 80, rounding each to two decimals. It then drops the seconds from
 * both times. Save calls the base class's Save only when CheckIfExists finds no match and raises
 * no exception.
 */
namespace GALTETOR.Entities
{
	using System;
	using System.Data;
	using System.Linq;
	using System.Reflection;
	using ModbusFT.Common;
	using SQLiteDB;
	using System.Data.SQLite;

	public class PowerMAXRecord : RecordBase, IDisposable
	{
        /// <summary>
        /// Set to true by Dispose(bool) and never cleared; once true, Free throws
        /// ObjectDisposedException.
        /// </summary>
        private bool _isDisposed;

		/// <summary>
		/// Filled by both constructors, and the first of the three values CheckIfExists matches on.
		/// </summary>
		internal string SerialNumber {get; set;} 
		
        public DateTime START_TIME {get;set;}
		public DateTime END_TIME {get;set;}
		
		public double MAX_L1IMPP {get;set;}
		public double MAX_L2IMPP {get;set;}
		public double MAX_L3IMPP {get;set;}
		public double MAX_SUMP {get;set;}
		
		public double MAX_SUMIMPP {get;set;}
		public double MAX_SUMEXPP {get;set;}
		
		public double MAX_L1VARP {get;set;}
		public double MAX_L2VARP {get;set;}
		public double MAX_L3VARP {get;set;}
		public double MAX_QSUMVARP {get;set;}
		
		public double MAX_Q1VARP {get;set;}
		public double MAX_Q2VARP {get;set;}
		public double MAX_Q3VARP {get;set;}
		public double MAX_Q4VARP {get;set;}
		
		public double MAX_Q1VAP {get;set;}
		public double MAX_Q2VAP {get;set;}
		public double MAX_Q3VAP {get;set;}
		public double MAX_QSUMVAP {get;set;}
		
		public double MAX_QSUMIMPVAP {get;set;}
		public double MAX_QSUMEXPVAP {get;set;}
		
		public double MAX_CL1IMPP {get;set;}
		public double MAX_CL2IMPP {get;set;}
		public double MAX_CL3IMPP {get;set;}
		public double MAX_CSUMP {get;set;}

		public double MAX_CSUMIMPP {get;set;}
		public double MAX_CSUMEXPP {get;set;}
		
		public double MAX_CL1VARP {get;set;}
		public double MAX_CL2VARP {get;set;}
		public double MAX_CL3VARP {get;set;}
		public double MAX_CQSUMVARP {get;set;}
		
		public double MAX_CQ1VARP {get;set;}
		public double MAX_CQ2VARP {get;set;}
		public double MAX_CQ3VARP {get;set;}
		public double MAX_CQ4VARP {get;set;}
		
		public double MAX_CL1VAP {get;set;}
		public double MAX_CL2VAP {get;set;}
		public double MAX_CL3VAP {get;set;}
		public double MAX_CQSUMVAP {get;set;}
		
		public double MAX_CQSUMIMPVAP {get;set;}
		public double MAX_CQSUMEXPVAP {get;set;}
		
		/// <param name='serialNumber'>
		/// Serial number.
		/// </param>
		/// <param name='buf'>
        /// 2 registers of unix time to END_TIME and 2 registers of unix time to START_TIME,
        /// 2 registers to RECORD_INDEX and 40 FLOAT values of 2 registers each = 86 registers
		/// </param>
		public PowerMAXRecord (string serialNumber, ushort[] buf)
		{
            SerialNumber = serialNumber;

            // buf must hold at least 86 elements, since the last pair read is buf[84] and buf[85];
            // a shorter array throws IndexOutOfRangeException partway through the assignments.
            using (Decoder d = new Decoder()) {

                // END_TIME occupies buf[0..1] and START_TIME occupies buf[2..3], both passed lower
                // index first, so the end time precedes the start time in the buffer.
                END_TIME = d.UnixTimeStampToDateTime(
                                d.TwoUShortToUInt(buf[0], buf[1])
                            );

                START_TIME = d.UnixTimeStampToDateTime(
                                d.TwoUShortToUInt(buf[2], buf[3])
                            );
                
                // RecordIndex is not declared here but is set from buf[4] and buf[5] in the same
                // lower-index-first order as the timestamps.
                RecordIndex = d.TwoUShortToUInt(buf[4], buf[5]);

                // Float pairs pass the higher index first (7 then 6), the reverse of the pairs
                // above. Each value is rounded to two decimals, so 1234.567 becomes 1234.57.
                // Math.Round(double, int) rounds midpoints to even, so 0.125 becomes 0.12.
                MAX_L1IMPP = Math.Round(d.TwoUShortToFloat(buf[7], buf[6]), 2);
                MAX_L2IMPP = Math.Round(d.TwoUShortToFloat(buf[9], buf[8]), 2);
                MAX_L3IMPP = Math.Round(d.TwoUShortToFloat(buf[11], buf[10]), 2);
                MAX_SUMP = Math.Round(d.TwoUShortToFloat(buf[13], buf[12]), 2);
                
                MAX_SUMIMPP = Math.Round(d.TwoUShortToFloat(buf[15], buf[14]), 2);
                MAX_SUMEXPP = Math.Round(d.TwoUShortToFloat(buf[17], buf[16]), 2);
                
                MAX_L1VARP = Math.Round(d.TwoUShortToFloat(buf[19], buf[18]), 2);
                MAX_L2VARP = Math.Round(d.TwoUShortToFloat(buf[21], buf[20]), 2);
                MAX_L3VARP = Math.Round(d.TwoUShortToFloat(buf[23], buf[22]), 2);
                MAX_QSUMVARP = Math.Round(d.TwoUShortToFloat(buf[25], buf[24]), 2);
                
                MAX_Q1VARP = Math.Round(d.TwoUShortToFloat(buf[27], buf[26]), 2);
                MAX_Q2VARP = Math.Round(d.TwoUShortToFloat(buf[29], buf[28]), 2);
                MAX_Q3VARP = Math.Round(d.TwoUShortToFloat(buf[31], buf[30]), 2);
                MAX_Q4VARP = Math.Round(d.TwoUShortToFloat(buf[33], buf[32]), 2);
                
                MAX_Q1VAP = Math.Round(d.TwoUShortToFloat(buf[35], buf[34]), 2);
                MAX_Q2VAP = Math.Round(d.TwoUShortToFloat(buf[37], buf[36]), 2);
                MAX_Q3VAP = Math.Round(d.TwoUShortToFloat(buf[39], buf[38]), 2);
                MAX_QSUMVAP = Math.Round(d.TwoUShortToFloat(buf[41], buf[40]), 2);
                
                MAX_QSUMIMPVAP = Math.Round(d.TwoUShortToFloat(buf[43], buf[42]), 2);
                MAX_QSUMEXPVAP = Math.Round(d.TwoUShortToFloat(buf[45], buf[44]), 2);
                
                // The second group of 20 floats starts at buf[46] and mirrors the first group at
                // buf[6..45] field for field. It uses the same high-index-first pair order and
                // two-decimal rounding.
                MAX_CL1IMPP = Math.Round(d.TwoUShortToFloat(buf[47], buf[46]), 2);
                MAX_CL2IMPP = Math.Round(d.TwoUShortToFloat(buf[49], buf[48]), 2);
                MAX_CL3IMPP = Math.Round(d.TwoUShortToFloat(buf[51], buf[50]), 2);
                MAX_CSUMP = Math.Round(d.TwoUShortToFloat(buf[53], buf[52]), 2);
                
                MAX_CSUMIMPP = Math.Round(d.TwoUShortToFloat(buf[55], buf[54]), 2);
                MAX_CSUMEXPP = Math.Round(d.TwoUShortToFloat(buf[57], buf[56]), 2);
                
                MAX_CL1VARP = Math.Round(d.TwoUShortToFloat(buf[59], buf[58]), 2);
                MAX_CL2VARP = Math.Round(d.TwoUShortToFloat(buf[61], buf[60]), 2);
                MAX_CL3VARP = Math.Round(d.TwoUShortToFloat(buf[63], buf[62]), 2);
                MAX_CQSUMVARP = Math.Round(d.TwoUShortToFloat(buf[65], buf[64]), 2);
                
                MAX_CQ1VARP = Math.Round(d.TwoUShortToFloat(buf[67], buf[66]), 2);
                MAX_CQ2VARP = Math.Round(d.TwoUShortToFloat(buf[69], buf[68]), 2);
                MAX_CQ3VARP = Math.Round(d.TwoUShortToFloat(buf[71], buf[70]), 2);
                MAX_CQ4VARP = Math.Round(d.TwoUShortToFloat(buf[73], buf[72]), 2);
                
                MAX_CL1VAP = Math.Round(d.TwoUShortToFloat(buf[75], buf[74]), 2);
                MAX_CL2VAP = Math.Round(d.TwoUShortToFloat(buf[77], buf[76]), 2);
                MAX_CL3VAP = Math.Round(d.TwoUShortToFloat(buf[79], buf[78]), 2);
                MAX_CQSUMVAP = Math.Round(d.TwoUShortToFloat(buf[81], buf[80]), 2);
                
                MAX_CQSUMIMPVAP = Math.Round(d.TwoUShortToFloat(buf[83], buf[82]), 2);
                // This is the last pair and the reason the buffer must reach index 85.
                MAX_CQSUMEXPVAP = Math.Round(d.TwoUShortToFloat(buf[85], buf[84]), 2);
            }

			// Subtracting the seconds component puts each time on the minute, so 08:30:27 becomes
			// 08:30:00; any sub-second part is left as is. Register-built records therefore reach
			// the exact-match lookup in CheckIfExists with minute-aligned times.
			if (START_TIME.Second != 0) {
                START_TIME = START_TIME.AddSeconds(-START_TIME.Second);
            }

            if (END_TIME.Second != 0) {
                END_TIME = END_TIME.AddSeconds(-END_TIME.Second);
            }
		}

        public PowerMAXRecord (DataRow dr) {
            SerialNumber = Convert.ToString(dr["SerialNumber"]);
            END_TIME = Convert.ToDateTime(dr["END_TIME"]);
            START_TIME = Convert.ToDateTime(dr["START_TIME"]);
            MAX_L1IMPP = Convert.ToDouble(dr["MAX_L1IMPP"]);

            MAX_L2IMPP = Convert.ToDouble(dr["MAX_L2IMPP"]);
            MAX_L3IMPP = Convert.ToDouble(dr["MAX_L3IMPP"]);
            MAX_SUMP = Convert.ToDouble(dr["MAX_SUMP"]);
            MAX_SUMIMPP = Convert.ToDouble(dr["MAX_SUMIMPP"]);
            MAX_SUMEXPP = Convert.ToDouble(dr["MAX_SUMEXPP"]);
            MAX_L1VARP = Convert.ToDouble(dr["MAX_L1VARP"]);
            MAX_L2VARP = Convert.ToDouble(dr["MAX_L2VARP"]);
            MAX_L3VARP = Convert.ToDouble(dr["MAX_L3VARP"]);
            MAX_QSUMVARP = Convert.ToDouble(dr["MAX_QSUMVARP"]);
            MAX_Q1VARP = Convert.ToDouble(dr["MAX_Q1VARP"]);
            MAX_Q2VARP = Convert.ToDouble(dr["MAX_Q2VARP"]);
            MAX_Q3VARP = Convert.ToDouble(dr["MAX_Q3VARP"]);
            MAX_Q4VARP = Convert.ToDouble(dr["MAX_Q4VARP"]);
            MAX_Q1VAP = Convert.ToDouble(dr["MAX_Q1VAP"]);
            MAX_Q2VAP = Convert.ToDouble(dr["MAX_Q2VAP"]);
            MAX_Q3VAP = Convert.ToDouble(dr["MAX_Q3VAP"]);
            MAX_QSUMVAP = Convert.ToDouble(dr["MAX_QSUMVAP"]);
            MAX_QSUMIMPVAP = Convert.ToDouble(dr["MAX_QSUMIMPVAP"]);
            MAX_QSUMEXPVAP = Convert.ToDouble(dr["MAX_QSUMEXPVAP"]);
            MAX_CL1IMPP = Convert.ToDouble(dr["MAX_CL1IMPP"]);
            MAX_CL2IMPP = Convert.ToDouble(dr["MAX_CL2IMPP"]);
            MAX_CL3IMPP = Convert.ToDouble(dr["MAX_CL3IMPP"]);
            MAX_CSUMP = Convert.ToDouble(dr["MAX_CSUMP"]);
            MAX_CSUMIMPP = Convert.ToDouble(dr["MAX_CSUMIMPP"]);
            MAX_CSUMEXPP = Convert.ToDouble(dr["MAX_CSUMEXPP"]);
            MAX_CL1VARP = Convert.ToDouble(dr["MAX_CL1VARP"]);
            MAX_CL2VARP = Convert.ToDouble(dr["MAX_CL2VARP"]);
            MAX_CL3VARP = Convert.ToDouble(dr["MAX_CL3VARP"]);
            MAX_CQSUMVARP = Convert.ToDouble(dr["MAX_CQSUMVARP"]);
            MAX_CQ1VARP = Convert.ToDouble(dr["MAX_CQ1VARP"]);
            MAX_CQ2VARP = Convert.ToDouble(dr["MAX_CQ2VARP"]);
            MAX_CQ3VARP = Convert.ToDouble(dr["MAX_CQ3VARP"]);
            MAX_CQ4VARP = Convert.ToDouble(dr["MAX_CQ4VARP"]);
            MAX_CL1VAP = Convert.ToDouble(dr["MAX_CL1VAP"]);
            MAX_CL2VAP = Convert.ToDouble(dr["MAX_CL2VAP"]);
            MAX_CL3VAP = Convert.ToDouble(dr["MAX_CL3VAP"]);
            MAX_CQSUMVAP = Convert.ToDouble(dr["MAX_CQSUMVAP"]);
            MAX_CQSUMIMPVAP = Convert.ToDouble(dr["MAX_CQSUMIMPVAP"]);
            MAX_CQSUMEXPVAP = Convert.ToDouble(dr["MAX_CQSUMEXPVAP"]);
            // Convert.ToUInt32 throws OverflowException if the stored value is negative or above
            // uint.MaxValue, so this assignment can fail after every other property is already
            // set.
            RecordIndex = Convert.ToUInt32(dr["RecordIndex"]);
        }

        /// <summary>
        /// Saves the record.
        /// </summary>
        /// <returns><c>true</c>, if record was saved, <c>false</c> otherwise.</returns>
        internal bool Save () {
            // Returns false both for a duplicate and for any exception, so a caller cannot tell
            // the two apart.
            try {
                if(CheckIfExists())
                    return false;

                // Runs only when CheckIfExists returned false, and the base result is passed back
                // unchanged.
                return base.Save("GALTETOR_PowerMAXRecords");
            } catch (Exception) {
                return false;
            }
        }

        /// <summary>
        /// Matches on serial number and both times; any exception while opening the database or
        /// running the query returns true, which makes Save return false without calling the base
        /// Save.
        /// </summary>
        private bool CheckIfExists () {
            try {
                using (SQLiteDatabase GALTETOR_Database = new SQLiteDatabase()) {
                    SQLiteParameter[] parameters = new SQLiteParameter[]{
                        new SQLiteParameter("@SerialNumber", SerialNumber),
                        new SQLiteParameter("@START_TIME", START_TIME),
                        new SQLiteParameter("@END_TIME", END_TIME)
                    };
                    // SerialNumber and both times must be equal.
                    DataTable dt = GALTETOR_Database.GetDataTable(
                        "select * from GALTETOR_PowerMAXRecords " +
                        "where SerialNumber = @SerialNumber and " +
                        "START_TIME = @START_TIME and END_TIME = @END_TIME",
                        parameters
                        );
                    // Any matching row counts, so several stored duplicates give the same answer
                    // as one.
                    return dt.Rows.Count > 0;
                }
            } catch (Exception) {
                return true;
            }
        }

        public override string ToString()
        {
            // Concatenating END_TIME uses the current culture's date format; on any exception the
            // message goes to the console and an empty string is returned.
            try {
                return "PowerMAX - SN: " + SerialNumber +
                    ", END_TIME: " + END_TIME + ", MAX_SUMP: " + MAX_SUMP +
                    " RecordIndex: " + RecordIndex;
            } catch (Exception ex) {
                Console.WriteLine(
                    GetType().FullName + "." + MethodBase.GetCurrentMethod().Name + "() - ex: " + ex.Message);
                return string.Empty;
            }
        }

		/// <summary>
		/// Does nothing unless the instance has been disposed, in which case it throws with this
		/// type's name.
		/// </summary>
		internal void Free (){
            if(_isDisposed)
                throw new ObjectDisposedException("PowerMAXRecord");
		}

		/// <summary>
		/// Dispose(true) only sets the flag, and SuppressFinalize then keeps the finalizer from
		/// running for this instance.
		/// </summary>
		public void Dispose (){
            Dispose (true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Runs only if Dispose was never called, and it just sets the same flag.
        /// </summary>
        ~PowerMAXRecord() {
            Dispose(false);
        }

        // Disposed method
        protected virtual void Dispose(bool disposedStatus){
            // Both the public Dispose and the finalizer end here, and either way the only effect
            // is setting _isDisposed; the argument does not change that.
            if (!_isDisposed){
                _isDisposed = true;
           }
        }
    }
}
