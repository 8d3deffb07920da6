/*
 * Reads a device's configuration over Modbus and exposes it as read-only properties. Construction
 * calls ReadNetworkSettings right away. It fetches three back-to-back register blocks of 46, 64
 * and 64 registers starting at 16385, joins them into one 174-register buffer and hands it to Set,
 * which decodes each setting from a pair of registers. A nonzero read result leaves every property
 * at its current value with no message. Exceptions are only written to the console, so the object
 * can come back with default or partly filled properties instead of throwing. The dispose members
 * only set a flag that Free checks.
 */
using System;
using System.Reflection;
using ModbusFT.Common;
using static GALTETOR.Common.Enums;
using ModbusFT;

namespace GALTETOR.Generic
{
    /// <summary>
    /// Every property has a private setter, so values change only through Set. Set is public and
    /// can be called again with a fresh 174-register buffer to overwrite them.
    /// </summary>
    public class NetworkSettings : IDisposable
    {
        #region Variables.

        /// <summary>
        /// Set once by Dispose(bool) and never cleared; Free throws when it is true.
        /// </summary>
        private bool _isDisposed;

        #endregion

        #region Properties.

        /// <summary>
        /// Each property below is filled from two consecutive 16-bit registers. Enum-typed ones are
        /// cast straight from the decoded number, so a value the enum does not define is kept as a
        /// bare number, not rejected.
        /// </summary>
        public NetworkType NetworkType { get; private set; }

        public VoltageTransformerPresent VoltageTransformerEnable { get; private set; }
        public float VoltageTransformerPrimaryValue { get; private set; }
        public float VoltageTransformerSecondaryValue { get; private set; }

        public float CurrentTransformerPrimaryValue { get; private set; }
        public CurrentTransformerSecondary CurrentTransformerSecondaryValue { get; private set; }
        public float CompensationCurrentTransformerPrimaryValue { get; private set; }
        public CurrentTransformerSecondary CompensationCurrentTransformerSecondaryValue { get; private set; }

        public float SystemNominalCurrentValue { get; private set; }
        public float SystemNominalVoltageValue { get; private set; }
        public SystemFrequency SystemNominalFrequencyValue { get; private set; }

        public CalculationMethod CalculationMethod { get; private set; }
        /// <summary>
        /// Minutes taken from the low 16 bits of the register pair; 0xFFFF gives a zero span, as
        /// TimeCalculator shows.
        /// </summary>
        public TimeSpan IDemandTime { get; private set; }
        public TimeSpan PDemandTime { get; private set; }

        public MenuLanguage MenuLanguage { get; private set; }
        public uint DisplayContrast { get; private set; }
        public DisplayBacklight DisplayBacklight { get; private set; }

        public uint GuiPassword { get; private set; }
        /// <summary>
        /// True for any nonzero register value, since Convert.ToBoolean treats every value except 0
        /// as true.
        /// </summary>
        public bool GuiPasswordEnable { get; private set; }

        public uint ProtocolSelection { get; private set; }
        public uint Modbus_JBUSAddress { get; private set; }
        public uint BaudRate { get; private set; }
        public uint Parity { get; private set; }

        /// <summary>
        /// Alarms 1 to 8 share one 16-register layout that Set decodes at offset 46 + 16 × (n − 1).
        /// The fields are enable, parameter, operant, on delay, off delay, hysteresis, high value
        /// and low value, two registers each.
        /// </summary>
        public AlarmStatus Alarm1Enable { get; private set; }
        public AlarmParameter Alarm1Parameter { get; private set; }
        public AlarmOperant Alarm1Operant { get; private set; }
        public uint Alarm1OnDelay { get; private set; }
        public uint Alarm1OffDelay { get; private set; }
        public float Alarm1Hysteresis { get; private set; }
        public float Alarm1HighValue { get; private set; }
        public float Alarm1LowValue { get; private set; }

