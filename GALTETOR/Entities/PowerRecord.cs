/*
 * Combines three records, one of minimum values, one of average values and one of maximum values,
 * into a single flat record that can be saved as one row. The constructor copies each MIN_
 * property from the first record, each AVG_ property from the second and each MAX_ property from
 * the third. It takes the serial number and time window from the minimum record alone.
 * RecordBase.Save builds its column list by reflection over this type's properties, so every
 * property here becomes a column in that insert, including the internal SerialNumber and the
 * inherited RecordIndex. The IDisposable members only track a disposed flag.
 */
using System;
using System.Reflection;

namespace GALTETOR.Entities
{
	/// <summary>
	/// Inherits RecordIndex and Save(tableName) from RecordBase. No table name appears in this
	/// class, so whoever saves a PowerRecord chooses the table.
	/// </summary>
	public class PowerRecord : RecordBase, IDisposable
	{
		#region Fields

		/// <summary>
		/// Set by Dispose(bool) and checked by Free. Because it is a field and not a property, it
		/// is left out of the reflected column list in RecordBase.Save.
		/// </summary>
		private bool _isDisposed;

		#endregion

		#region Properties

		/// <summary>
		/// Internal, yet still written to the database, because RecordBase.Save asks reflection for
		/// non-public properties too. Its value comes from minRecord only.
		/// </summary>
		internal string SerialNumber { get; set; }
		/// <summary>
		/// START_TIME and END_TIME are copied from minRecord alone, and the times of avgRecord and
		/// maxRecord are never read. A caller must therefore pass three records for the same
		/// interval, or the MIN_ times end up stored beside AVG_ and MAX_ values from another
		/// interval.
		/// </summary>
		public DateTime START_TIME { get; set; }
		public DateTime END_TIME { get; set; }

		/// <summary>
		/// The MIN_, AVG_ and MAX_ blocks each hold the same 40 names in the same order and differ
		/// only in prefix. Adding a name to one block means adding it here, in the matching source
		/// record and in the constructor, and it also adds a column to the insert.
		/// </summary>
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

		/// <summary>
		/// The second half of each block repeats the names with a C after the prefix. These are
		/// copied one to one like the rest, and no value is derived from another.
		/// </summary>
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

		/// <summary>
		/// Filled from avgRecord only.
		/// </summary>
		public double AVG_L1IMPP { get; set; }
		public double AVG_L2IMPP { get; set; }
		public double AVG_L3IMPP { get; set; }
		public double AVG_SUMP { get; set; }
		public double AVG_SUMIMPP { get; set; }
		public double AVG_SUMEXPP { get; set; }

		public double AVG_L1VARP { get; set; }
		public double AVG_L2VARP { get; set; }
		public double AVG_L3VARP { get; set; }
		public double AVG_QSUMVARP { get; set; }

		public double AVG_Q1VARP { get; set; }
		public double AVG_Q2VARP { get; set; }
		public double AVG_Q3VARP { get; set; }
		public double AVG_Q4VARP { get; set; }

		public double AVG_Q1VAP { get; set; }
		public double AVG_Q2VAP { get; set; }
		public double AVG_Q3VAP { get; set; }
		public double AVG_QSUMVAP { get; set; }
		public double AVG_QSUMIMPVAP { get; set; }
		public double AVG_QSUMEXPVAP { get; set; }

		public double AVG_CL1IMPP { get; set; }
		public double AVG_CL2IMPP { get; set; }
		public double AVG_CL3IMPP { get; set; }
		public double AVG_CSUMP { get; set; }
		public double AVG_CSUMIMPP { get; set; }
		public double AVG_CSUMEXPP { get; set; }

		public double AVG_CL1VARP { get; set; }
		public double AVG_CL2VARP { get; set; }
		public double AVG_CL3VARP { get; set; }
		public double AVG_CQSUMVARP { get; set; }

