/*
 * Turns the sixteen holding registers read from Modbus addresses 0x07D0-0x07DF into device
 * identity fields: hex ID strings, a serial number, dotted version strings, plain numeric versions
 * and two dates. All of these are parsed once, in the constructor. Adjacent register pairs are
 * merged through Decoder.TwoUShortToUInt before being formatted or converted. ToString prints the
 * parsed fields, and the Model property looks up a family and model name from the device ID plus
 * version digits. The disposal members only keep a flag that Free checks; no field holds anything
 * to release.
 */
using LogReaderNET.Generic;
using LogReaderNET.Interfaces;
using ModbusFT.Common;
using NLog;
using System;

namespace MPR34X_CL.Generic
{
    /// <summary>
    /// ModbusFT table (0x07D0 - 0x07DF) vazir bilgisi
    /// </summary>
    public class DeviceInfo : IDisposable, IDeviceInfo
    {
        /// <summary>
        /// Static, so every DeviceInfo instance writes to this one class logger, including
        /// constructor failures.
        /// </summary>
        private static NLog.Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Set by Dispose(bool) and never cleared, so once an instance is disposed, Free throws on
        /// every later call.
        /// </summary>
        private bool _isDisposed;

        /// <summary>
        /// SUBELI_CIHAZ_TANIMLAYICI : modbus adres (dmi: 0x07D0)
        /// </summary>
        public string DeviceId { get; private set; }
        /// <summary>
        /// CIHAZ_VERSIYON_NO : modbus adres (dmi: 0x07D1)
        /// </summary>
        public string DeviceVersionNo { get; private set; }
        /// <summary>
        /// MPR-34 seri no : modbus adres (dmi: 0x07D2 - 0x07D3)
        /// </summary>
        public uint SerialNumber { get; private set; }
        /// <summary>
        /// YAZILIM_VERSIYONU : modbus adres (dmi: 0x07D4 - 0x07D5)
        /// </summary>
        public string SoftwareVersion { get; private set; }
        /// <summary>
        /// DONANIM_VERSIYONU : modbus adres (dmi: 0x07D6 - 0x07D7)
        /// </summary>
        public string HardwareVersion { get; private set; }
        /// <summary>
        /// MODBUS_TABLOSU_VERSIYONU : modbus adres (dmi: 0x07D8 - 0x07D9)
        /// </summary>
        public string ModbusTableVersion { get; private set; }
        /// <summary>
        /// BOOT_LOADER_VERSIYONU : modbus adres (dmi: 0x07DA - 0x07DB)
        /// </summary>
        public string BootLoaderVersion { get; private set; }
        /// <summary>
        /// URETIM_TARIHI : modbus adres (dmi: 0x07DC - 0x07DD)
        /// </summary>
        public DateTime FabricationDate { get; private set; }
        /// <summary>
        /// KALIBRASYON_TARIHI : modbus adres (dmi: 0x07DE - 0x07DF)
        /// </summary>
        public DateTime CalibrationDate { get; private set; }

