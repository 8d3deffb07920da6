/*
 * Reads one log type backward from log.EndDate toward log.StartDate, keeping records that overlap
 * the range and are not yet listed. The list is reloaded from the database first, and intervals
 * that already have a record are skipped without touching the device, except for event logs. Each
 * accepted record's END_TIME becomes the next position, so reads follow the device's sequence
 * until a stop condition is met.
 */
using System;
using System.Linq;
using static GALTETOR.Common.Enums;
using LogReaderNET;
using LogStatus = LogReaderNET.Enums.LogStatus;
using System.Reflection;
using SQLiteDB;

namespace GALTETOR.Generic
{
    public partial class Logger : IDisposable
    {
        private void ReadRecords(QueuedLog log)
        {
            try
            {
                log.Status = LogStatus.OnProgress;
                LogStatuses[log.LogType] = LogStatus.OnProgress;
                ResetList(log.LogType);
                GetRecordsFromDB(log);
                SetLogTime(log.LogType, log.EndDate);

                var StartTime = log.EndDate;
                bool Reset = false;
                int Loop = 0;
                dynamic previousRecord = null;
                while (!_abortFlag && StartTime > log.StartDate && _isAutoRead)
                {
                    // Event records bypass the interval check and always go to the device.
                    if (log.LogType != LogType.EventRecord)
                    {
                        // Skips when a stored record ends in [StartTime - interval, StartTime);
                        // Reset then makes the next device read start with SetLogTime at the new
                        // StartTime.
                        if (Results.ContainsKey(log.LogType) && Results[log.LogType].Any(q => q.END_TIME >= StartTime.Subtract(RecordSetting.GetRecordTimebyType(log.LogType)) && q.END_TIME < StartTime))
                        {
                            Reset = true;
                            StartTime = StartTime.Subtract(RecordSetting.GetRecordTimebyType(log.LogType));
                            continue;
                        }
                        if (Reset)
                        {
                            SetLogTime(log.LogType, StartTime);
                            Reset = false;
                        }
                    }

                    dynamic record = GetRecordFromDevice(log.LogType);
                    using (record)
                    {
                        // A null read goes round the loop again, and the loop condition rechecks
                        // _abortFlag.
                        if (record == null) continue;

                        if (record.END_TIME > new DateTime(2100, 1, 1) && record.START_TIME > new DateTime(2100, 1, 1))
                        {
                            break;
                        }

                        // Loop counts back-to-back identical records; the sixth identical read in
                        // a row ends the loop.
                        if (previousRecord?.START_TIME == record.START_TIME && previousRecord?.END_TIME == record.END_TIME)
                        {
                            Loop++;
                        }
                        else
                        {
                            Loop = 0;
                        }
                        previousRecord = record;

                        if (Loop >= 5) break;

                        if (record.END_TIME < log.StartDate) break;

                        // A record that overlaps the range and is new moves StartTime to its
                        // END_TIME. Otherwise StartTime steps back one interval, or one second for
                        // event records, and Reset is set.
                        if (((record.START_TIME >= log.StartDate && record.START_TIME <= log.EndDate)
                            || (record.END_TIME >= log.StartDate && record.END_TIME <= log.EndDate)
                            || (record.START_TIME <= log.StartDate && record.END_TIME >= log.EndDate))
                            && !Results[log.LogType].ToList().Any(q => q.START_TIME == record.START_TIME && q.END_TIME == record.END_TIME))
                        {
                            StartTime = (DateTime)record.END_TIME;
                            AddRecord2List(log.LogType, record);
                        }
                        else
                        {
                            if (log.LogType == LogType.EventRecord)
                            {
                                StartTime = StartTime.Subtract(TimeSpan.FromSeconds(1));
                            }
                            else
                            {
                                StartTime = StartTime.Subtract(RecordSetting.GetRecordTimebyType(log.LogType));
                            }
                            Reset = true;
                        }
                    }
                }
                // Cleared only after a normal exit, not after an exception.
                _abortFlag = false;
            }
            catch (Exception ex)
            {
                Console.WriteLine(this.GetType().FullName + "." + MethodBase.GetCurrentMethod().Name + "() - ex: " + ex.Message);
            }
            finally
            {
                log.Status = LogStatus.Stopped;
                LogStatuses[log.LogType] = LogStatus.Stopped;
                Console.WriteLine($"{log.LogType} stopped");
            }
        }
    }
}
