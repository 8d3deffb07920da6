/*
 * Holds one current record for a device serial number. The record is built either from a raw block
 * of 48 registers or from a database row. It is stored in the GALTETOR_CurrentRecords table unless
 * a row with the same serial number, START_TIME and END_TIME already exists. The register
 * constructor decodes two timestamps, the record index and 21 floats, rounds each float to three
 * decimals, and then drops the seconds from both times. Save calls CheckIfExists before passing
 * the table name to the base class's Save. The dispose methods only set a flag that Free checks.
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

	public class CurrentRecord : RecordBase, IDisposable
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
		
		public double AVG_IL1 {get;set;}
		public double AVG_IL2 {get;set;}
		public double AVG_IL3 {get;set;}
		public double AVG_ILN {get;set;}
		
		public double AVG_CIL1 {get;set;}
		public double AVG_CIL2 {get;set;}
		public double AVG_CIL3 {get;set;}
		
		public double MAX_IL1 {get;set;}
		public double MAX_IL2 {get;set;}
		public double MAX_IL3 {get;set;}
		public double MAX_ILN {get;set;}
		
		public double MAX_CIL1 {get;set;}
		public double MAX_CIL2 {get;set;}
		public double MAX_CIL3 {get;set;}
		
		public double MIN_IL1 {get;set;}
		public double MIN_IL2 {get;set;}
		public double MIN_IL3 {get;set;}
		public double MIN_ILN {get;set;}
		
		public double MIN_CIL1 {get;set;}
		public double MIN_CIL2 {get;set;}
		public double MIN_CIL3 {get;set;}

		/// <param name='serialNumber'>
		/// Serial number.
		/// </param>
		/// <param name='buf'>
		/// 2 registers of unix time to END_TIME and 2 registers of unix time to START_TIME,
		/// 2 registers to RECORD_INDEX and 21 FLOAT values of 2 registers each = 48 registers
		/// </param>
		public CurrentRecord (string serialNumber, ushort[] buf)
		{
			SerialNumber = serialNumber;

            // buf must hold at least 48 elements, since the highest index read is 47; a shorter
            // array throws IndexOutOfRangeException partway through the assignments.
            using (Decoder d = new Decoder())
            {
                // END_TIME comes first in the buffer, ahead of START_TIME, and each timestamp pair
                // passes the lower index first.
                END_TIME = d.UnixTimeStampToDateTime(
                                d.TwoUShortToUInt(buf[0], buf[1])
                        );

                START_TIME = d.UnixTimeStampToDateTime(
                                d.TwoUShortToUInt(buf[2], buf[3])
                        );

                RecordIndex = d.TwoUShortToUInt(buf[4], buf[5]);

                // Float pairs pass the higher index first (7 then 6), the reverse of the timestamp
                // and index pairs above. Each value is rounded to three decimals, so 12.34567
                // becomes 12.346.
                AVG_IL1 = Math.Round(d.TwoUShortToFloat(buf[7], buf[6]), 3);
                AVG_IL2 = Math.Round(d.TwoUShortToFloat(buf[9], buf[8]), 3);
                AVG_IL3 = Math.Round(d.TwoUShortToFloat(buf[11], buf[10]), 3);
                AVG_ILN = Math.Round(d.TwoUShortToFloat(buf[13], buf[12]), 3);

                AVG_CIL1 = Math.Round(d.TwoUShortToFloat(buf[15], buf[14]), 3);
                AVG_CIL2 = Math.Round(d.TwoUShortToFloat(buf[17], buf[16]), 3);
                AVG_CIL3 = Math.Round(d.TwoUShortToFloat(buf[19], buf[18]), 3);

                MAX_IL1 = Math.Round(d.TwoUShortToFloat(buf[21], buf[20]), 3);
                MAX_IL2 = Math.Round(d.TwoUShortToFloat(buf[23], buf[22]), 3);
                MAX_IL3 = Math.Round(d.TwoUShortToFloat(buf[25], buf[24]), 3);
                MAX_ILN = Math.Round(d.TwoUShortToFloat(buf[27], buf[26]), 3);

                MAX_CIL1 = Math.Round(d.TwoUShortToFloat(buf[29], buf[28]), 3);
                MAX_CIL2 = Math.Round(d.TwoUShortToFloat(buf[31], buf[30]), 3);
                MAX_CIL3 = Math.Round(d.TwoUShortToFloat(buf[33], buf[32]), 3);

                MIN_IL1 = Math.Round(d.TwoUShortToFloat(buf[35], buf[34]), 3);
                MIN_IL2 = Math.Round(d.TwoUShortToFloat(buf[37], buf[36]), 3);
                MIN_IL3 = Math.Round(d.TwoUShortToFloat(buf[39], buf[38]), 3);
                MIN_ILN = Math.Round(d.TwoUShortToFloat(buf[41], buf[40]), 3);

                MIN_CIL1 = Math.Round(d.TwoUShortToFloat(buf[43], buf[42]), 3);
                MIN_CIL2 = Math.Round(d.TwoUShortToFloat(buf[45], buf[44]), 3);
                MIN_CIL3 = Math.Round(d.TwoUShortToFloat(buf[47], buf[46]), 3);
			}
			
			// Subtracting the seconds component puts the time on the minute, so 10:15:42 becomes
			// 10:15:00; any sub-second part is left as is. Register-built records therefore reach
			// the exact-match lookup in CheckIfExists with minute-aligned times.
			if (START_TIME.Second != 0) {
				START_TIME = START_TIME.AddSeconds(-START_TIME.Second); 
			}
			if (END_TIME.Second != 0) {
				END_TIME = END_TIME.AddSeconds(-END_TIME.Second);
			}
		}

        public CurrentRecord (DataRow dr){
			SerialNumber = Convert.ToString(dr["SerialNumber"]);
			END_TIME = Convert.ToDateTime(dr["END_TIME"]);
			START_TIME = Convert.ToDateTime(dr["START_TIME"]);
            AVG_IL1 = Convert.ToDouble(dr["AVG_IL1"]);
			AVG_IL2 = Convert.ToDouble(dr["AVG_IL2"]);
			AVG_IL3 = Convert.ToDouble(dr["AVG_IL3"]);
			AVG_ILN = Convert.ToDouble(dr["AVG_ILN"]);
			AVG_CIL1 = Convert.ToDouble(dr["AVG_CIL1"]);
			AVG_CIL2 = Convert.ToDouble(dr["AVG_CIL2"]);
			AVG_CIL3 = Convert.ToDouble(dr["AVG_CIL3"]);
			MAX_IL1 = Convert.ToDouble(dr["MAX_IL1"]);
			MAX_IL2 = Convert.ToDouble(dr["MAX_IL2"]);
			MAX_IL3 = Convert.ToDouble(dr["MAX_IL3"]);
			MAX_ILN = Convert.ToDouble(dr["MAX_ILN"]);
			MAX_CIL1 = Convert.ToDouble(dr["MAX_CIL1"]);
			MAX_CIL2 = Convert.ToDouble(dr["MAX_CIL2"]);
			MAX_CIL3 = Convert.ToDouble(dr["MAX_CIL3"]);
			MIN_IL1 = Convert.ToDouble(dr["MIN_IL1"]);
			MIN_IL2 = Convert.ToDouble(dr["MIN_IL2"]);
			MIN_IL3 = Convert.ToDouble(dr["MIN_IL3"]);
			MIN_ILN = Convert.ToDouble(dr["MIN_ILN"]);
			MIN_CIL1 = Convert.ToDouble(dr["MIN_CIL1"]);
			MIN_CIL2 = Convert.ToDouble(dr["MIN_CIL2"]);
			MIN_CIL3 = Convert.ToDouble(dr["MIN_CIL3"]);
			RecordIndex = Convert.ToUInt32(dr["RecordIndex"]);
		}

		/// <summary>
		/// Saves the record.
		/// </summary>
		/// <returns><c>true</c>, if record was saved, <c>false</c> otherwise.</returns>
		internal bool Save (){
            // Returns false both for a duplicate and for any exception, so a caller cannot tell
            // the two apart.
            try {
				if(CheckIfExists())
					return false;

				return base.Save("GALTETOR_CurrentRecords");
			} catch (Exception) {
				return false;
			}
		}

		/// <summary>
		/// Matches on serial number and both times; any exception during the query returns true,
		/// which makes Save return false without calling the base Save.
		/// </summary>
		private bool CheckIfExists () {
			try {
				using (SQLiteDatabase GALTETOR_Database = new SQLiteDatabase()){
					SQLiteParameter[] parameters = new SQLiteParameter[]{
                        new SQLiteParameter("@SerialNumber", SerialNumber),
						new SQLiteParameter("@START_TIME", START_TIME),
						new SQLiteParameter("@END_TIME", END_TIME)
					};
					// The serial and the times must match exactly.
					DataTable dt = GALTETOR_Database.GetDataTable(
						"select * from GALTETOR_CurrentRecords "+
						"where SerialNumber = @SerialNumber and "+
						"START_TIME = @START_TIME and END_TIME = @END_TIME",
						parameters
					);
					return dt.Rows.Count > 0;
				}
			} catch (Exception) {
				return true;
			}
		}

		public override string ToString ()
		{
            // Concatenating END_TIME uses the current culture's date format; on any exception the
            // message goes to the console and an empty string is returned.
            try {
                return "Current - SN: " + SerialNumber +
                    ", END_TIME: " + END_TIME + ", AVG_IL1: " + AVG_IL1 +
                    " RecordIndex: " + RecordIndex;
            } catch (Exception ex) {
                Console.WriteLine(
                    GetType().FullName + "." + MethodBase.GetCurrentMethod().Name + "() - ex: " + ex.Message);
                return string.Empty;
            }
		}

		/// <summary>
		/// Does nothing unless the instance has been disposed, in which case it throws.
		/// </summary>
		internal void Free (){
            if(_isDisposed)
                throw new ObjectDisposedException("CurrentRecord");
		}

		/// <summary>
		/// Dispose(true) only sets the flag, and SuppressFinalize then keeps the finalizer from
		/// running for this instance.
		/// </summary>
		public void Dispose (){
            Dispose (true);
            GC.SuppressFinalize(this);
        }

        ~CurrentRecord() {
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
