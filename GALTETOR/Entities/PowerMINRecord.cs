using System;
using System.Data;
using System.Data.SQLite;
using System.Reflection;
using ModbusFT.Common;
using SQLiteDB;

namespace GALTETOR.Entities
{
    /// <summary>
    /// A per-minute record of minimum power readings. Its duplicate key is SerialNumber, START_TIME
    /// and END_TIME, with both times truncated to the minute.
    /// </summary>
    public class PowerMINRecord : RecordBase, IDisposable
    {
        private bool _isDisposed;

        internal string SerialNumber { get; set; }

        public DateTime START_TIME { get; set; }

        public DateTime END_TIME { get; set; }

        #region Timestamped

        public double MIN_L1IMPP { get; set; }
        public double MIN_L2IMPP { get; set; }
        public double MIN_L3IMPP { get; set; }
        public double MIN_SUMP { get; set; }
        public double MIN_SUMIMPP { get; set; }
        public double MIN_SUMEXPP { get; set; }

        public double MIN_L1VARP { get; set; }
        public double MIN_L2VARP { get; set; }
        public double MIN_L3VARP { get; set; }
        public double MIN_QSUMVARP { get; set; }
        public double MIN_Q1VARP { get; set; }
        public double MIN_Q2VARP { get; set; }
        public double MIN_Q3VARP { get; set; }
        public double MIN_Q4VARP { get; set; }

        public double MIN_Q1VAP { get; set; }
        public double MIN_Q2VAP { get; set; }
        public double MIN_Q3VAP { get; set; }
        public double MIN_QSUMVAP { get; set; }
        public double MIN_QSUMIMPVAP { get; set; }
        public double MIN_QSUMEXPVAP { get; set; }

        public double MIN_CL1IMPP { get; set; }
        public double MIN_CL2IMPP { get; set; }
        public double MIN_CL3IMPP { get; set; }
        public double MIN_CSUMP { get; set; }
        public double MIN_CSUMIMPP { get; set; }
        public double MIN_CSUMEXPP { get; set; }

        public double MIN_CL1VARP { get; set; }
        public double MIN_CL2VARP { get; set; }
        public double MIN_CL3VARP { get; set; }
        public double MIN_CQSUMVARP { get; set; }
        public double MIN_CQ1VARP { get; set; }
        public double MIN_CQ2VARP { get; set; }
        public double MIN_CQ3VARP { get; set; }
        public double MIN_CQ4VARP { get; set; }

        public double MIN_CL1VAP { get; set; }
        public double MIN_CL2VAP { get; set; }
        public double MIN_CL3VAP { get; set; }
        public double MIN_CQSUMVAP { get; set; }
        public double MIN_CQSUMIMPVAP { get; set; }
        public double MIN_CQSUMEXPVAP { get; set; }

        #endregion

