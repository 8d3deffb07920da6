/*
 * Reads the power minimum, average and maximum logs together, walking backward from log.EndDate
 * toward log.StartDate. The three lists are reloaded from the database and their device pointers
 * set to the end date, and intervals already held in all three lists are skipped. For each missing
 * interval the average record is read first; its END_TIME becomes the anchor d, and minimum and
 * maximum records are kept only when they end exactly at d.
 */
using System;
using LogReaderNET;
using LogStatus = LogReaderNET.Enums.LogStatus;
using System.Linq;
using static GALTETOR.Common.Enums;

namespace GALTETOR.Generic
{
    public partial class Logger : IDisposable
    {
        private void ReadPowerRecords(QueuedLog log)
        {

            try
            {
                log.Status = LogStatus.OnProgress;
                LogStatuses[log.LogType] = LogStatus.OnProgress;

                // jump marks that d moved without a device read, so the device pointers must be
                // rewritten before the next read. _sameRecordCounter and lastAvgRecord detect the
                // device returning the same average record again and again.
                bool jump = false;
                int _sameRecordCounter = 0;
                dynamic lastAvgRecord = null;

                // Backup records are readed first
                using (var backup = new QueuedLog(LogType.PowerMinRecord, log.StartDate, log.EndDate))
                {
                    // Reloading the stored records lets the skip check below see what is already
                    // saved for the range.
                    ResetList(backup.LogType);
                    GetRecordsFromDB(backup);

                    SetLogTime(backup.LogType, backup.EndDate);
                }

                // Backup records are readed first
                using (var backup = new QueuedLog(LogType.PowerAvgRecord, log.StartDate, log.EndDate))
                {
                    ResetList(backup.LogType);
                    GetRecordsFromDB(backup);

                    SetLogTime(backup.LogType, backup.EndDate);
                }

                // Backup records are readed first
                using (var backup = new QueuedLog(LogType.PowerMaxRecord, log.StartDate, log.EndDate))
                {
                    ResetList(backup.LogType);
                    GetRecordsFromDB(backup);

                    SetLogTime(backup.LogType, backup.EndDate);
                }

                var d = log.EndDate;
                while (!_abortFlag && d > log.StartDate && _isAutoRead)
                {

                    // An interval is skipped only when all three lists hold a record ending in [d
                    // - PowerRecordTime, d); e.g. with a 15-minute interval and d = 12:00, an end
                    // of 11:45 counts and an end of 12:00 does not.
                    if (Results.ContainsKey(LogType.PowerMinRecord) &&
                        Results[LogType.PowerMinRecord].Any(q => (q.END_TIME >= d.Subtract(RecordSetting.PowerRecordTime) && q.END_TIME < d))
                        && Results.ContainsKey(LogType.PowerAvgRecord)
                        && Results[LogType.PowerAvgRecord].Any(q => (q.END_TIME >= d.Subtract(RecordSetting.PowerRecordTime) && q.END_TIME < d))
                        && Results.ContainsKey(LogType.PowerMaxRecord)
                        && Results[LogType.PowerMaxRecord].Any(q => (q.END_TIME >= d.Subtract(RecordSetting.PowerRecordTime) && q.END_TIME < d)))
                    {
                        jump = true;
                        d = d.Subtract(RecordSetting.PowerRecordTime);
                        continue;
                    }
                    else
                    {
                        // After skips the device pointers still sit at the older position, so all
                        // three are moved to d before reading.
                        if (jump)
                        {
                            SetLogTime(LogType.PowerMinRecord, d);
                            SetLogTime(LogType.PowerAvgRecord, d);
                            SetLogTime(LogType.PowerMaxRecord, d);
                            jump = false;
                        }
                    }

                    using (dynamic record = GetRecordFromDevice(LogType.PowerAvgRecord))
                    {
                        // A null read goes round the loop again, and the loop condition rechecks
                        // _abortFlag.
                        if (record == null) continue;

                        // A record with both timestamps after 1 Jan 2100 ends the whole read.
                        if (record.END_TIME > new DateTime(2100, 1, 1) && record.START_TIME > new DateTime(2100, 1, 1)) break;

                        // The sixth identical average record in a row (counter reaching 5) ends
                        // the loop.
                        if (lastAvgRecord?.START_TIME == record.START_TIME && lastAvgRecord?.END_TIME == record.END_TIME)
                            _sameRecordCounter++;
                        else
                            _sameRecordCounter = 0;

                        lastAvgRecord = record;
                        if (_sameRecordCounter >= 5) break;

                        if (record.END_TIME < log.StartDate) break;

                        // Accepted when the record starts in, ends in or spans the range and is
                        // not yet listed; d then moves to its END_TIME. Otherwise d steps back one
                        // interval and the minimum and maximum reads are skipped for this pass.
                        if (((record.START_TIME >= log.StartDate && record.START_TIME <= log.EndDate)
                            || (record.END_TIME >= log.StartDate && record.END_TIME <= log.EndDate)
                            || (record.START_TIME <= log.StartDate && record.END_TIME >= log.EndDate))
                            && !Results[LogType.PowerAvgRecord].ToList().Any(q => (q.START_TIME == record.START_TIME) && (q.END_TIME == record.END_TIME)))
                        {
                            d = record.END_TIME;
                            AddRecord2List(LogType.PowerAvgRecord, record);

                        }
                        else
                        {
                            d = d.Subtract(RecordSetting.GetRecordTimebyType(LogType.PowerAvgRecord));
                            jump = true;
                            continue;
                        }
                    }

                    using (dynamic record = GetRecordFromDevice(LogType.PowerMinRecord))
                    {
                        // On a missing or misaligned minimum record the pointer is set to d and
                        // one more read is tried; a second mismatch leaves this interval without a
                        // minimum record.
                        if (record == null || record.END_TIME != d)
                        {
                            SetLogTime(LogType.PowerMinRecord, d);
                            using (dynamic r = GetRecordFromDevice(LogType.PowerMinRecord))
                            {
                                if (r != null && r.END_TIME == d)
                                {
                                    AddRecord2List(LogType.PowerMinRecord, r);
                                }
                            }
                        }

                        if (record != null && record.END_TIME == d)
                        {
                            AddRecord2List(LogType.PowerMinRecord, record);
                        }
                    }


                    // Maximum records get the same alignment to d as the minimum records.
                    using (dynamic record = GetRecordFromDevice(LogType.PowerMaxRecord))
                    {
                        if (record == null || record.END_TIME != d)
                        {
                            SetLogTime(LogType.PowerMaxRecord, d);
                            using (dynamic r = GetRecordFromDevice(LogType.PowerMaxRecord))
                            {
                                if (r != null && r.END_TIME == d)
                                {
                                    AddRecord2List(LogType.PowerMaxRecord, r);
                                }
                            }
                        }

                        if (record != null && record.END_TIME == d)
                        {
                            AddRecord2List(LogType.PowerMaxRecord, record);
                        }
                    }
                }

                // Reached only without an exception, so the abort request is cleared for the next
                // log only on a normal exit.
                _abortFlag = false;
            }
            catch (Exception ex) { Console.WriteLine(GetType().FullName + "." + System.Reflection.MethodInfo.GetCurrentMethod().Name + "() - ex: " + ex.Message); }
            finally
            {
                log.Status = LogStatus.Stopped;
                LogStatuses[log.LogType] = LogStatus.Stopped;

                Console.WriteLine(log.LogType + " stopped");
            }
        }
    }
}
