/*
 * Holds the logger's connection and device state fields and ReadDeviceLogs, which fills a log
 * type's result list for a queued date range. ReadDeviceLogs first trims the range to the records
 * the device holds, then loads stored records from the database. It fetches from the device only
 * the spans that FindDiscreteGroups leaves in groups, or the whole range when there are neither
 * spans nor stored records.
 */
using System;
using System.Linq;
using System.Reflection;
using LogReaderNET;
using LogStatus = LogReaderNET.Enums.LogStatus;
using ModbusFT;
using MPR34X_CL.Common;
using static MPR34X_CL.Common.Enums;
using NLog;

namespace MPR34X_CL.Generic
{
    public partial class Logger : IDeviceLogger, IDisposable
    {
        private int _recordIndex;
        private nint _handle;
        private int DeviceID;
        private ushort Delay;
        /// <summary>
        /// Shared by all log types: StopLog sets it, and the read loops test it and clear it when
        /// they finish.
        /// </summary>
        private bool _abortFlag;
        private ushort Timeout;

        private readonly string _hostIp;

        private readonly LogReaderNET.Enums.ConnectionType connType;
        private readonly int _comPort;
        private readonly uint _baudRate;

        private readonly ushort _dataBits;
        private readonly ushort _nad;
        private readonly ushort _parity;

        private readonly ushort _stopBit;
        private readonly ushort _tcpPort;
        private DeviceInfo deviceInformation;
        /// <summary>
        /// When false, the event record loops read a single record and stop.
        /// </summary>
        private bool _isAutoRead;

        private RecordSettings recordSetting;

        private NetworkSettings networkSetting;
        private bool _isDisposed = false;

        public void ReadDeviceLogs(QueuedLog log)
        {
            try
            {
                int index = 100000;
                log.Status = LogStatus.OnProgress;
                LogStatuses[log.LogType] = LogStatus.OnProgress;
                ResetList(log.LogType);
                // The record read right after this reset is treated as the newest one. Its
                // END_TIME caps EndDate, and the read ends if the whole range is later than it.
                ResetRecordIndexes();

                dynamic lastRecord = GetRecordFromDevice(log.LogType, false);

                // A null record makes the dynamic member access throw. The catch logs the error,
                // and finally still marks the log Stopped.
                if ((lastRecord.END_TIME < log.EndDate))
                {
                    logger.Warn("Son log tarihi istenen arlaiktan kucuk");
                    logger.Warn("Dolayisiyla son log tarihi istenen araligin son tarihi olarak belirlenmeli");
                    log.EndDate = lastRecord.END_TIME;
                }

                if ((lastRecord.END_TIME < log.StartDate))
                {
                    logger.Info("Aranan Tarih Son Log Tarihinden büyük..");
                    Console.WriteLine("Aranan Tarih Son Log Tarihinden büyük..");
                    return;
                }
                // The record returned for index 100000 is treated as the oldest one. Its
                // START_TIME raises StartDate, or ends the read when the whole range is earlier.
                SetRecordIndex(log.LogType, index);

                dynamic firstLogRecord = GetRecordFromDevice(log.LogType, false);
                index = Convert.ToInt32(firstLogRecord.RecordIndex);



                if ((firstLogRecord.START_TIME > log.StartDate))
                {
                    logger.Warn("Ilk log tarihi istenen araliktan buyuk");
                    logger.Warn("Dolayisiyla ilk log tarihi");
                    log.StartDate = firstLogRecord.START_TIME;
                }




                if ((log.EndDate < firstLogRecord.START_TIME))
                {
                    logger.Info("Aranan Tarih Ilk Log Tarihinden Küçük..");
                    Console.WriteLine("Aranan Tarih Ilk Log Tarihinden Küçük..");
                    return;
                }



                // Database records are loaded before FindDiscreteGroups runs, and
                // FindDiscreteGroups then fills groups for this log.
                GetLogRecordsFromDB(log);

                FindDiscreteGroups(log);

                if ((groups.Count > 0))
                {
                    while ((groups.Count != 0))
                    {
                        // Each popped span is read from the device separately, so groups is empty
                        // when the loop ends.
                        Spans group = groups.Pop();
                        GetLogRecordsFromDevice(log.LogType, group.startTime, group.endTime);
                    }
                }
                else
                {
                    // With no spans and at least one stored record, the database result is kept
                    // and the device is not read.
                    if ((groups.Count == 0) && (Results[log.LogType].Values.Count) > 0)
                    {
                        return;
                    }

                    // With neither spans nor stored records, the full trimmed range is read from
                    // the device.
                    GetLogRecordsFromDevice(log.LogType, log.StartDate, log.EndDate);
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, ($"{GetType().FullName}.{MethodBase.GetCurrentMethod().Name}() - ex: {ex.Message}"));
                Console.WriteLine($"{GetType().FullName}.{MethodBase.GetCurrentMethod().Name}() - ex: {ex.Message}");
            }
            finally
            {
                log.Status = LogStatus.Stopped;
                LogStatuses[log.LogType] = LogStatus.Stopped;

                logger.Info($"{log.LogType} stopped");
                Console.WriteLine($"{log.LogType} stopped");
            }
        }
    }
}
