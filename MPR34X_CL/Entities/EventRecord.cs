using System;
using System.Data;
using System.Linq;
using System.Text;
using static MPR34X_CL.Common.Enums;
using SQLiteDB;
using ModbusFT.Common;
using System.Collections.Generic;
using static MPR34X_CL.Common.Helper;
using System.Data.SQLite;
using NLog;

namespace MPR34X_CL.Entities
{
    /// <summary>
    /// Event record
    /// </summary>
    public class EventRecord : IDisposable
    {
        #region [Field]
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        #endregion

        #region [Ctor]
        /// <summary>
        /// CTOR
        /// </summary>
        public EventRecord(string serialNumber, UInt16[] buf)
        {
            // Expects 19 registers: START_TIME first, then END_TIME. Any exception is logged and
            // stops parsing, and the remaining properties keep their defaults.
            try
            {
                this.SerialNumber = serialNumber;
                using (var dec = new ModbusFT.Common.Decoder())
                {
                    this.START_TIME = dec.UnixTimeStampToDateTime(dec.TwoUShortToUInt(buf[0], buf[1]));
                    this.END_TIME = dec.UnixTimeStampToDateTime(dec.TwoUShortToUInt(buf[2], buf[3]));
                    // Duration is read as a signed 32-bit value, unlike the unsigned timestamps.
                    this.Duration = dec.TwoUShortToInt(buf[4], buf[5]);
                    this.Cycle = buf[6];
                    this.Type = buf[7];
                    this.Source = buf[8];
                    this.Param = buf[9];
                    // Float pairs are passed with the higher register first (11, 10), the opposite
                    // of the integer pairs above. Swapping them changes the decoded value. High
                    // and Low are rounded to 1 place, HighValue and LowValue to 3.
                    this.High = Math.Round(dec.TwoUShortToFloat(buf[11], buf[10]), 1);
                    this.Low = Math.Round(dec.TwoUShortToFloat(buf[13], buf[12]), 1);
                    this.HighValue = Math.Round(dec.TwoUShortToFloat(buf[15], buf[14]), 3);
                    this.LowValue = Math.Round(dec.TwoUShortToFloat(buf[17], buf[16]), 3);
                }
                // The index is a single 16-bit register here, not a pair as in CurrentRecord.
                this.RecordIndex = buf[18];

                // A start stamp falling in 1970, the Unix epoch year (e.g. a zero register pair),
                // counts as missing. The start is set equal to the end and Duration to 0, so the
                // duplicate check and any later display use the end time.
                if (this.START_TIME.Year == 1970)
                {
                    this.START_TIME = this.END_TIME;
                    this.Duration = 0;
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                Console.WriteLine("ex: " + ex.Message);
            }
        }

        /// <summary>
        /// CTOR
        /// </summary>
        public EventRecord(DataRow dr)
        {
            // Only High and Low are null-checked (NULL -> NaN). A NULL in any other column throws,
            // and the exception is logged. RecordIndex is not stored and stays 0.
            try
            {
                this.SerialNumber = Convert.ToString(dr["SerialNumber"]);
                this.START_TIME = Convert.ToDateTime(dr["START_TIME"]);
                this.END_TIME = Convert.ToDateTime(dr["END_TIME"]);
                this.Duration = Convert.ToInt32(dr["Duration"]);
                this.Cycle = Convert.ToUInt16(dr["Cycle"]);
                this.Type = Convert.ToUInt16(dr["Type"]);
                this.Source = Convert.ToUInt16(dr["Source"]);
                this.Param = Convert.ToUInt16(dr["Param"]);
                this.High = dr["High"] != DBNull.Value ? Convert.ToDouble(dr["High"]) : Double.NaN;
                this.Low = dr["Low"] != DBNull.Value ? Convert.ToDouble(dr["Low"]) : Double.NaN;
                this.HighValue = Convert.ToDouble(dr["HighValue"]);
                this.LowValue = Convert.ToDouble(dr["LowValue"]);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                Console.WriteLine("ex: " + ex.Message);
            }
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
        /// Duration
        /// </summary>
        public int Duration { get; set; }

        /// <summary>
        /// Cycle
        /// </summary>
        public UInt16 Cycle { get; set; }

        /// <summary>
        /// Type
        /// </summary>
        public EventType TypeResource
        {
            // Recomputed through Converters on every read. Nothing is cached.
            get
            {
                using (var convert = new Converters())
                    return convert.EventType(this.Type);
            }
        }
        /// <summary>
        /// Private, but Save's reflection includes NonPublic properties, so it is still stored as
        /// column "Type". The same holds for Source, Param, High, Low, HighValue and LowValue.
        /// </summary>
        private UInt16 Type { get; set; }

        /// <summary>
        /// Source
        /// </summary>
        public string SourceResource
        {
            get
            {
                // The text for a source depends on the event type, so TypeResource is resolved
                // first.
                using (var convert = new Converters())
                    return convert.EventSource(TypeResource,this.Source);
            }
        }
        private UInt16 Source { get; set; }

        /// <summary>
        /// Parameter
        /// </summary>
        public string Parameter
        {
            get
            {
                using (var convert = new Converters())
                    return convert.EventParameter(TypeResource, this.Param);
            }
        }
        private UInt16 Param { get; set; }

        /// <summary>
        /// The meaning of these four values depends on the event type; Description shows how each
        /// type labels them.
        /// </summary>
        private double High { get; set; }
        private double Low { get; set; }
        private double HighValue { get; set; }
        private double LowValue { get; set; }

        /// <summary>
        /// Record description
        /// </summary>
        public string Description
        {
            // For types without a case the text is empty. On an exception the text built so far is
            // returned.
            get
            {
                var desc = string.Empty;
                try
                {
                    switch (this.TypeResource)
                    {
                        case EventType.Alarm:
                            switch(this.Type)
                            {
                                // Only these two codes add a threshold. Other alarm codes start
                                // directly with LowValue.
                                case 1537: //lowAlarm
                                    desc += "LowTreshold: " + this.Low;
                                    break;
                                case 1538: //highAlarm
                                    desc += "HighTreshold: " + this.High;
                                    break;
                            }
                            // The separator is added only when a threshold was written, e.g. code
                            // 1537 with Low 10.5, LowValue 9.8, HighValue 11.2 gives "LowTreshold:
                            // 10.5 - LowValue: 9.8 - HighValue: 11.2".
                            desc += $"{(desc != String.Empty ? " - " : "")}LowValue: {this.LowValue}";
                            desc += " - HighValue: " + this.HighValue;
                            break;
                        case EventType.Swell:
                            // For a swell the four values are reused as the L1, L2 and L3 maxima
                            // plus the level.
                            desc +=  "L1MaxValue: "+this.High;
                            desc += " - L2MaxValue: "+this.Low;
                            desc += " - L3MaxValue: "+this.HighValue;
                            desc += " - SwellLevel: "+this.LowValue;
                            break;
                        case EventType.Sag:
                        case EventType.Interrupt:
                        case EventType.SInterrupt:
                        case EventType.TInterrupt:
                            desc += "L1MinValue: "+this.High;
                            desc += " - L2MinValue: "+this.Low;
                            desc += " - L3MinValue: "+this.HighValue;
                            // For a sag the same LowValue slot is labelled SagLevel. For every
                            // interruption type it is labelled InterruptionLevel.
                            desc += $" - {(this.TypeResource == EventType.Sag ? "SagLevel: " : "InterruptionLevel: ")}{this.LowValue}";
                            break;
                    }
                }
                catch (Exception ex)
                {
                    logger.Error(ex);
                    Console.WriteLine("ex: " + ex.Message);
                }
                return desc;
            }
        }

        /// <summary>
        /// Record index
        /// </summary>
        internal UInt16 RecordIndex { get; set; }
        #endregion

        #region [Internal Methods]
        /// <summary>
        /// Computed properties must stay in this exclusion list, or they would be sent as columns.
        /// The private raw fields (Type, Source, Param, High, Low, HighValue, LowValue) are stored
        /// through NonPublic. Returns false for a duplicate and for any failure alike.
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
                        .Where(
                            q =>
                                q.Name != "RecordIndex" && q.Name != "TypeResource" && q.Name != "SourceResource" && q.Name != "Parameter" &&
                                q.Name != "HighResource" && q.Name != "LowResource" && q.Name != "Description");
                    foreach (var prop in propList)
                        param.Add(prop.Name, prop.GetValue(this, null));

                    db.Insert("EventRecords", param);
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The duplicate key adds Type to serial and times, so events with the same times but
        /// different types are kept separately. The serial is matched exactly. A query error
        /// returns false, and Save then still tries the insert.
        /// </summary>
        private bool CheckIfExists()
        {
            try
            {
                using (var db = new SQLiteDatabase())
                {
                    SQLiteParameter[] param = {
                                                  new SQLiteParameter("@SerialNumber") { Value = this.SerialNumber },
                                                  new SQLiteParameter("@START_TIME") { Value = this.START_TIME },
                                                  new SQLiteParameter("@END_TIME") { Value = this.END_TIME },
                                                  new SQLiteParameter("@Type") { Value = this.Type }
                                              };
                    return db.GetDataTable("select * from EventRecords where SerialNumber = @SerialNumber and START_TIME = @START_TIME and END_TIME = @END_TIME and Type = @Type", param).Rows.Count > 0;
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
            return $"Event - Start: {START_TIME}, End: {END_TIME}, Type: {TypeResource}";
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
                throw new ObjectDisposedException("EventRecord");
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
        ~EventRecord()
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