		public double AVG_CQ1VARP { get; set; }
		public double AVG_CQ2VARP { get; set; }
		public double AVG_CQ3VARP { get; set; }
		public double AVG_CQ4VARP { get; set; }

		public double AVG_CL1VAP { get; set; }
		public double AVG_CL2VAP { get; set; }
		public double AVG_CL3VAP { get; set; }
		public double AVG_CQSUMVAP { get; set; }
		public double AVG_CQSUMIMPVAP { get; set; }
		public double AVG_CQSUMEXPVAP { get; set; }

		/// <summary>
		/// Filled from maxRecord only.
		/// </summary>
		public double MAX_L1IMPP { get; set; }
		public double MAX_L2IMPP { get; set; }
		public double MAX_L3IMPP { get; set; }
		public double MAX_SUMP { get; set; }
		public double MAX_SUMIMPP { get; set; }
		public double MAX_SUMEXPP { get; set; }

		public double MAX_L1VARP { get; set; }
		public double MAX_L2VARP { get; set; }
		public double MAX_L3VARP { get; set; }
		public double MAX_QSUMVARP { get; set; }

		public double MAX_Q1VARP { get; set; }
		public double MAX_Q2VARP { get; set; }
		public double MAX_Q3VARP { get; set; }
		public double MAX_Q4VARP { get; set; }

		public double MAX_Q1VAP { get; set; }
		public double MAX_Q2VAP { get; set; }
		public double MAX_Q3VAP { get; set; }
		public double MAX_QSUMVAP { get; set; }
		public double MAX_QSUMIMPVAP { get; set; }
		public double MAX_QSUMEXPVAP { get; set; }

		public double MAX_CL1IMPP { get; set; }
		public double MAX_CL2IMPP { get; set; }
		public double MAX_CL3IMPP { get; set; }
		public double MAX_CSUMP { get; set; }
		public double MAX_CSUMIMPP { get; set; }
		public double MAX_CSUMEXPP { get; set; }

		public double MAX_CL1VARP { get; set; }
		public double MAX_CL2VARP { get; set; }
		public double MAX_CL3VARP { get; set; }
		public double MAX_CQSUMVARP { get; set; }

		public double MAX_CQ1VARP { get; set; }
		public double MAX_CQ2VARP { get; set; }
		public double MAX_CQ3VARP { get; set; }
		public double MAX_CQ4VARP { get; set; }

		public double MAX_CL1VAP { get; set; }
		public double MAX_CL2VAP { get; set; }
		public double MAX_CL3VAP { get; set; }
		public double MAX_CQSUMVAP { get; set; }
		public double MAX_CQSUMIMPVAP { get; set; }
		public double MAX_CQSUMEXPVAP { get; set; }

		#endregion

		#region Consturctors