        public AlarmStatus Alarm2Enable { get; private set; }
        public AlarmParameter Alarm2Parameter { get; private set; }
        public AlarmOperant Alarm2Operant { get; private set; }
        public uint Alarm2OnDelay { get; private set; }
        public uint Alarm2OffDelay { get; private set; }
        public float Alarm2Hysteresis { get; private set; }
        public float Alarm2HighValue { get; private set; }
        public float Alarm2LowValue { get; private set; }
        
        public AlarmStatus Alarm3Enable { get; private set; }
        public AlarmParameter Alarm3Parameter { get; private set; }
        public AlarmOperant Alarm3Operant { get; private set; }
        public uint Alarm3OnDelay { get; private set; }
        public uint Alarm3OffDelay { get; private set; }
        public float Alarm3Hysteresis { get; private set; }
        public float Alarm3HighValue { get; private set; }
        public float Alarm3LowValue { get; private set; }
        
        public AlarmStatus Alarm4Enable { get; private set; }
        public AlarmParameter Alarm4Parameter { get; private set; }
        public AlarmOperant Alarm4Operant { get; private set; }
        public uint Alarm4OnDelay { get; private set; }
        public uint Alarm4OffDelay { get; private set; }
        public float Alarm4Hysteresis { get; private set; }
        public float Alarm4HighValue { get; private set; }
        public float Alarm4LowValue { get; private set; }
        
        public AlarmStatus Alarm5Enable { get; private set; }
        public AlarmParameter Alarm5Parameter { get; private set; }
        public AlarmOperant Alarm5Operant { get; private set; }
        public uint Alarm5OnDelay { get; private set; }
        public uint Alarm5OffDelay { get; private set; }
        public float Alarm5Hysteresis { get; private set; }
        public float Alarm5HighValue { get; private set; }
        public float Alarm5LowValue { get; private set; }
        
        public AlarmStatus Alarm6Enable { get; private set; }
        public AlarmParameter Alarm6Parameter { get; private set; }
        public AlarmOperant Alarm6Operant { get; private set; }
        public uint Alarm6OnDelay { get; private set; }
        public uint Alarm6OffDelay { get; private set; }
        public float Alarm6Hysteresis { get; private set; }
        public float Alarm6HighValue { get; private set; }
        public float Alarm6LowValue { get; private set; }
        
        public AlarmStatus Alarm7Enable { get; private set; }
        public AlarmParameter Alarm7Parameter { get; private set; }
        public AlarmOperant Alarm7Operant { get; private set; }
        public uint Alarm7OnDelay { get; private set; }
        public uint Alarm7OffDelay { get; private set; }
        public float Alarm7Hysteresis { get; private set; }
        public float Alarm7HighValue { get; private set; }
        public float Alarm7LowValue { get; private set; }
        
        public AlarmStatus Alarm8Enable { get; private set; }
        public AlarmParameter Alarm8Parameter { get; private set; }
        public AlarmOperant Alarm8Operant { get; private set; }
        public uint Alarm8OnDelay { get; private set; }
        public uint Alarm8OffDelay { get; private set; }
        public float Alarm8Hysteresis { get; private set; }
        public float Alarm8HighValue { get; private set; }
        public float Alarm8LowValue { get; private set; }

        #endregion

        #region Constructors

        /// <summary>
        /// The read happens inside the constructor, so creating an instance performs Modbus traffic
        /// on the given connection. A failed read still returns an object.
        /// </summary>
        public NetworkSettings(Base modbus)
        {
            ReadNetworkSettings(modbus);
        }

        #endregion

        #region Methods

