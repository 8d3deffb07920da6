/*
 * Reads one block of sixteen holding registers from the device once, during construction, and
 * decodes it into the identity properties. Control runs from the constructor to ReadDeviceInfo and
 * then to Set. Any failure is printed to the console, and the properties not yet assigned keep
 * their defaults. Model builds a fresh ModelInfo from DeviceId and DeviceVersionNo on each access.
 * Disposal only sets a flag, which Free checks.
 */
#region

using System;
using System.Reflection;
using LogReaderNET.Generic;
using LogReaderNET.Interfaces;
using ModbusFT;
using ModbusFT.Common;

#endregion

namespace GALTETOR.Generic
{
    /// <summary>
    ///     <para>::: DeviceInfo.cs :::</para>
    ///     <para>
    ///         [class] handles reading of all device information located in Master Register Table such as
    ///         Serial Number, Fabrication Date, Software Version, Calibration Date, etc.
    ///     </para>
    ///     <para>Flow Diagram: Main => Device.cs => DeviceInfo.cs</para>
    /// </summary>
    public class DeviceInfo : IDisposable, IDeviceInfo
    {
        /// <summary>
        /// Set only by Dispose(bool); Free uses it to reject calls after disposal.
        /// </summary>
        private bool _isDisposed;

        public string DeviceId { get; private set; }

        public string DeviceVersionNo { get; private set; }

        /// <summary>
        /// Holds 0 when the two serial registers read back all ones.
        /// </summary>
        public uint SerialNumber { get; private set; }

        public string SoftwareVersion { get; private set; }

        public string HardwareVersion { get; private set; }

        public string ModbusTableVersion { get; private set; }

        public string BootLoaderVersion { get; private set; }

        /// <summary>
        /// Both dates fall back to 1970-01-01 when their register pair is all ones.
        /// </summary>
        public DateTime FabricationDate { get; private set; }

        public DateTime CalibrationDate { get; private set; }

        /// <summary>
        ///     EXEC CHAIN: Device.cs ::: Device(Modbus modbus) => new DeviceInfo(S)
        /// </summary>
        /// <param name="modbus"></param>
        public DeviceInfo(Base modbus)
        {
            // All properties are filled here, so a failed read leaves a usable object with null
            // strings, a zero serial and default dates.
            ReadDeviceInfo(modbus);
        }