		/// <summary>
		/// Copies each value into this object instead of keeping references to the three inputs.
		/// RecordIndex is not set here, so it stays 0 until it is assigned through its internal
		/// setter.
		/// </summary>
		public PowerRecord(PowerMINRecord minRecord, PowerAVGRecord avgRecord, PowerMAXRecord maxRecord)
		{
			// Any exception, such as one from a null argument, is written to the console and
			// thrown on, so no half-filled record is returned.
			try
			{
				// A null minRecord throws at this first read. A null avgRecord or maxRecord throws
				// only after the earlier blocks have been copied.
				this.SerialNumber = minRecord.SerialNumber;
				this.START_TIME = minRecord.START_TIME;
				this.END_TIME = minRecord.END_TIME;
				this.MIN_L1IMPP = minRecord.MIN_L1IMPP;
				this.MIN_L2IMPP = minRecord.MIN_L2IMPP;
				this.MIN_L3IMPP = minRecord.MIN_L3IMPP;
				this.MIN_SUMP = minRecord.MIN_SUMP;
				this.MIN_SUMIMPP = minRecord.MIN_SUMIMPP;
				this.MIN_SUMEXPP = minRecord.MIN_SUMEXPP;
				this.MIN_L1VARP = minRecord.MIN_L1VARP;
				this.MIN_L2VARP = minRecord.MIN_L2VARP;
				this.MIN_L3VARP = minRecord.MIN_L3VARP;
				this.MIN_QSUMVARP = minRecord.MIN_QSUMVARP;
				this.MIN_Q1VARP = minRecord.MIN_Q1VARP;
				this.MIN_Q2VARP = minRecord.MIN_Q2VARP;
				this.MIN_Q3VARP = minRecord.MIN_Q3VARP;
				this.MIN_Q4VARP = minRecord.MIN_Q4VARP;
				this.MIN_Q1VAP = minRecord.MIN_Q1VAP;
				this.MIN_Q2VAP = minRecord.MIN_Q2VAP;
				this.MIN_Q3VAP = minRecord.MIN_Q3VAP;
				this.MIN_QSUMVAP = minRecord.MIN_QSUMVAP;
				this.MIN_QSUMIMPVAP = minRecord.MIN_QSUMIMPVAP;
				this.MIN_QSUMEXPVAP = minRecord.MIN_QSUMEXPVAP;
				this.MIN_CL1IMPP = minRecord.MIN_CL1IMPP;
				this.MIN_CL2IMPP = minRecord.MIN_CL2IMPP;
				this.MIN_CL3IMPP = minRecord.MIN_CL3IMPP;
				this.MIN_CSUMP = minRecord.MIN_CSUMP;
				this.MIN_CSUMIMPP = minRecord.MIN_CSUMIMPP;
				this.MIN_CSUMEXPP = minRecord.MIN_CSUMEXPP;
				this.MIN_CL1VARP = minRecord.MIN_CL1VARP;
				this.MIN_CL2VARP = minRecord.MIN_CL2VARP;
				this.MIN_CL3VARP = minRecord.MIN_CL3VARP;
				this.MIN_CQSUMVARP = minRecord.MIN_CQSUMVARP;
				this.MIN_CQ1VARP = minRecord.MIN_CQ1VARP;
				this.MIN_CQ2VARP = minRecord.MIN_CQ2VARP;
				this.MIN_CQ3VARP = minRecord.MIN_CQ3VARP;
				this.MIN_CQ4VARP = minRecord.MIN_CQ4VARP;
				this.MIN_CL1VAP = minRecord.MIN_CL1VAP;
				this.MIN_CL2VAP = minRecord.MIN_CL2VAP;
				this.MIN_CL3VAP = minRecord.MIN_CL3VAP;
				this.MIN_CQSUMVAP = minRecord.MIN_CQSUMVAP;
				this.MIN_CQSUMIMPVAP = minRecord.MIN_CQSUMIMPVAP;
				this.MIN_CQSUMEXPVAP = minRecord.MIN_CQSUMEXPVAP;

				// The AVG_ block lines up name for name with the MIN_ block above, with the source
				// switched to avgRecord.
				this.AVG_L1IMPP = avgRecord.AVG_L1IMPP;
				this.AVG_L2IMPP = avgRecord.AVG_L2IMPP;
				this.AVG_L3IMPP = avgRecord.AVG_L3IMPP;
				this.AVG_SUMP = avgRecord.AVG_SUMP;
				this.AVG_SUMIMPP = avgRecord.AVG_SUMIMPP;
				this.AVG_SUMEXPP = avgRecord.AVG_SUMEXPP;
				this.AVG_L1VARP = avgRecord.AVG_L1VARP;
				this.AVG_L2VARP = avgRecord.AVG_L2VARP;
				this.AVG_L3VARP = avgRecord.AVG_L3VARP;
				this.AVG_QSUMVARP = avgRecord.AVG_QSUMVARP;
				this.AVG_Q1VARP = avgRecord.AVG_Q1VARP;
				this.AVG_Q2VARP = avgRecord.AVG_Q2VARP;
				this.AVG_Q3VARP = avgRecord.AVG_Q3VARP;
				this.AVG_Q4VARP = avgRecord.AVG_Q4VARP;
				this.AVG_Q1VAP = avgRecord.AVG_Q1VAP;
				this.AVG_Q2VAP = avgRecord.AVG_Q2VAP;
				this.AVG_Q3VAP = avgRecord.AVG_Q3VAP;
				this.AVG_QSUMVAP = avgRecord.AVG_QSUMVAP;
				this.AVG_QSUMIMPVAP = avgRecord.AVG_QSUMIMPVAP;
				this.AVG_QSUMEXPVAP = avgRecord.AVG_QSUMEXPVAP;
				this.AVG_CL1IMPP = avgRecord.AVG_CL1IMPP;
				this.AVG_CL2IMPP = avgRecord.AVG_CL2IMPP;
				this.AVG_CL3IMPP = avgRecord.AVG_CL3IMPP;
				this.AVG_CSUMP = avgRecord.AVG_CSUMP;
				this.AVG_CSUMIMPP = avgRecord.AVG_CSUMIMPP;
				this.AVG_CSUMEXPP = avgRecord.AVG_CSUMEXPP;
				this.AVG_CL1VARP = avgRecord.AVG_CL1VARP;
				this.AVG_CL2VARP = avgRecord.AVG_CL2VARP;
				this.AVG_CL3VARP = avgRecord.AVG_CL3VARP;
				this.AVG_CQSUMVARP = avgRecord.AVG_CQSUMVARP;
				this.AVG_CQ1VARP = avgRecord.AVG_CQ1VARP;
				this.AVG_CQ2VARP = avgRecord.AVG_CQ2VARP;
				this.AVG_CQ3VARP = avgRecord.AVG_CQ3VARP;
				this.AVG_CQ4VARP = avgRecord.AVG_CQ4VARP;
				this.AVG_CL1VAP = avgRecord.AVG_CL1VAP;
				this.AVG_CL2VAP = avgRecord.AVG_CL2VAP;
				this.AVG_CL3VAP = avgRecord.AVG_CL3VAP;
				this.AVG_CQSUMVAP = avgRecord.AVG_CQSUMVAP;
				this.AVG_CQSUMIMPVAP = avgRecord.AVG_CQSUMIMPVAP;
				this.AVG_CQSUMEXPVAP = avgRecord.AVG_CQSUMEXPVAP;

				this.MAX_L1IMPP = maxRecord.MAX_L1IMPP;
				this.MAX_L2IMPP = maxRecord.MAX_L2IMPP;
				this.MAX_L3IMPP = maxRecord.MAX_L3IMPP;
				this.MAX_SUMP = maxRecord.MAX_SUMP;
				this.MAX_SUMIMPP = maxRecord.MAX_SUMIMPP;
				this.MAX_SUMEXPP = maxRecord.MAX_SUMEXPP;
				this.MAX_L1VARP = maxRecord.MAX_L1VARP;
				this.MAX_L2VARP = maxRecord.MAX_L2VARP;
				this.MAX_L3VARP = maxRecord.MAX_L3VARP;
				this.MAX_QSUMVARP = maxRecord.MAX_QSUMVARP;
				this.MAX_Q1VARP = maxRecord.MAX_Q1VARP;
				this.MAX_Q2VARP = maxRecord.MAX_Q2VARP;
				this.MAX_Q3VARP = maxRecord.MAX_Q3VARP;
				this.MAX_Q4VARP = maxRecord.MAX_Q4VARP;
				this.MAX_Q1VAP = maxRecord.MAX_Q1VAP;
				this.MAX_Q2VAP = maxRecord.MAX_Q2VAP;
				this.MAX_Q3VAP = maxRecord.MAX_Q3VAP;
				this.MAX_QSUMVAP = maxRecord.MAX_QSUMVAP;
				this.MAX_QSUMIMPVAP = maxRecord.MAX_QSUMIMPVAP;
				this.MAX_QSUMEXPVAP = maxRecord.MAX_QSUMEXPVAP;
				this.MAX_CL1IMPP = maxRecord.MAX_CL1IMPP;
				this.MAX_CL2IMPP = maxRecord.MAX_CL2IMPP;
				this.MAX_CL3IMPP = maxRecord.MAX_CL3IMPP;
				this.MAX_CSUMP = maxRecord.MAX_CSUMP;
				this.MAX_CSUMIMPP = maxRecord.MAX_CSUMIMPP;
				this.MAX_CSUMEXPP = maxRecord.MAX_CSUMEXPP;
				this.MAX_CL1VARP = maxRecord.MAX_CL1VARP;
				this.MAX_CL2VARP = maxRecord.MAX_CL2VARP;
				this.MAX_CL3VARP = maxRecord.MAX_CL3VARP;
				this.MAX_CQSUMVARP = maxRecord.MAX_CQSUMVARP;
				this.MAX_CQ1VARP = maxRecord.MAX_CQ1VARP;
				this.MAX_CQ2VARP = maxRecord.MAX_CQ2VARP;
				this.MAX_CQ3VARP = maxRecord.MAX_CQ3VARP;
				this.MAX_CQ4VARP = maxRecord.MAX_CQ4VARP;
				this.MAX_CL1VAP = maxRecord.MAX_CL1VAP;
				this.MAX_CL2VAP = maxRecord.MAX_CL2VAP;
				this.MAX_CL3VAP = maxRecord.MAX_CL3VAP;
				this.MAX_CQSUMVAP = maxRecord.MAX_CQSUMVAP;
				this.MAX_CQSUMIMPVAP = maxRecord.MAX_CQSUMIMPVAP;
				this.MAX_CQSUMEXPVAP = maxRecord.MAX_CQSUMEXPVAP;
			}
			catch (Exception ex)
			{
				// Only the message is printed, without the exception type or stack trace. The bare
				// throw below keeps the original stack trace for the caller.
				Console.WriteLine("ex: " + ex.Message);
				throw;
			}
		}