        /// <summary>
        /// The three blocks form one unbroken range of 174 registers, because 16385 + 46 = 16431
        /// and 16431 + 64 = 16495. Each read runs only if the previous one returned 0. Set is
        /// called only when all three did, so a single nonzero result leaves every property
        /// unchanged.
        /// </summary>
        internal void ReadNetworkSettings(Base modbus)
        {
            Console.WriteLine(@"/*************** ReadNetworkSettings ***************/");
            try
            {
                ushort[] bufMain = new ushort[46];
                ushort[] bufAlarm01to04 = new ushort[64];
                ushort[] bufAlarm05to08 = new ushort[64];
                // 46 + 64 + 64 = 174 entries, matching the highest index Set reads, 173.
                ushort[] bufTotal = new ushort[bufMain.Length + bufAlarm01to04.Length + bufAlarm05to08.Length];

                ushort result = modbus.ReadMultipleRegisters(16385, bufMain, (ushort)(bufMain.Length));

                if (result == 0)
                    result = modbus.ReadMultipleRegisters(16431, bufAlarm01to04, (ushort)(bufAlarm01to04.Length));
                if (result == 0)
                    result = modbus.ReadMultipleRegisters(16495, bufAlarm05to08, (ushort)(bufAlarm05to08.Length));

                // The copy order must follow register order: main block at 0–45, alarms 1–4 at
                // 46–109, alarms 5–8 at 110–173. These are the offsets Set decodes from.
                if (result == 0)
                {
                    bufMain.CopyTo(bufTotal, 0);
                    bufAlarm01to04.CopyTo(bufTotal, bufMain.Length);
                    bufAlarm05to08.CopyTo(bufTotal, bufMain.Length + bufAlarm01to04.Length);

                    Set(bufTotal);

                    Console.WriteLine();
                    // Prints only the main settings, because ToString leaves the alarm values out.
                    Console.WriteLine(ToString());
                }
            }
            catch (Exception ex)
            {
                // Any exception from the reads, the copy or the printing is only logged, so the
                // constructor never sees it.
                Console.WriteLine(GetType().FullName + "." + MethodBase.GetCurrentMethod().Name + @"() - ex: " + ex.Message);
            }
        }