        /// <summary>
        /// Needs at least 86 registers (indexes 0 to 85). There is no try/catch here, so a short
        /// buffer throws out of the constructor.
        /// </summary>
        public PowerMINRecord(string serialNumber, ushort[] buf)
        {
            SerialNumber = serialNumber;

            using (var d = new Decoder())
            {
                END_TIME = d.UnixTimeStampToDateTime(d.TwoUShortToUInt(buf[0], buf[1]));
                START_TIME = d.UnixTimeStampToDateTime(d.TwoUShortToUInt(buf[2], buf[3]));
                // Registers 0 to 5 are the header. Each reading k (from 0) is a float at registers
                // 6+2k and 7+2k, passed higher index first. For example, MIN_SUMP is k = 3, which
                // gives (buf[13], buf[12]). Every reading is rounded to 2 decimals.
                RecordIndex = d.TwoUShortToUInt(buf[4], buf[5]);

                MIN_L1IMPP = Math.Round(d.TwoUShortToFloat(buf[7], buf[6]), 2);
                MIN_L2IMPP = Math.Round(d.TwoUShortToFloat(buf[9], buf[8]), 2);
                MIN_L3IMPP = Math.Round(d.TwoUShortToFloat(buf[11], buf[10]), 2);
                MIN_SUMP = Math.Round(d.TwoUShortToFloat(buf[13], buf[12]), 2);
                MIN_SUMIMPP = Math.Round(d.TwoUShortToFloat(buf[15], buf[14]), 2);
                MIN_SUMEXPP = Math.Round(d.TwoUShortToFloat(buf[17], buf[16]), 2);

                MIN_L1VARP = Math.Round(d.TwoUShortToFloat(buf[19], buf[18]), 2);
                MIN_L2VARP = Math.Round(d.TwoUShortToFloat(buf[21], buf[20]), 2);
                MIN_L3VARP = Math.Round(d.TwoUShortToFloat(buf[23], buf[22]), 2);
                MIN_QSUMVARP = Math.Round(d.TwoUShortToFloat(buf[25], buf[24]), 2);
                MIN_Q1VARP = Math.Round(d.TwoUShortToFloat(buf[27], buf[26]), 2);
                MIN_Q2VARP = Math.Round(d.TwoUShortToFloat(buf[29], buf[28]), 2);
                MIN_Q3VARP = Math.Round(d.TwoUShortToFloat(buf[31], buf[30]), 2);
                MIN_Q4VARP = Math.Round(d.TwoUShortToFloat(buf[33], buf[32]), 2);

                MIN_Q1VAP = Math.Round(d.TwoUShortToFloat(buf[35], buf[34]), 2);
                MIN_Q2VAP = Math.Round(d.TwoUShortToFloat(buf[37], buf[36]), 2);
                MIN_Q3VAP = Math.Round(d.TwoUShortToFloat(buf[39], buf[38]), 2);
                MIN_QSUMVAP = Math.Round(d.TwoUShortToFloat(buf[41], buf[40]), 2);
                MIN_QSUMIMPVAP = Math.Round(d.TwoUShortToFloat(buf[43], buf[42]), 2);
                MIN_QSUMEXPVAP = Math.Round(d.TwoUShortToFloat(buf[45], buf[44]), 2);

                MIN_CL1IMPP = Math.Round(d.TwoUShortToFloat(buf[47], buf[46]), 2);
                MIN_CL2IMPP = Math.Round(d.TwoUShortToFloat(buf[49], buf[48]), 2);
                MIN_CL3IMPP = Math.Round(d.TwoUShortToFloat(buf[51], buf[50]), 2);
                MIN_CSUMP = Math.Round(d.TwoUShortToFloat(buf[53], buf[52]), 2);
                MIN_CSUMIMPP = Math.Round(d.TwoUShortToFloat(buf[55], buf[54]), 2);
                MIN_CSUMEXPP = Math.Round(d.TwoUShortToFloat(buf[57], buf[56]), 2);

                MIN_CL1VARP = Math.Round(d.TwoUShortToFloat(buf[59], buf[58]), 2);
                MIN_CL2VARP = Math.Round(d.TwoUShortToFloat(buf[61], buf[60]), 2);
                MIN_CL3VARP = Math.Round(d.TwoUShortToFloat(buf[63], buf[62]), 2);
                MIN_CQSUMVARP = Math.Round(d.TwoUShortToFloat(buf[65], buf[64]), 2);
                MIN_CQ1VARP = Math.Round(d.TwoUShortToFloat(buf[67], buf[66]), 2);
                MIN_CQ2VARP = Math.Round(d.TwoUShortToFloat(buf[69], buf[68]), 2);
                MIN_CQ3VARP = Math.Round(d.TwoUShortToFloat(buf[71], buf[70]), 2);
                MIN_CQ4VARP = Math.Round(d.TwoUShortToFloat(buf[73], buf[72]), 2);

                MIN_CL1VAP = Math.Round(d.TwoUShortToFloat(buf[75], buf[74]), 2);
                MIN_CL2VAP = Math.Round(d.TwoUShortToFloat(buf[77], buf[76]), 2);
                MIN_CL3VAP = Math.Round(d.TwoUShortToFloat(buf[79], buf[78]), 2);
                MIN_CQSUMVAP = Math.Round(d.TwoUShortToFloat(buf[81], buf[80]), 2);
                MIN_CQSUMIMPVAP = Math.Round(d.TwoUShortToFloat(buf[83], buf[82]), 2);
                MIN_CQSUMEXPVAP = Math.Round(d.TwoUShortToFloat(buf[85], buf[84]), 2);
            }

            // Drops the seconds so a record matches its minute. For example, 10:15:42 becomes
            // 10:15:00. Milliseconds are left unchanged. Two records from the same minute share a
            // key, and the second one is not saved.
            if (START_TIME.Second != 0)
                START_TIME = START_TIME.AddSeconds(-START_TIME.Second);
            if (END_TIME.Second != 0)
                END_TIME = END_TIME.AddSeconds(-END_TIME.Second);
        }