        /// <summary>
        /// Constructor ModbusFT table (0x07D0 - 0x07DF) vazir bilgisi
        /// </summary>
        /// <param name="buf">ushort array: 0x07D0-0x07DF modbus holding okuma sonuc buffer 16 ushort</param>
        public DeviceInfo(ushort[] buf)
        {
            // Any exception here, such as a null buf or one with fewer than 16 elements, is logged
            // and swallowed, so the constructor still returns. Properties assigned before the
            // failure keep their values. The rest stay at their defaults: null strings, 0, and
            // default(DateTime).
            try
            {
                // The Decoder only lives for the parsing below and is disposed when the block
                // ends, even if parsing throws.
                using (Decoder decoder = new Decoder())
                {
                    // "X4" always gives four uppercase hex digits for a ushort, so register 0x0201
                    // becomes "0201". The Substring below takes its first two characters, the high
                    // byte, "02".
                    string deviceIdVersion = buf[1].ToString("X4");
                    // Uppercase hex matters because CreateModelInfo compares against uppercase
                    // case labels. For example, register 0xA106 gives "A106", and with version
                    // "03" the lookup key becomes "A10603".
                    DeviceId = buf[0].ToString("X4"); // len = 4
                    DeviceVersionNo = deviceIdVersion.Length > 2 ? deviceIdVersion.Substring(0, 2) : "xxxx"; 
                    // The serial number is the two registers buf[2] and buf[3] merged into one
                    // uint by the decoder. Word order is whatever TwoUShortToUInt applies.
                    SerialNumber = decoder.TwoUShortToUInt(buf[2], buf[3]);

                    byte[] bytes;
                    // On a little-endian platform, GetBytes puts the least significant byte first.
                    // A merged value of 0x00010203 therefore gives bytes {03, 02, 01, 00}.
                    bytes = BitConverter.GetBytes(decoder.TwoUShortToUInt(buf[4], buf[5]));
                    if (bytes.Length == 4)
                    {
                        // Builds "major.minor.patch" from bytes 2, 1 and 0, each zero-padded to
                        // two digits; the top byte (bytes[3]) is not shown. For the example above
                        // the result is "01.02.03".
                        SoftwareVersion = bytes[2].ToString("D2") + "." + bytes[1].ToString("D2") + "." + bytes[0].ToString("D2");
                    }

                    // Uses the same byte layout and formatting as the software version, applied to
                    // registers 6 and 7.
                    bytes = BitConverter.GetBytes(decoder.TwoUShortToUInt(buf[6], buf[7]));
                    if (bytes.Length == 4)
                    {
                        // Read as "byte2.byte1.byte0" in the same way. Values above 99 in any byte
                        // print as three digits, because "D2" only sets a minimum width.
                        HardwareVersion = bytes[2].ToString("D2") + "." + bytes[1].ToString("D2") + "." + bytes[0].ToString("D2");
                    }

                    // Unlike the software and hardware versions, these two are plain decimal
                    // renderings of the whole merged uint. For example, 0x00000102 prints as
                    // "258", not dotted.
                    ModbusTableVersion = Convert.ToString(decoder.TwoUShortToUInt(buf[8], buf[9]));
                    BootLoaderVersion = Convert.ToString(decoder.TwoUShortToUInt(buf[10], buf[11]));
                    // Both dates are merged the same way and passed to the decoder's
                    // UnixTimeStampToDateTime. The resulting DateTime kind and offset depend on
                    // that method.
                    FabricationDate = decoder.UnixTimeStampToDateTime(decoder.TwoUShortToUInt(buf[12], buf[13]));
                    CalibrationDate = decoder.UnixTimeStampToDateTime(decoder.TwoUShortToUInt(buf[14], buf[15]));

                }
            }
            catch (Exception ex)
            {
                // The logger receives the full exception, while the console line below carries
                // only the type name and the message.
                logger.Error(ex);
                Console.WriteLine(this.GetType().FullName + " - ex: " + ex.Message);
            }
        }

        /// <summary>
        /// Lists the parsed fields, one per line. SerialNumber is not included. The dates are
        /// concatenated with the current culture's default DateTime format, so the output text
        /// varies by machine locale. Null strings left by a failed parse print as empty.
        /// </summary>
        public override string ToString()
        {
            return "DEVICE_ID: " + DeviceId + Environment.NewLine +
                   "DEVICE_VERSION_NO: " + DeviceVersionNo + Environment.NewLine +
                   "SOFTWARE_VERSION: " + SoftwareVersion + Environment.NewLine +
                   "HARDWARE_VERSION: " + HardwareVersion + Environment.NewLine +
                   "MODBUS_TABLE_VERSION: " + ModbusTableVersion + Environment.NewLine +
                   "BOOT_LOADER_VERSION: " + BootLoaderVersion + Environment.NewLine +
                   "FABRICATION_DATE: " + FabricationDate + Environment.NewLine +
                   "CALIBRATION_DATE: " + CalibrationDate;
        }

