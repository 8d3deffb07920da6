/*
 * Turns raw numeric event fields from the device into readable values: a code becomes an event
 * type, a source word becomes phase or origin text, and a parameter becomes flag names.
 * EventSource and EventParameter take an event type, such as one returned by EventType, and choose
 * their decoding by it. Each converter catches exceptions, logs them and returns the value it held
 * when the exception occurred. Helper and Converters hold no state beyond a disposed flag, which
 * only Free checks.
 */
using System;
using System.Globalization;
using NLog;

namespace MPR34X_CL.Common
{
    internal class Helper : IDisposable
    {
        private bool _isDisposed;

        internal void Free()
        {
            if (this._isDisposed)
                throw new ObjectDisposedException("Helper");
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~Helper()
        {
            this.Dispose(false);
        }

        protected virtual void Dispose(bool disposedStatus)
        {
            if (this._isDisposed)
                return;
            this._isDisposed = true;
        }

		public class Converters : IDisposable
		{
			private static Logger logger = LogManager.GetCurrentClassLogger();
			private bool _isDisposed;
			/// <summary>
			/// Codes step by 256: 0 is POR, 256 Interrupt, and so on up to 2304 Reset. Codes 1536
			/// to 1539 all give Alarm, and any other code, e.g. 1540, gives Undefined.
			/// </summary>
			public Enums.EventType EventType(uint eventType)
			{
				Enums.EventType eventType1 = Enums.EventType.POR;
				try
				{
					switch (eventType)
					{
						case 0:
							eventType1 = Enums.EventType.POR;
							break;
						case 256:
							eventType1 = Enums.EventType.Interrupt;
							break;
						case 512:
							eventType1 = Enums.EventType.SInterrupt;
							break;
						case 768:
							eventType1 = Enums.EventType.TInterrupt;
							break;
						case 1024:
							eventType1 = Enums.EventType.Sag;
							break;
						case 1280:
							eventType1 = Enums.EventType.Swell;
							break;
						case 1536:
						case 1537:
						case 1538:
						case 1539:
							eventType1 = Enums.EventType.Alarm;
							break;
						case 1792:
							eventType1 = Enums.EventType.Time;
							break;
						case 2048:
							eventType1 = Enums.EventType.Setup;
							break;
						case 2304:
							eventType1 = Enums.EventType.Reset;
							break;
						default:
							eventType1 = Enums.EventType.Undefined;
							break;
					}
				}
				catch (Exception ex)
				{
					logger.Error(ex);
					Console.WriteLine("ex: " + ex.Message);
				}
				return eventType1;
			}

			/// <summary>
			/// Returns "None" for POR, for types not listed, and for origin codes not listed.
			/// </summary>
			public string EventSource(Enums.EventType eventType, uint eventSource)
			{
				string str = "None";
				try
				{
					switch (eventType)
					{
						case Enums.EventType.POR:
							str = "None";
							break;
						case Enums.EventType.Interrupt:
						case Enums.EventType.SInterrupt:
						case Enums.EventType.TInterrupt:
						case Enums.EventType.Sag:
						case Enums.EventType.Swell:
						case Enums.EventType.Alarm:
							// For phase-related types, the source is written as at least four hex
							// digits. The first two digits and the next two are each decoded by
							// PhaseSelector. Example: 0x0503 gives "0503", the high part 5 gives
							// "H13", the low part 3 gives "L12", and the result is "H13,L12".
							string hex = eventSource.ToString("X4");
							int highMask;
							int lowMask;
							string high = string.Empty;
							string low = string.Empty;
							if (int.TryParse(hex.Substring(0, 2), NumberStyles.HexNumber, null, out highMask))
							{
								high = this.PhaseSelector(highMask);
								// A high part above 15 comes back as bare "POR" with no H prefix,
								// and the low part then gets no L prefix either.
								if (high != string.Empty && high != "POR")
									high = "H" + high;
							}
							if (int.TryParse(hex.Substring(2, 2), NumberStyles.HexNumber, null, out lowMask))
							{
								low = this.PhaseSelector(lowMask);
								// The comma is only added when both parts are non-empty, so 0x0003
								// gives "L12" alone.
								if (low != string.Empty && low != "POR" && high != "POR")
								{
									low = "L" + low;
									if (high != string.Empty)
										low = "," + low;
								}
							}
							str = high + low;
							break;
						case Enums.EventType.Time:
						case Enums.EventType.Setup:
						case Enums.EventType.Reset:
							// Origin codes for Time, Setup and Reset events: 1 means User, 2
							// Communication and 128 POR.
							switch (eventSource)
							{
								case 1:
									str = "User";
									break;
								case 2:
									str = "Communication";
									break;
								case 128:
									str = "POR";
									break;
							}
							break;
					}
				}
				catch (Exception ex)
				{
					logger.Error(ex);
					Console.WriteLine("ex: " + ex.Message);
				}
				return str;
			}

			/// <summary>
			/// Bits 1, 2, 4 and 8 stand for phases 1 to 4, e.g. 13 (1+4+8) gives "134". Values
			/// outside 0 to 15 give "POR".
			/// </summary>
			public string PhaseSelector(int value)
			{
				string str = string.Empty;
				try
				{
					switch (value)
					{
						// An empty result lets EventSource drop that byte entirely.
						case 0:
							str = string.Empty;
							break;
						case 1:
							str = "1";
							break;
						case 2:
							str = "2";
							break;
						case 3:
							str = "12";
							break;
						case 4:
							str = "3";
							break;
						case 5:
							str = "13";
							break;
						case 6:
							str = "23";
							break;
						case 7:
							str = "123";
							break;
						case 8:
							str = "4";
							break;
						case 9:
							str = "14";
							break;
						case 10:
							str = "24";
							break;
						case 11:
							str = "124";
							break;
						case 12:
							str = "34";
							break;
						case 13:
							str = "134";
							break;
						case 14:
							str = "234";
							break;
						case 15:
							str = "1234";
							break;
						default:
							str = "POR";
							break;
					}
				}
				catch (Exception ex)
				{
					logger.Error(ex);
					Console.WriteLine("ex: " + ex.Message);
				}
				return str;
			}

			/// <summary>
			/// For Alarm, the value is cast to the enum and its name is returned, or the number as
			/// text if no member matches. For Reset, each of the low nine bits adds a flag name.
			/// Other types are checked only against the Alarm and Reset parameter values.
			/// </summary>
			public string EventParameter(Enums.EventType eventType, uint eventParameter)
			{
				string eventParameter1 = string.Empty;
				try
				{
					switch (eventType)
					{
						case Enums.EventType.Alarm:
							eventParameter1 = Convert.ToString((Enums.EventParameter)eventParameter);
							break;
						case Enums.EventType.Reset:
							// The binary string is read back as a decimal integer and padded to
							// nine digits, so character 8 is bit 0 and character 0 is bit 8.
							// Example: 5 gives "101", then "000000101", which yields MMaxR and
							// MDemandR. From 1024 upward the digit string overflows Int32; the
							// exception is caught and an empty string is returned.
							if (Convert.ToInt32(Convert.ToString((long)eventParameter, 2)).ToString("D9").Substring(8, 1) == "1")
								eventParameter1 += "EventParameter_MMaxR,";
							if (Convert.ToInt32(Convert.ToString((long)eventParameter, 2)).ToString("D9").Substring(7, 1) == "1")
								eventParameter1 += "EventParameter_MMinR,";
							if (Convert.ToInt32(Convert.ToString((long)eventParameter, 2)).ToString("D9").Substring(6, 1) == "1")
								eventParameter1 += "EventParameter_MDemandR,";
							if (Convert.ToInt32(Convert.ToString((long)eventParameter, 2)).ToString("D9").Substring(5, 1) == "1")
								eventParameter1 += "EventParameter_MMaxDemandR,";
							if (Convert.ToInt32(Convert.ToString((long)eventParameter, 2)).ToString("D9").Substring(4, 1) == "1")
								eventParameter1 += "EventParameter_MEnergyR,";
							if (Convert.ToInt32(Convert.ToString((long)eventParameter, 2)).ToString("D9").Substring(3, 1) == "1")
								eventParameter1 += "EventParameter_MGeneratorR,";
							if (Convert.ToInt32(Convert.ToString((long)eventParameter, 2)).ToString("D9").Substring(2, 1) == "1")
								eventParameter1 += "EventParameter_MTariffR,";
							if (Convert.ToInt32(Convert.ToString((long)eventParameter, 2)).ToString("D9").Substring(1, 1) == "1")
								eventParameter1 += "EventParameter_MPulseR,";
							if (Convert.ToInt32(Convert.ToString((long)eventParameter, 2)).ToString("D9").Substring(0, 1) == "1")
								eventParameter1 += "EventParameter_MHourR,";
							// Drops the trailing comma. If no flag is set, the result stays empty.
							if (eventParameter1 != string.Empty)
								eventParameter1 = eventParameter1.Substring(0, eventParameter1.Length - 1);
							break;
						default:
							switch (eventParameter)
							{
								case (uint)Enums.EventParameter.EventParameter_Alarm:
									eventParameter1 = Convert.ToString(Enums.EventParameter.EventParameter_Alarm);
									break;
								case (uint)Enums.EventParameter.EventParameter_Reset:
									eventParameter1 = Convert.ToString(Enums.EventParameter.EventParameter_Reset);
									break;
								default:
									eventParameter1 = Convert.ToString(Enums.EventParameter.EventParameter_None);
									break;
							}
							break;
					}
				}
				catch (Exception ex)
				{
					logger.Error(ex);
					Console.WriteLine("ex: " + ex.Message);
				}
				return eventParameter1.ToString();
			}

			/// <summary>
			/// Throws ObjectDisposedException after disposal; otherwise does nothing.
			/// </summary>
			internal void Free()
			{
				if (this._isDisposed)
					throw new ObjectDisposedException("Converters");
			}

			public void Dispose()
			{
				this.Dispose(true);
				GC.SuppressFinalize(this);
			}

			~Converters()
			{
				this.Dispose(false);
			}

			protected virtual void Dispose(bool disposedStatus)
			{
				if (this._isDisposed)
					return;
				this._isDisposed = true;
			}
		}
	}
}
