/*
 * Positions the device's per-log read pointers over Modbus, either by time or by record index, and
 * searches for an index by date. Both setters pick a register for the log type, write two 16-bit
 * words and retry until the write returns 0 or _abortFlag is set. ApproximateLog combines
 * SetRecordIndex with GetRecordFromDevice to bisect between two indexes on each record's END_TIME.
 */
namespace GALTETOR.Generic
{
    using static GALTETOR.Common.Enums;
    using ModbusFT;
    using System;
    using System.Reflection;
    using System.Linq;
    using ModbusFT.Common;

    public partial class Logger : IDisposable
    {
        private bool SetLogTime(LogType logType, DateTime dt)
        {
            Console.WriteLine("/*************** SetLogTime ***************/");

            bool rtnFlag = false;

            try
            {
                ushort regAddr = 0;

                // The time written is one second before dt; e.g. dt 12:00:00 is sent as 11:59:59.
                dt = dt.Subtract(new TimeSpan(0, 0, 0, 1));

                ushort[] times;

                // The time is converted to a Unix timestamp and then split by the Decoder into two
                // register words.
                using (Decoder decoder = new Decoder())
                {
                    times = decoder.DoubleToTwoUshort(decoder.DateTimeToUnixTimeStamp(dt));
                }

                switch (logType)
                {
                    case LogType.VoltageRecord: regAddr = 0x4D03; break;    // the address to write
                    case LogType.PowerMinRecord: regAddr = 0x4D0B; break;
                    case LogType.PowerAvgRecord: regAddr = 0x4D07; break;
                    case LogType.PowerMaxRecord: regAddr = 0x4D09; break;
                    case LogType.CurrentRecord: regAddr = 0x4D05; break;
                    case LogType.THDRecord: regAddr = 0x4D0D; break;
                    case LogType.ProfileRecord: regAddr = 0x4D01; break; //Profile Log
                    case LogType.EventRecord: regAddr = 0x4D2B; break;   //Event Log
                    default: break;
                }

                // Returns true only after a write returns 0; an abort before that, or an
                // exception, returns false.
                while (!_abortFlag)
                {
                    if (modbus.WriteMultipleRegisters(regAddr, times, times.Count()) == 0)
                    {
                        rtnFlag = true;

                        Console.WriteLine(logType + " Time Set to " + dt + " is Completed..");
                        
                        break;
                    }
                }

                return rtnFlag;
            }
            catch (Exception ex)
            {
                Console.WriteLine(this.GetType().FullName + "." + MethodBase.GetCurrentMethod().Name + "() - ex: " + ex.Message);
                return rtnFlag;
            }
        }



        public bool SetRecordIndex(LogType logType, double recordIndex)
        {
            Console.WriteLine("/*************** SetRecordIndex ***************/");

            bool rtnFlag = false;

            try
            {
                while (!_abortFlag)
                {
                    ushort regAddr = 0;

                    ushort[] registerValues = new ushort[2];

                    // The index is cast to uint and split into high and low words; e.g. 70000
                    // gives 1 and 4464, and uint.MaxValue gives 65535 and 65535.
                    registerValues[0] = Convert.ToUInt16((uint)recordIndex / 0x10000);
                    registerValues[1] = Convert.ToUInt16((uint)recordIndex % 0x10000);

                    switch (logType)
                    {
                        case LogType.VoltageRecord: regAddr = 0x4C83; break;   // 19587
                        case LogType.PowerMinRecord: regAddr = 0x4C8B; break;
                        case LogType.PowerAvgRecord: regAddr = 0x4C87; break;
                        case LogType.PowerMaxRecord: regAddr = 0x4C89; break;
                        case LogType.CurrentRecord: regAddr = 0x4C85; break;
                        case LogType.THDRecord: regAddr = 0x4C8D; break;
                        case LogType.ProfileRecord: regAddr = 0x4C81; break; //Profile Log
                        case LogType.EventRecord: regAddr = 0x4CAB; break;   //Event Log
                        default: break;
                    }


                    if (modbus.WriteMultipleRegisters(regAddr, registerValues, registerValues.Count()) == 0)
                    {
                        rtnFlag = true;

                        Console.WriteLine("Record Index Set to " + recordIndex + " is Completed..");

                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(this.GetType().FullName + "." + MethodBase.GetCurrentMethod().Name + "() - ex: " + ex.Message);

            }
            return rtnFlag;
        }



        /// <summary>
        /// Bisects the index range for lastDate. Negative bounds mean 0 and uint.MaxValue; the
        /// device is first pointed at endIndex, and the index of the record it returns becomes the
        /// real upper bound. Returns -1 when that first read is null or anything throws.
        /// </summary>
        public int ApproximateLog(LogType logType, DateTime lastDate, double startIndex, double endIndex)
        {

            try
            {
                int midIndex = 0;

                if (startIndex < 0)  // if passed startIndex is 0 (including below 0)
                {
                    startIndex = 0;
                }

                if (endIndex < 0)    // if passed endIndex is 0,(including below 0)
                {
                    endIndex = System.UInt32.MaxValue;  // Ex)  = 4294967295 
                }

                SetRecordIndex(logType, endIndex);   // MaxValue 설정..

                dynamic rtnVal = GetRecordFromDevice(logType);

                if (rtnVal != null)
                {
                    endIndex = Convert.ToDouble(rtnVal.RecordIndex); // latest RecordIndex

                    // midIndex is still 0 here, so this returns 0 when the newest index is below
                    // 1.
                    if (Math.Abs(endIndex - midIndex) < 1)
                    {
                        return midIndex;  // HiStory Log is Not Save!!!
                    }

                    while (!_abortFlag)
                    {
                        // Each probe moves startIndex up when the record ends before lastDate,
                        // else moves endIndex down. E.g. bounds 0 and 10 probe 5; if 5 ends before
                        // lastDate, 7 is probed; if 7 does not, 6 is probed; if 6 does, the next
                        // midpoint is 6 again and 6 is returned.
                        midIndex = (int)(startIndex + (endIndex - startIndex) / 2);

                        // The midpoint equals startIndex once the bounds are one apart, so the
                        // result is the highest probed index ending before lastDate, or the
                        // initial start if none did.
                        if (Math.Abs(midIndex - startIndex) < 1)
                        {
                            break;
                        }

                        SetRecordIndex(logType, midIndex);

                        rtnVal = GetRecordFromDevice(logType);

                        // A null probe throws here and the method returns -1.
                        if (rtnVal.END_TIME < lastDate)  // Less than Latest Log Time
                        {
                            startIndex = midIndex;
                        }
                        else
                        {
                            endIndex = midIndex;
                        }
                    }

                    return midIndex;
                }
                else
                {
                    return -1;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(this.GetType().FullName + "." + MethodBase.GetCurrentMethod().Name + "() - ex: " + ex.Message);
                return -1;
            }
        }
    }
}