        /// <summary>
        /// Acts only as a guard: it does nothing while the instance is live and throws
        /// ObjectDisposedException once Dispose or the finalizer has run.
        /// </summary>
        internal void Free()
        {
            if (_isDisposed)
            {
                throw new ObjectDisposedException("DeviceInfo");
            }
        }

        //Implement IDisposable.
        public void Dispose()
        {
            // Dispose(true) only sets the flag. SuppressFinalize afterwards stops the finalizer
            // from running Dispose(false) again later.
            Dispose(true);
            //This object will be cleaned up by the Dispose method. 
            //Therefore, you should call GC.SupressFinalize to
            //take this object off the finalization queue 
            //and prevent finalization code for this object
            //from executing a second time.
            GC.SuppressFinalize(this);
        }

        // Use C# destructor syntax for finalization code.
        // This destructor will run only if the Dispose method 
        // does not get called.
        ~DeviceInfo()
        {
            // Do not re-create Dispose clean-up code here.
            // Calling Dispose(false) is optimal in terms of
            // readability and maintainability.
            Dispose(false);
        }

        // Dispose(bool disposing) executes in two distinct scenarios.
        // If disposing equals true, the method has been called directly
        // or indirectly by a user's code.
        // If disposing equals false, the method has been called by the 
        // runtime from inside the finalizer.
        protected virtual void Dispose(bool disposedStatus)
        {
            // Check to see if Dispose has already been called.
            if (!_isDisposed)
            {
                // The disposedStatus argument is not read, so explicit disposal and finalization
                // behave the same way. A second call finds the flag already set and changes
                // nothing.
                _isDisposed = true;
            }
        }

        //Model properties:

        public LogReaderNET.Generic.ModelInfo Model { get { return CreateModelInfo(); } }

