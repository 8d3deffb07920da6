/*
 * Holds ten double values for one interval of one serial number, built either from a buffer of
 * 16-bit words or from a stored database row. The buffer path decodes the times, the index and the
 * float values with the ModbusFT Decoder, and then trims the seconds from both times. The row path
 * reads the same values back by column name. Save inserts the record into GALTETOR_ProfileRecords
 * through RecordBase, but only when CheckIfExists finds no row with the same serial number and
 * time window.
 */
using System;
using System.Linq;
using System.Text;
using System.Data;
using ModbusFT.Common;
using System.Reflection;

namespace GALTETOR.Entities
{
	public class ProfileRecord : RecordBase, IDisposable
	{
		#region Fields

		private bool _isDisposed;

		#endregion

		#region Properties

		internal string SerialNumber { get; set; }
		public DateTime START_TIME { get; set; }
		public DateTime END_TIME { get; set; }

		public double ImWh { get; set; }
		public double ExWh { get; set; }
		public double ImIndVARh { get; set; }
		public double ExIndVARh { get; set; }
		public double ExCapVARh { get; set; }
		public double ImCapVARh { get; set; }
		public double ImVAh { get; set; }
		public double ExVAh { get; set; }
		public double GenImWh { get; set; }
		public double GenExWh { get; set; }

		#endregion

		#region Constructors

		/// <summary>
		/// buf needs at least 26 words, indices 0 to 25. A shorter array throws
		/// IndexOutOfRangeException, since nothing here catches it.
		/// </summary>
		public ProfileRecord(string serialNumber, ushort[] buf)
		{
			this.SerialNumber = serialNumber;

			using (ModbusFT.Common.Decoder decoder = new ModbusFT.Common.Decoder())
			{
				this.END_TIME = decoder.UnixTimeStampToDateTime(decoder.TwoUShortToUInt(buf[0], buf[1]));
				this.START_TIME = decoder.UnixTimeStampToDateTime(decoder.TwoUShortToUInt(buf[2], buf[3]));
				this.RecordIndex = decoder.TwoUShortToUInt(buf[4], buf[5]);

				// Each float is decoded with the higher-index word passed first, the reverse of
				// the order used for the times and the index above. The result is rounded to two
				// places, so a decoded 1234.5678 is stored as 1234.57.
				this.ImWh = Math.Round(decoder.TwoUShortToFloat(buf[7], buf[6]), 2);
				this.ExWh = Math.Round(decoder.TwoUShortToFloat(buf[9], buf[8]), 2);
				this.ImIndVARh = Math.Round(decoder.TwoUShortToFloat(buf[11], buf[10]), 2);
				this.ExIndVARh = Math.Round(decoder.TwoUShortToFloat(buf[13], buf[12]), 2);
				this.ExCapVARh = Math.Round(decoder.TwoUShortToFloat(buf[15], buf[14]), 2);
				this.ImCapVARh = Math.Round(decoder.TwoUShortToFloat(buf[17], buf[16]), 2);
				this.ImVAh = Math.Round(decoder.TwoUShortToFloat(buf[19], buf[18]), 2);
				this.ExVAh = Math.Round(decoder.TwoUShortToFloat(buf[21], buf[20]), 2);
				this.GenImWh = Math.Round(decoder.TwoUShortToFloat(buf[23], buf[22]), 2);
				this.GenExWh = Math.Round(decoder.TwoUShortToFloat(buf[25], buf[24]), 2);
			}

			// Drops the seconds, so 10:15:42 becomes 10:15:00. CheckIfExists compares times
			// exactly, so readings of one interval that differ only in seconds match the same row.
			// Fractions of a second are left as they are.
			if (this.START_TIME.Second != 0)
				this.START_TIME = this.START_TIME.AddSeconds(-this.START_TIME.Second);
			if (this.END_TIME.Second != 0)
				this.END_TIME = this.END_TIME.AddSeconds(-this.END_TIME.Second);
		}

		/// <summary>
		/// Each named column must exist and hold a convertible value. A missing column throws
		/// ArgumentException and a DBNull value throws InvalidCastException, with no catch here.
		/// Seconds are not trimmed on this path.
		/// </summary>
		public ProfileRecord(DataRow dr)
		{
			this.SerialNumber = Convert.ToString(dr["SerialNumber"]);
			this.END_TIME = Convert.ToDateTime(dr["END_TIME"]);
			this.START_TIME = Convert.ToDateTime(dr["START_TIME"]);
			this.ImWh = Convert.ToDouble(dr["ImWh"]);
			this.ExWh = Convert.ToDouble(dr["ExWh"]);
			this.ImIndVARh = Convert.ToDouble(dr["ImIndVARh"]);
			this.ExIndVARh = Convert.ToDouble(dr["ExIndVARh"]);
			this.ExCapVARh = Convert.ToDouble(dr["ExCapVARh"]);
			this.ImCapVARh = Convert.ToDouble(dr["ImCapVARh"]);
			this.ImVAh = Convert.ToDouble(dr["ImVAh"]);
			this.ExVAh = Convert.ToDouble(dr["ExVAh"]);
			this.GenImWh = Convert.ToDouble(dr["GenImWh"]);
			this.GenExWh = Convert.ToDouble(dr["GenExWh"]);
			this.RecordIndex = Convert.ToUInt32(dr["RecordIndex"]);
		}
		#endregion

		#region Methods
		/// <summary>
		/// Returns false both for an existing duplicate and for any failure, so false alone does
		/// not say which of the two happened.
		/// </summary>
		internal bool Save()
		{
			try
			{
				if (!CheckIfExists())
					return Save("GALTETOR_ProfileRecords");

				return false;
			}
			catch (Exception)
			{
				return false;
			}
		}

		private bool CheckIfExists()
		{
			try
			{
				using (SQLiteDB.SQLiteDatabase db = new SQLiteDB.SQLiteDatabase())
				{
					System.Data.SQLite.SQLiteParameter[] sqlParams = new System.Data.SQLite.SQLiteParameter[3]
					{
						new System.Data.SQLite.SQLiteParameter("@SerialNumber"){Value = this.SerialNumber},
						new System.Data.SQLite.SQLiteParameter("@START_TIME"){Value = this.START_TIME},
						new System.Data.SQLite.SQLiteParameter("@END_TIME"){Value = this.END_TIME},
					};

					// The serial number must match exactly; RecordIndex is not part of the match.
					return db.GetDataTable("select * from GALTETOR_ProfileRecords where SerialNumber = @SerialNumber and START_TIME = @START_TIME and END_TIME = @END_TIME", sqlParams).Rows.Count > 0;
				}
			}
			catch (Exception)
			{
				// A failed lookup counts as an existing row, so Save skips the insert and returns
				// false.
				return true;
			}
		}

		public override string ToString()
		{
			try
			{
				return "Profile - SN: " + this.SerialNumber + ", RecordIndex: " + this.RecordIndex + ", END_TIME: " + this.END_TIME + ", ImWh: " + this.ImWh + " RecordIndex: " + this.RecordIndex;
			}
			catch (Exception ex)
			{
				Console.WriteLine(this.GetType().FullName + "." + MethodInfo.GetCurrentMethod().Name + "() - ex: " + ex.Message);
				return string.Empty;
			}
		}
		#endregion

		#region IDisposable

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