        private void ReadDeviceInfo(Base modbus)
        {
            Console.WriteLine();
            Console.WriteLine("/*************** ReadDeviceInfo (GALTETOR) ***************/");
            try
            {
                // The sixteen words map in pairs onto the properties decoded by Set: id, version
                // number, serial, then four versions and two timestamps.
                var data = new ushort[16]; // equivalent to 32 bytes

                // Only a zero return value is treated as success; any other value skips decoding
                // and printing without reporting anything.
                if (modbus.ReadMultipleRegisters(60417, data, (ushort) data.Length, 1) == 0)
                {
                    Set(data);
                    Console.WriteLine();
                    Console.WriteLine(ToString());
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(GetType().FullName + "." + MethodBase.GetCurrentMethod().Name + "() - ex: " + ex.Message);
            }
        }

        private void Set(ushort[] buf)
        {
            try
            {
                // The decoder supplies both the register-pair combining and the Unix timestamp
                // conversion. It is disposed as soon as decoding ends.
                using (var decoder = new Decoder())
                {
                    // With the "X4" format a ushort always gives four hex digits, so the Length
                    // check on the next line always passes. The first two digits are the high
                    // byte, for example 0x0102 gives "0102" and then "01".
                    var deviceVersionNo = Convert.ToUInt16(buf[1]).ToString("X4");

                    DeviceId = Convert.ToUInt16(buf[0]).ToString("X4");
                    DeviceVersionNo = deviceVersionNo.Length > 2 ? deviceVersionNo.Substring(0, 2) : "xxxx";
                    // The pair is combined twice. The all-ones value UInt32.MaxValue is mapped to
                    // 0 instead of being reported as a serial number.
                    SerialNumber = decoder.TwoUShortToUInt(buf[2], buf[3]) != UInt32.MaxValue
                        ? decoder.TwoUShortToUInt(buf[2], buf[3])
                        : 0;

                    // encode MAJOR, MINOR & REVISION from the array bytes
                    byte[] inverseVers;

                    // SW
                    inverseVers = BitConverter.GetBytes(decoder.TwoUShortToUInt(buf[4], buf[5]));
                    // BitConverter.GetBytes on a uint always returns four bytes. On a
                    // little-endian host, index 0 is the lowest byte, so 0x00010203 formats as
                    // "01.02.03" and the top byte is dropped.
                    if (inverseVers.Length == 4)
                        SoftwareVersion = inverseVers[2].ToString("D2") + "." + inverseVers[1].ToString("D2") + "." +
                                          inverseVers[0].ToString("D2");
                    // HW
                    inverseVers = BitConverter.GetBytes(decoder.TwoUShortToUInt(buf[6], buf[7]));
                    if (inverseVers.Length == 4)
                        HardwareVersion = inverseVers[2].ToString("D2") + "." + inverseVers[1].ToString("D2") + "." +
                                          inverseVers[0].ToString("D2");
                    // MODBUS
                    inverseVers = BitConverter.GetBytes(decoder.TwoUShortToUInt(buf[8], buf[9]));
                    if (inverseVers.Length == 4)
                        ModbusTableVersion = inverseVers[2].ToString("D2") + "." + inverseVers[1].ToString("D2") + "." +
                                             inverseVers[0].ToString("D2");
                    // BOOT-LOADER
                    inverseVers = BitConverter.GetBytes(decoder.TwoUShortToUInt(buf[10], buf[11]));
                    if (inverseVers.Length == 4)
                        BootLoaderVersion = inverseVers[2].ToString("D2") + "." + inverseVers[1].ToString("D2") + "." +
                                            inverseVers[0].ToString("D2");

                    // encode Unix Timestamp
                    var fab = decoder.TwoUShortToUInt(buf[12], buf[13]);
                    var calib = decoder.TwoUShortToUInt(buf[14], buf[15]);

                    // An all-ones timestamp is treated as unset and becomes the Unix epoch, not a
                    // date about 136 years later.
                    FabricationDate = fab == UInt32.MaxValue
                        ? new DateTime(1970, 1, 1)
                        : decoder.UnixTimeStampToDateTime(fab);
                    CalibrationDate = calib == UInt32.MaxValue
                        ? new DateTime(1970, 1, 1)
                        : decoder.UnixTimeStampToDateTime(calib);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(GetType().FullName + "." + MethodBase.GetCurrentMethod().Name + "() - ex: " + ex.Message);
            }
        }

        public override string ToString()
        {
            try
            {
                // Dates are formatted with the current culture's DateTime format, so the output
                // text differs between machines.
                return "DEVICE_ID: " + DeviceId + Environment.NewLine +
                       "DEVICE_VERSION_NO: " + DeviceVersionNo + Environment.NewLine +
                       "SERIAL_NUMBER: " + SerialNumber + Environment.NewLine +
                       "SOFTWARE_VERSION: " + SoftwareVersion + Environment.NewLine +
                       "HARDWARE_VERSION: " + HardwareVersion + Environment.NewLine +
                       "MODBUS_TABLE_VERSION: " + ModbusTableVersion + Environment.NewLine +
                       "BOOT_LOADER_VERSION: " + BootLoaderVersion + Environment.NewLine +
                       "FABRICATION_DATE: " + FabricationDate + Environment.NewLine +
                       "CALIBRATION_DATE: " + CalibrationDate;
            }
            catch (Exception ex)
            {
                // A failure here prints the error and returns an empty string, so callers never
                // receive an exception from ToString.
                Console.WriteLine(GetType().FullName + "." + MethodBase.GetCurrentMethod().Name + "() - ex: " + ex.Message);
                return string.Empty;
            }
        }

        // Guards against use after dispose.
        internal void Free()
        {
            // Call this before using the instance to get ObjectDisposedException after Dispose;
            // nothing else here checks the flag.
            if (_isDisposed)
                throw new ObjectDisposedException(nameof(DeviceInfo));
        }

        public void Dispose()
        {
            // Dispose of unmanaged resources.
            Dispose(true);
            // Suppress finalization.
            GC.SuppressFinalize(this);
        }

        ~DeviceInfo()
        {
            // Do not re-create Dispose clean-up code here.
            // Calling Dispose(false) is optimal in terms of
            // readability and maintainability.
            Dispose(false);
        }

        /// <summary>
        /// No resources are held, so both the Dispose and finalizer paths only mark the instance as
        /// disposed, and repeated calls do nothing more.
        /// </summary>
        protected virtual void Dispose(bool disposedStatus)
        {
            // If disposedStatus is false, the dispose method was invoked by the finalize method 
            //  and neither managed or unmanaged resources should not be referenced because they 
            //  may have already been garbage collected or are in the process of being collected.

            if (!_isDisposed)
                _isDisposed = true;
        }

        /// <summary>
        /// The ModelInfo is not cached, so each read allocates a new one and runs the switch again.
        /// </summary>
        public ModelInfo Model => CreateModelInfo();

        private ModelInfo CreateModelInfo()
        {
            // The key is four hex digits of DeviceId followed by two of DeviceVersionNo. For
            // example, 0xC103 and 0x0102 give "C10301". If Set never ran, both parts are null and
            // the key matches no case.
            var modelInfo = new ModelInfo(DeviceId + DeviceVersionNo);

            // Matching is exact and case-sensitive on the uppercase hex produced by "X4".
            switch (modelInfo.DeviceModel)
            {
                case "C10301":
                    modelInfo.SetModel("GALTETOR", "RGAx", "RGA-15S");
                    break;
                case "C10302":
                    modelInfo.SetModel("GALTETOR", "RGAx", "RGA-20S");
                    break;
                case "C10401":
                    modelInfo.SetModel("GALTETOR", "RGAx", "RGSR-15S");
                    break;
                case "C10402":
                    modelInfo.SetModel("GALTETOR", "RGAx", "RGSR-20S");
                    break;
                // Unknown keys still return a ModelInfo with null manufacturer, family and model,
                // so callers must check those fields instead of expecting null.
                default:
                    modelInfo.SetModel(null, null, null);
                    break;
            }

            return modelInfo;
        }
    }
}
