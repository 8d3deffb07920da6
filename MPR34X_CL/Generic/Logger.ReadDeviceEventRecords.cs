/*
 * Reads event records one at a time from the device for a queued log and keeps those whose time
 * span overlaps the requested range. Status becomes OnProgress at the start and Stopped in the
 * finally block, whatever the outcome.
 */
using System;
using System.Data.SQLite;
using LogReaderNET;
using LogStatus = LogReaderNET.Enums.LogStatus;
using MPR34X_CL.Common;
using static MPR34X_CL.Common.Enums;

namespace MPR34X_CL.Generic
{
    public partial class Logger : IDeviceLogger, IDisposable
    {
        public void ReadDeviceEventRecords(QueuedLog log)
        {
            try
            {
                log.Status = LogStatus.OnProgress;
                LogStatuses[log.LogType] = LogStatus.OnProgress;

                ResetList(log.LogType);

                int listIndex = 0;
                int recordIdx = -1;

                // The requested end is capped at the current time.
                if (log.EndDate > DateTime.Now) log.EndDate = DateTime.Now;

                while (!_abortFlag)
                {
                    dynamic record = GetRecordFromDevice(log.LogType, false);

                    if (record == null) break;

                    // A record lying wholly before StartDate ends the read. Because of this, the
                    // first half of the overlap test below always holds by the time it runs.
                    if (record.START_TIME < log.StartDate && record.END_TIME < log.StartDate) break;

                    // A repeated index, or a return to index 1 after an index above 1, is treated
                    // as the end of the log.
                    if (recordIdx == Convert.ToInt32(record.RecordIndex) || (recordIdx > 1 && record.RecordIndex == 1)) break;

                    recordIdx = Convert.ToInt32(record.RecordIndex);

                    listIndex++;

                    if (!(record.START_TIME < log.StartDate && record.END_TIME < log.StartDate) &&
                        !(record.START_TIME > log.EndDate && record.END_TIME > log.EndDate))
                    {
                        AddRecord2List(log.LogType, record);

                        logger.Info(record + " ADDED to " + log.LogType.ToString() + " ReadEventRecords" + " RecordIndex : " + record.RecordIndex);
                        Console.WriteLine(record + " ADDED to " + log.LogType.ToString() + " ReadEventRecords" + " RecordIndex : " + record.RecordIndex);
                    }

                    // Ordinal comparison orders zero-padded version strings correctly, for example
                    // "01.01.09" before "01.01.10". For such older versions the next index is set
                    // explicitly from the count of records read.
                    if (string.CompareOrdinal(DeviceInformation.SoftwareVersion, "01.01.10") < 0)
                    {
                        SetRecordIndex(log.LogType, listIndex);
                    }

                    // Without auto-read only one record is read.
                    if (!_isAutoRead) break;
                }

                // Cleared after the loop so the next read or search is not stopped at once by an
                // earlier StopLog.
                _abortFlag = false;
            }
            catch (Exception e)
            {
                logger.Error(e, GetType().FullName + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + "() - ex: " + e.Message);

                Console.WriteLine(GetType().FullName + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + "() - ex: " + e.Message);
            }
            finally
            {
                log.Status = LogStatus.Stopped;
                LogStatuses[log.LogType] = LogStatus.Stopped;
                logger.Info(log.LogType + " stopped");
                Console.WriteLine(log.LogType + " stopped");
            }
        }

    }
}