        /// <summary>
        /// Stored times are used as they are, with no truncation to the minute. There is no
        /// try/catch, so any DBNull column throws out of the constructor.
        /// </summary>
        public PowerMINRecord(DataRow dr)
        {
            SerialNumber = Convert.ToString(dr["SerialNumber"]);
            END_TIME = Convert.ToDateTime(dr["END_TIME"]);
            START_TIME = Convert.ToDateTime(dr["START_TIME"]);

            MIN_L1IMPP = Convert.ToDouble(dr["MIN_L1IMPP"]);
            MIN_L2IMPP = Convert.ToDouble(dr["MIN_L2IMPP"]);
            MIN_L3IMPP = Convert.ToDouble(dr["MIN_L3IMPP"]);
            MIN_SUMP = Convert.ToDouble(dr["MIN_SUMP"]);
            MIN_SUMIMPP = Convert.ToDouble(dr["MIN_SUMIMPP"]);
            MIN_SUMEXPP = Convert.ToDouble(dr["MIN_SUMEXPP"]);

            MIN_L1VARP = Convert.ToDouble(dr["MIN_L1VARP"]);
            MIN_L2VARP = Convert.ToDouble(dr["MIN_L2VARP"]);
            MIN_L3VARP = Convert.ToDouble(dr["MIN_L3VARP"]);
            MIN_QSUMVARP = Convert.ToDouble(dr["MIN_QSUMVARP"]);
            MIN_Q1VARP = Convert.ToDouble(dr["MIN_Q1VARP"]);
            MIN_Q2VARP = Convert.ToDouble(dr["MIN_Q2VARP"]);
            MIN_Q3VARP = Convert.ToDouble(dr["MIN_Q3VARP"]);
            MIN_Q4VARP = Convert.ToDouble(dr["MIN_Q4VARP"]);

            MIN_Q1VAP = Convert.ToDouble(dr["MIN_Q1VAP"]);
            MIN_Q2VAP = Convert.ToDouble(dr["MIN_Q2VAP"]);
            MIN_Q3VAP = Convert.ToDouble(dr["MIN_Q3VAP"]);
            MIN_QSUMVAP = Convert.ToDouble(dr["MIN_QSUMVAP"]);
            MIN_QSUMIMPVAP = Convert.ToDouble(dr["MIN_QSUMIMPVAP"]);
            MIN_QSUMEXPVAP = Convert.ToDouble(dr["MIN_QSUMEXPVAP"]);

            MIN_CL1IMPP = Convert.ToDouble(dr["MIN_CL1IMPP"]);
            MIN_CL2IMPP = Convert.ToDouble(dr["MIN_CL2IMPP"]);
            MIN_CL3IMPP = Convert.ToDouble(dr["MIN_CL3IMPP"]);
            MIN_CSUMP = Convert.ToDouble(dr["MIN_CSUMP"]);
            MIN_CSUMIMPP = Convert.ToDouble(dr["MIN_CSUMIMPP"]);
            MIN_CSUMEXPP = Convert.ToDouble(dr["MIN_CSUMEXPP"]);

            MIN_CL1VARP = Convert.ToDouble(dr["MIN_CL1VARP"]);
            MIN_CL2VARP = Convert.ToDouble(dr["MIN_CL2VARP"]);
            MIN_CL3VARP = Convert.ToDouble(dr["MIN_CL3VARP"]);
            MIN_CQSUMVARP = Convert.ToDouble(dr["MIN_CQSUMVARP"]);
            MIN_CQ1VARP = Convert.ToDouble(dr["MIN_CQ1VARP"]);
            MIN_CQ2VARP = Convert.ToDouble(dr["MIN_CQ2VARP"]);
            MIN_CQ3VARP = Convert.ToDouble(dr["MIN_CQ3VARP"]);
            MIN_CQ4VARP = Convert.ToDouble(dr["MIN_CQ4VARP"]);

            MIN_CL1VAP = Convert.ToDouble(dr["MIN_CL1VAP"]);
            MIN_CL2VAP = Convert.ToDouble(dr["MIN_CL2VAP"]);
            MIN_CL3VAP = Convert.ToDouble(dr["MIN_CL3VAP"]);
            MIN_CQSUMVAP = Convert.ToDouble(dr["MIN_CQSUMVAP"]);
            MIN_CQSUMIMPVAP = Convert.ToDouble(dr["MIN_CQSUMIMPVAP"]);
            MIN_CQSUMEXPVAP = Convert.ToDouble(dr["MIN_CQSUMEXPVAP"]);

            RecordIndex = Convert.ToUInt32(dr["RecordIndex"]);
        }