        /// <summary>
        /// Runs on every read of Model, so each access builds a new ModelInfo. The key passed in is
        /// six characters: DeviceId's four hex digits followed by DeviceVersionNo's two. The switch
        /// then compares the DeviceModel that ModelInfo exposes against fixed codes.
        /// </summary>
        private LogReaderNET.Generic.ModelInfo CreateModelInfo()
        {
            ModelInfo model = new ModelInfo(this.DeviceId + this.DeviceVersionNo);
            // Matching is exact and case-sensitive. Each case calls SetModel with a manufacturer
            // string, a family string and a model name, and codes not listed fall through to the
            // default.
            switch (model.DeviceModel)
            {
                // The A131 codes share one family string with the A107 block further down. Their
                // version digits run from 01 to 0A, and 06 through 0A are the -D variants of 01
                // through 05.
                case "A13101":
                    model.SetModel("MPR", "MPR4x", "MPR-14S");
                    break;
                case "A13102":
                    model.SetModel("MPR", "MPR4x", "MPR-15S-22");
                    break;
                case "A13103":
                    model.SetModel("MPR", "MPR4x", "MPR-16S-21");
                    break;
                case "A13104":
                    model.SetModel("MPR", "MPR4x", "MPR-17S-23");
                    break;
                case "A13105":
                    model.SetModel("MPR", "MPR4x", "MPR-18S-32");
                    break;
                case "A13106":
                    model.SetModel("MPR", "MPR4x", "MPR-14S-D");
                    break;
                case "A13107":
                    model.SetModel("MPR", "MPR4x", "MPR-15S-22-D");
                    break;
                case "A13108":
                    model.SetModel("MPR", "MPR4x", "MPR-16S-21-D");
                    break;
                case "A13109":
                    model.SetModel("MPR", "MPR4x", "MPR-17S-23-D");
                    break;
                case "A1310A":
                    model.SetModel("MPR", "MPR4x", "MPR-18S-32-D");
                    break;
                // Codes that start with A109 all share one family string. Their version digits
                // skip values such as 06 and 08 through 0B, so those combinations reach the
                // default.
                case "A10902":
                    model.SetModel("MPR", "MPR2x", "MPR-25S-22");
                    break;
                case "A10903":
                    model.SetModel("MPR", "MPR2x", "MPR-26S-21");
                    break;
                case "A10904":
                    model.SetModel("MPR", "MPR2x", "MPR-27S-23");
                    break;
                case "A10905":
                    model.SetModel("MPR", "MPR2x", "MPR-28S-32");
                    break;
                case "A10907":
                    model.SetModel("MPR", "MPR2x", "MPR-26S-21-PM");
                    break;
                case "A1090C":
                    model.SetModel("MPR", "MPR2x", "MPR-25S-22-D");
                    break;
                case "A1090D":
                    model.SetModel("MPR", "MPR2x", "MPR-26S-21-CT25");
                    break;
                case "A1090E":
                    model.SetModel("MPR", "MPR2x", "MPR-26S-21-D");
                    break;
                case "A1090F":
                    model.SetModel("MPR", "MPR2x", "MPR-26S-21-D-CT25");
                    break;
                case "A10910":
                    model.SetModel("MPR", "MPR2x", "MPR-26S-21-D-PM");
                    break;
                case "A10911":
                    model.SetModel("MPR", "MPR2x", "MPR-27S-23-D");
                    break;
                case "A10912":
                    model.SetModel("MPR", "MPR2x", "MPR-28S-32-D");
                    break;
                // The A106 block uses even version digits only, except for A10612, which appears
                // near the end of the switch under a different family string.
                case "A10603":
                    model.SetModel("MPR", "MPR3x", "MPR-34S-11");
                    break;
                case "A10605":
                    model.SetModel("MPR", "MPR3x", "MPR-34S-20");
                    break;
                case "A10606":
                    model.SetModel("MPR", "MPR3x", "MPR-32S");
                    break;
                case "A10608":
                    model.SetModel("MPR", "MPR3x", "MPR-32S-PM");
                    break;
                case "A1060A":
                    model.SetModel("MPR", "MPR3x", "MPR-34S-11-PM");
                    break;
                case "A1060C":
                    model.SetModel("MPR", "MPR3x", "MPR-34S-20-PM");
                    break;
                case "A1060E":
                    model.SetModel("MPR", "MPR3x", "MPR-34S-11-CT25");
                    break;
                // This is the largest group. It mixes base models, -D, -OG, -CT25 and -PM
                // variants, and the codes jump from 12 to 18 and from 1E to 30.
                case "A10702":
                    model.SetModel("MPR", "MPR4x", "MPR-45S");
                    break;
                case "A10704":
                    model.SetModel("MPR", "MPR4x", "MPR-45SE");
                    break;
                case "A10706":
                    model.SetModel("MPR", "MPR4x", "MPR-46S");
                    break;
                case "A10708":
                    model.SetModel("MPR", "MPR4x", "MPR-47S-D");
                    break;
                case "A10709":
                    model.SetModel("MPR", "MPR4x", "MPR-47S");
                    break;
                case "A1070A":
                    model.SetModel("MPR", "MPR4x", "MPR-47SE");
                    break;
                case "A1070B":
                    model.SetModel("MPR", "MPR4x", "MPR-42-OGT");
                    break;
                case "A1070C":
                    model.SetModel("MPR", "MPR4x", "MPR-42-D-OG");
                    break;
                case "A1070D":
                    model.SetModel("MPR", "MPR4x", "MPR-45S-OG");
                    break;
                case "A1070E":
                    model.SetModel("MPR", "MPR4x", "MPR-45S-D-OG");
                    break;
                case "A1070F":
                    model.SetModel("MPR", "MPR4x", "MPR-46S-OG");
                    break;
                case "A10710":
                    model.SetModel("MPR", "MPR4x", "MPR-46S-D-OG");
                    break;
                case "A10711":
                    model.SetModel("MPR", "MPR4x", "MPR-47S-OG");
                    break;
                case "A10712":
                    model.SetModel("MPR", "MPR4x", "MPR-47S-D-OG");
                    break;
                case "A10718":
                    model.SetModel("MPR", "MPR4x", "MPR-45S-D");
                    break;
                case "A1071A":
                    model.SetModel("MPR", "MPR4x", "MPR-46S-D");
                    break;
                case "A1071B":
                    model.SetModel("MPR", "MPR4x", "MPR-47S-CT25");
                    break;
                case "A1071C":
                    model.SetModel("MPR", "MPR4x", "MPR-47S-PM");
                    break;
                case "A1071D":
                    model.SetModel("MPR", "MPR4x", "MPR-47S-D-CT25");
                    break;
                case "A1071E":
                    model.SetModel("MPR", "MPR4x", "MPR-47S-D-PM");
                    break;
                case "A10730":
                    model.SetModel("MPR", "MPR4x", "MPR-47S-Class 0,5");
                    break;
                case "A10731":
                    model.SetModel("MPR", "MPR4x", "MPR-46S-L(KEMASIZ)");
                    break;
                case "A10732":
                    model.SetModel("MPR", "MPR4x", "MPR-47S-L");
                    break;
                // The A110 codes use a family string of their own, even though their model names
                // follow the A106 naming with an -M suffix.
                case "A11002":
                    model.SetModel("MPR", "MBS3x", "MPR-32S-M");
                    break;
                case "A11004":
                    model.SetModel("MPR", "MBS3x", "MPR-34S-11-M");
                    break;
                case "A11006":
                    model.SetModel("MPR", "MBS3x", "MPR-34S-20-M");
                    break;
                // The last three version digits of the A111 group are listed separately, even
                // though the cases below map to identical strings.
                case "A11101":
                    model.SetModel("MPR", "Ixvilix3x", "IXVILIX-LCD72-485-IO");
                    break;
                case "A11102":
                    model.SetModel("MPR", "Ixvilix3x", "IXVILIX-LCD72-485");
                    break;
                // Gives the same family and model name as A11102, so the two codes cannot be told
                // apart from the resulting ModelInfo.
                case "A11103":
                    model.SetModel("MPR", "Ixvilix3x", "IXVILIX-LCD72-485");
                    break;
                // The A112, A113 and A115 groups each set their own family string. Within A115,
                // version 01 and version 02 land in different families.
                case "A11201":
                    model.SetModel("MPR", "Ixtatix4x", "B-RALLAREX F3N300");
                    break;
                case "A11202":
                    model.SetModel("MPR", "Ixtatix4x", "B-RALLAREX F3N400");
                    break;
                case "A11301":
                    model.SetModel("MPR", "Ralderel4x", "CALBERIX 412055");
                    break;
                case "A11302":
                    model.SetModel("MPR", "Ralderel4x", "CALBERIX 412056");
                    break;
                case "A11501":
                    model.SetModel("MPR", "Lannerel4x", "LANNEREL VELRIVIA LOQ-35R");
                    break;
                case "A11502":
                    model.SetModel("MPR", "Lannerel2x", "LANNEREL VELRIVIA LOQ-14R-11");
                    break;
                // These two codes sit at the end, each with a separate family string from its A106
                // or A107 neighbours.
                case "A10612":
                    model.SetModel("MPR", "YSPR3x", "YSPR-34S-11");
                    break;
                case "A10723":
                    model.SetModel("MPR", "YSPR4x", "YSPR-45S");
                    break;

                // Unknown codes, including any key built from the default null strings after a
                // failed parse, get all three model fields set to null, and the ModelInfo is still
                // returned.
                default:
                    model.SetModel(null, null, null);
                    break;
            }

            // The ModelInfo is always returned and never null, so callers must check its fields to
            // tell an unknown device apart.
            return model;
        }
    }
}