        /// <summary>
        /// Decodes a buffer laid out as ReadNetworkSettings builds it. Integer and enum values pass
        /// their register pair in buffer order (buf[n], buf[n + 1]), while float values pass it
        /// reversed (buf[n + 1], buf[n]); keep that order when adding fields. The buffer needs at
        /// least 174 entries. A shorter one throws partway through and the exception is logged.
        /// Properties assigned before the failing index keep their new values, and the rest keep
        /// their old ones.
        /// </summary>
        public void Set(ushort[] buf)
        {
            try
            {
                using (Decoder decoder = new Decoder())
                {
                    NetworkType = (NetworkType)decoder.TwoUShortToUInt(buf[0], buf[1]);

                    VoltageTransformerEnable = (VoltageTransformerPresent) decoder.TwoUShortToUInt(buf[2], buf[3]);
                    VoltageTransformerPrimaryValue = decoder.TwoUShortToFloat(buf[5], buf[4]);
                    VoltageTransformerSecondaryValue = decoder.TwoUShortToFloat(buf[7], buf[6]);

                    CurrentTransformerPrimaryValue = decoder.TwoUShortToFloat(buf[9], buf[8]);
                    // The decoded float is cast to the enum, which drops any fractional part
                    // first; for example 5.0 becomes enum value 5.
                    CurrentTransformerSecondaryValue = (CurrentTransformerSecondary)decoder.TwoUShortToFloat(buf[11], buf[10]);
                    CompensationCurrentTransformerPrimaryValue = decoder.TwoUShortToFloat(buf[13], buf[12]);
                    CompensationCurrentTransformerSecondaryValue = (CurrentTransformerSecondary)decoder.TwoUShortToFloat(buf[15], buf[14]);

                    SystemNominalCurrentValue = decoder.TwoUShortToFloat(buf[17], buf[16]);
                    SystemNominalVoltageValue = decoder.TwoUShortToFloat(buf[19], buf[18]);
                    SystemNominalFrequencyValue = (SystemFrequency) decoder.TwoUShortToUInt(buf[20], buf[21]);

                    CalculationMethod = (CalculationMethod) decoder.TwoUShortToUInt(buf[22], buf[23]);
                    // The 32-bit value is narrowed to ushort, keeping only its low 16 bits;
                    // 0x0001000F becomes 15, which yields 15 minutes.
                    IDemandTime = TimeCalculator((ushort)decoder.TwoUShortToUInt(buf[24], buf[25]));
                    PDemandTime = TimeCalculator((ushort)decoder.TwoUShortToUInt(buf[26], buf[27]));

                    MenuLanguage = (MenuLanguage) decoder.TwoUShortToUInt(buf[28], buf[29]);
                    DisplayContrast = decoder.TwoUShortToUInt(buf[30], buf[31]);
                    DisplayBacklight = (DisplayBacklight) decoder.TwoUShortToUInt(buf[32], buf[33]);

                    GuiPassword = decoder.TwoUShortToUInt(buf[34], buf[35]);
                    GuiPasswordEnable = Convert.ToBoolean(decoder.TwoUShortToUInt(buf[36], buf[37]));

                    ProtocolSelection = decoder.TwoUShortToUInt(buf[38], buf[39]);
                    Modbus_JBUSAddress = decoder.TwoUShortToUInt(buf[40], buf[41]);
                    BaudRate = decoder.TwoUShortToUInt(buf[42], buf[43]);
                    Parity = decoder.TwoUShortToUInt(buf[44], buf[45]);

                    Alarm1Enable = (AlarmStatus)decoder.TwoUShortToUInt(buf[46], buf[47]);
                    Alarm1Parameter = (AlarmParameter) decoder.TwoUShortToUInt(buf[48], buf[49]);
                    Alarm1Operant = (AlarmOperant) decoder.TwoUShortToUInt(buf[50], buf[51]);
                    Alarm1OnDelay = decoder.TwoUShortToUInt(buf[52], buf[53]);
                    Alarm1OffDelay = decoder.TwoUShortToUInt(buf[54], buf[55]);
                    Alarm1Hysteresis = decoder.TwoUShortToFloat(buf[57], buf[56]);
                    Alarm1HighValue = decoder.TwoUShortToFloat(buf[59], buf[58]);
                    Alarm1LowValue = decoder.TwoUShortToFloat(buf[61], buf[60]);

                    Alarm2Enable = (AlarmStatus)decoder.TwoUShortToUInt(buf[62], buf[63]);
                    Alarm2Parameter = (AlarmParameter)decoder.TwoUShortToUInt(buf[64], buf[65]);
                    Alarm2Operant = (AlarmOperant)decoder.TwoUShortToUInt(buf[66], buf[67]);
                    Alarm2OnDelay = decoder.TwoUShortToUInt(buf[68], buf[69]);
                    Alarm2OffDelay = decoder.TwoUShortToUInt(buf[70], buf[71]);
                    Alarm2Hysteresis = decoder.TwoUShortToFloat(buf[73], buf[72]);
                    Alarm2HighValue = decoder.TwoUShortToFloat(buf[75], buf[74]);
                    Alarm2LowValue = decoder.TwoUShortToFloat(buf[77], buf[76]);

                    Alarm3Enable = (AlarmStatus)decoder.TwoUShortToUInt(buf[78], buf[79]);
                    Alarm3Parameter = (AlarmParameter) decoder.TwoUShortToUInt(buf[80], buf[81]);
                    Alarm3Operant = (AlarmOperant) decoder.TwoUShortToUInt(buf[82], buf[83]);
                    Alarm3OnDelay = decoder.TwoUShortToUInt(buf[84], buf[85]);
                    Alarm3OffDelay = decoder.TwoUShortToUInt(buf[86], buf[87]);
                    Alarm3Hysteresis = decoder.TwoUShortToFloat(buf[89], buf[88]);
                    Alarm3HighValue = decoder.TwoUShortToFloat(buf[91], buf[90]);
                    Alarm3LowValue = decoder.TwoUShortToFloat(buf[93], buf[92]);

                    Alarm4Enable = (AlarmStatus)decoder.TwoUShortToUInt(buf[94], buf[95]);
                    Alarm4Parameter = (AlarmParameter)decoder.TwoUShortToUInt(buf[96], buf[97]);
                    Alarm4Operant = (AlarmOperant)decoder.TwoUShortToUInt(buf[98], buf[99]);
                    Alarm4OnDelay = decoder.TwoUShortToUInt(buf[100], buf[101]);
                    Alarm4OffDelay = decoder.TwoUShortToUInt(buf[102], buf[103]);
                    Alarm4Hysteresis = decoder.TwoUShortToFloat(buf[105], buf[104]);
                    Alarm4HighValue = decoder.TwoUShortToFloat(buf[107], buf[106]);
                    Alarm4LowValue = decoder.TwoUShortToFloat(buf[109], buf[108]);

                    // Alarm 5 starts at 46 + 16 × 4 = 110, the first register copied from the
                    // third read block.
                    Alarm5Enable = (AlarmStatus)decoder.TwoUShortToUInt(buf[110], buf[111]);
                    Alarm5Parameter = (AlarmParameter)decoder.TwoUShortToUInt(buf[112], buf[113]);
                    Alarm5Operant = (AlarmOperant)decoder.TwoUShortToUInt(buf[114], buf[115]);
                    Alarm5OnDelay = decoder.TwoUShortToUInt(buf[116], buf[117]);
                    Alarm5OffDelay = decoder.TwoUShortToUInt(buf[118], buf[119]);
                    Alarm5Hysteresis = decoder.TwoUShortToFloat(buf[121], buf[120]);
                    Alarm5HighValue = decoder.TwoUShortToFloat(buf[123], buf[122]);
                    Alarm5LowValue = decoder.TwoUShortToFloat(buf[125], buf[124]);

                    Alarm6Enable = (AlarmStatus)decoder.TwoUShortToUInt(buf[126], buf[127]);
                    Alarm6Parameter = (AlarmParameter)decoder.TwoUShortToUInt(buf[128], buf[129]);
                    Alarm6Operant = (AlarmOperant)decoder.TwoUShortToUInt(buf[130], buf[131]);
                    Alarm6OnDelay = decoder.TwoUShortToUInt(buf[132], buf[133]);
                    Alarm6OffDelay = decoder.TwoUShortToUInt(buf[134], buf[135]);
                    Alarm6Hysteresis = decoder.TwoUShortToFloat(buf[137], buf[136]);
                    Alarm6HighValue = decoder.TwoUShortToFloat(buf[139], buf[138]);
                    Alarm6LowValue = decoder.TwoUShortToFloat(buf[141], buf[140]);

                    Alarm7Enable = (AlarmStatus)decoder.TwoUShortToUInt(buf[142], buf[143]);
                    Alarm7Parameter = (AlarmParameter)decoder.TwoUShortToUInt(buf[144], buf[145]);
                    Alarm7Operant = (AlarmOperant)decoder.TwoUShortToUInt(buf[146], buf[147]);
                    Alarm7OnDelay = decoder.TwoUShortToUInt(buf[148], buf[149]);
                    Alarm7OffDelay = decoder.TwoUShortToUInt(buf[150], buf[151]);
                    Alarm7Hysteresis = decoder.TwoUShortToFloat(buf[153], buf[152]);
                    Alarm7HighValue = decoder.TwoUShortToFloat(buf[155], buf[154]);
                    Alarm7LowValue = decoder.TwoUShortToFloat(buf[157], buf[156]);

                    Alarm8Enable = (AlarmStatus)decoder.TwoUShortToUInt(buf[158], buf[159]);
                    Alarm8Parameter = (AlarmParameter)decoder.TwoUShortToUInt(buf[160], buf[161]);
                    Alarm8Operant = (AlarmOperant)decoder.TwoUShortToUInt(buf[162], buf[163]);
                    Alarm8OnDelay = decoder.TwoUShortToUInt(buf[164], buf[165]);
                    Alarm8OffDelay = decoder.TwoUShortToUInt(buf[166], buf[167]);
                    // Alarm 8 ends at index 173, the last entry of the 174-register buffer.
                    Alarm8Hysteresis = decoder.TwoUShortToFloat(buf[169], buf[168]);
                    Alarm8HighValue = decoder.TwoUShortToFloat(buf[171], buf[170]);
                    Alarm8LowValue = decoder.TwoUShortToFloat(buf[173], buf[172]);
                }
            }
            catch (Exception ex)
            {
                // A short or null buffer ends up here, and the assignments already made are not
                // rolled back.
                Console.WriteLine(GetType().FullName + "." + MethodBase.GetCurrentMethod().Name + @"() - ex: " + ex.Message);
            }
        }