		#endregion

		#region Methods

		public override string ToString()
		{
			try
			{
				// END_TIME is turned into text with the current culture's date format, so the
				// string can differ between machines. A record built by the constructor prints
				// RecordIndex 0 unless the index was set afterwards.
				return "Power - SN: " + this.SerialNumber + ", END_TIME: " + this.END_TIME + " RecordIndex: " + this.RecordIndex;
			}
			catch (Exception ex)
			{
				// Logs the failure with the runtime type and method name, then returns an empty
				// string, so ToString never throws to its caller.
				Console.WriteLine(this.GetType().FullName + "." + MethodInfo.GetCurrentMethod().Name + "() - ex: " + ex.Message);
				return string.Empty;
			}
		}
		#endregion

		#region IDisposable

		/// <summary>
		/// Throws ObjectDisposedException once Dispose has run and does nothing otherwise. It
		/// releases nothing itself, so it works only as a disposed-state check.
		/// </summary>
		internal void Free()
		{
			if (_isDisposed)
				throw new ObjectDisposedException("PowerRecord");
		}

		/// <summary>
		/// Runs Dispose(true) and then tells the runtime to skip the finalizer, so an explicitly
		/// disposed record is never finalized.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Runs only for an object whose Dispose was never called.
		/// </summary>
		~PowerRecord()
		{
			Dispose(false);
		}

		/// <summary>
		/// Disposing and finalizing do the same thing here: set _isDisposed once, and a second call
		/// finds it already set and changes nothing. An override in a derived class that does not
		/// call this method leaves the flag unset, so Free would never throw.
		/// </summary>
		protected virtual void Dispose(bool disposedStatus)
		{
			if (!_isDisposed)
			{
				_isDisposed = true;
			}
		}

		#endregion
	}
}