        /// <summary>
        /// Returns false for a duplicate, for a failed existence check, or when saving throws.
        /// </summary>
        internal bool Save()
        {
            try
            {
                if (CheckIfExists())
                    return false;

                return Save("GALTETOR_PowerMINRecords");
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Type is not part of this key, unlike in EventRecord. A null table throws inside the try
        /// and so also returns true, which blocks the insert.
        /// </summary>
        private bool CheckIfExists()
        {
            try
            {
                using (var db = new SQLiteDatabase())
                {
                    var param = new[]
                    {
                        new SQLiteParameter("@SerialNumber") {Value = SerialNumber},
                        new SQLiteParameter("@START_TIME") {Value = START_TIME},
                        new SQLiteParameter("@END_TIME") {Value = END_TIME}
                    };

                    // The serial number must match exactly, not as a LIKE pattern.
                    var dt = db.GetDataTable("select * from GALTETOR_PowerMINRecords where " +
                                             "SerialNumber = @SerialNumber and " +
                                             "START_TIME = @START_TIME and " +
                                             "END_TIME = @END_TIME", param);

                    return dt.Rows.Count > 0;
                }
            }
            catch (Exception)
            {
                return true;
            }
        }

        public override string ToString()
        {
            try
            {
                return "PowerMIN - SN: " + SerialNumber + ", END_TIME: " + END_TIME + ", MIN_SUMP: " + MIN_SUMP +
                       " RecordIndex: " + RecordIndex;
            }
            catch (Exception ex)
            {
                Console.WriteLine(GetType().FullName + "." + MethodBase.GetCurrentMethod().Name + "() - ex: " +
                                  ex.Message);

                return string.Empty;
            }
        }

        /// <summary>
        /// Throws only after Dispose. Otherwise it does nothing.
        /// </summary>
        internal void Free()
        {
            if (!_isDisposed) return;

            throw new ObjectDisposedException("PowerMINRecord");
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~PowerMINRecord()
        {
            Dispose(false);
        }

        /// <summary>
        /// Only sets the flag, because there is nothing to release.
        /// </summary>
        protected virtual void Dispose(bool disposedStatus)
        {
            if (_isDisposed) return;

            _isDisposed = true;
        }
    }
}