        /// <summary>
        /// Converts a minute count to a TimeSpan. 0xFFFF maps to a zero span and any other value to
        /// that many minutes, so 15 gives 00:15:00 and the largest, 65534, gives 45.12:14:00.
        /// </summary>
        private TimeSpan TimeCalculator(ushort timeEnum)
        {
            try
            {
                return timeEnum == 0xFFFF? new TimeSpan() : new TimeSpan(0, timeEnum, 0);
            }
            catch (Exception ex)
            {
                Console.WriteLine(GetType().FullName + "." + MethodBase.GetCurrentMethod().Name + @"() - ex: " + ex.Message);
                // If building the span throws, the fallback is one minute, not zero.
                return new TimeSpan(0, 1, 0);
            }
        }

        /// <summary>
        /// Builds a multi-line summary of the main settings, one tab-separated group per line; the
        /// eight alarm groups are left out. On an exception it logs the message and returns an
        /// empty string.
        /// </summary>
        public override string ToString()
        {
            try
            {
                return @"NetworkSettings - NetworkType: " + NetworkType + Environment.NewLine
                        +"VoltageTransformer - Enable: " + VoltageTransformerEnable + @"	 PrimaryValue: " + VoltageTransformerPrimaryValue + @"	 SecondaryValue: " + VoltageTransformerSecondaryValue + Environment.NewLine
                        +"CurrentTransformer - PrimaryValue: " + CurrentTransformerPrimaryValue + @"	 SecondaryValue: " + CurrentTransformerSecondaryValue + @"	 CompensationPrimaryValue: " + CompensationCurrentTransformerPrimaryValue + @"	 CompensationSecondaryValue: " + CompensationCurrentTransformerSecondaryValue + Environment.NewLine
                        +"SystemNominal - CurrentValue: " + SystemNominalCurrentValue + @"	 VoltageValue: " + SystemNominalVoltageValue + @"	 FrequencyValue: " + SystemNominalFrequencyValue + Environment.NewLine
                        +"Demand Time - I: " + IDemandTime + @"	 P: " + PDemandTime + Environment.NewLine
                        +@"CalculationMethod: " + CalculationMethod + @"	 MenuLanguage: " + MenuLanguage + @"	 DisplayContrast: " + DisplayContrast + @"	 DisplayBacklight: " + DisplayBacklight + Environment.NewLine
                        +"GuiPassword: " + GuiPassword + @"	 GuiPasswordEnable: " + GuiPasswordEnable + Environment.NewLine
                        +"Protokol - Selection: " + ProtocolSelection + @"	 Address: " + Modbus_JBUSAddress + @"	 BaudRate: " + BaudRate + @"	 Parity: " + Parity;

            }
            catch (Exception ex)
            {
                Console.WriteLine(GetType().FullName + "." + MethodBase.GetCurrentMethod().Name + @"() - ex: " + ex.Message);
                return string.Empty;
            }
        }

        /// <summary>
        /// Throws ObjectDisposedException once Dispose has run; on a live instance it has no
        /// effect.
        /// </summary>
        internal void Free()
        {
            if (_isDisposed)
                throw new ObjectDisposedException("NetworkSettings");
        }

        #region Destructors.

        /// <summary>
        /// After Dispose(true) sets the flag, SuppressFinalize keeps the finalizer from making a
        /// second pass.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~NetworkSettings()
        {
            Dispose(false);
        }

        /// <summary>
        /// Both the explicit path and the finalizer path only set _isDisposed. The flag turns
        /// repeat calls into no-ops, and there are no other resources here to release.
        /// </summary>
        protected virtual void Dispose(bool disposedStatus)
        {
            if (!_isDisposed)
            {
                _isDisposed = true;
            }
        }

        #endregion
        #endregion
    }
}
