/*
 * Reads one log type by record index instead of by time, starting from the newest record and
 * stepping the index down by one. Indexes already in the loaded list are skipped, and the device
 * index is rewritten only after a skip or a null read; otherwise the next read relies on the
 * device's own sequence. Reading stops at index 0, on a record dated after 2100, or on the first
 * record outside the requested range.
 */
using LogStatus = LogReaderNET.Enums.LogStatus;
using GALTETOR.Common;
using static GALTETOR.Common.Enums;
using System;
using System.Data.SQLite;
using System.Linq;
using System.Reflection;

namespace GALTETOR.Generic
{
    public partial class Logger : IDisposable
    {
        private void ReadRecordsNewVersion(QueuedLog log)
        {
            uint recordIndex = 0;
            bool jump = true;

            DateTime endTime = log.EndDate;

            try
            {
                log.Status = LogStatus.OnProgress;
                LogStatuses[log.LogType] = LogStatus.OnProgress;
                ResetList(log.LogType);
                GetRecordsFromDB(log);
                // Start and end both in 1970 select a full read: the index is set to uint.MaxValue
                // and EndDate to DateTime.MaxValue, so every record ending on or after StartDate
                // falls in range.
                if (log.StartDate.Year == 1970 && log.EndDate.Year == 1970)
                {
                    SetRecordIndex(log.LogType, uint.MaxValue);
                    log.EndDate = DateTime.MaxValue;
                    endTime = log.EndDate;
                }
                else
                    SetLogTime(log.LogType, log.EndDate);


                // The first read gives the newest index to start from; a null here throws on
                // RecordIndex and ends the read in the catch.
                dynamic newestRecord = GetRecordFromDevice(log.LogType);
                recordIndex = newestRecord.RecordIndex;

                while (!_abortFlag && endTime > log.StartDate && _isAutoRead)
                {
                    /// Result de var dersek RecordIndex deger--- Cihazdan sonraki degeri al ve kontrole devam et.
                    if (Results.ContainsKey(log.LogType) && Results[log.LogType].Any(q => q.RecordIndex == recordIndex))
                    {
                        // Index 0 ends the read, because the uint index cannot step below it.
                        if (recordIndex == 0) break;
                        recordIndex--;
                        jump = true;
                        continue;
                    }

                    if (jump)
                        SetRecordIndex(log.LogType, recordIndex);

                    dynamic record = GetRecordFromDevice(log.LogType);
                    using (record)
                    {
                        if (record == null)
                        {
                            if (recordIndex == 0) break;
                            recordIndex--;
                            jump = true;
                            continue;
                        }

                        endTime = record.END_TIME;
                        // The next expected index is one below the record just read, and endTime
                        // follows its END_TIME for the loop condition.
                        recordIndex = record.RecordIndex - 1;

                        if (record.END_TIME > new DateTime(2100, 1, 1) && record.START_TIME > new DateTime(2100, 1, 1))
                        {
                            Console.WriteLine("2100 tarihli kayit geldigi icin okuma birakildi");
                            break;
                        }
                        if ((record.START_TIME >= log.StartDate && record.START_TIME <= log.EndDate)
                            || (record.END_TIME >= log.StartDate && record.END_TIME <= log.EndDate)
                            || (record.START_TIME <= log.StartDate && record.END_TIME >= log.EndDate))
                        {
                            AddRecord2List(log.LogType, record);
                        }
                        else
                        {
                            Console.WriteLine("Okunan deger belirtilen tarih araliginda olmadigi icin okuma sonlandirildi.");
                            break;
                        }
                    }

                    // After a successful read the index is not rewritten before the next read.
                    jump = false;
                }

                _abortFlag = false;
            }
            catch (Exception ex)
            {
                Console.WriteLine(GetType().FullName + "." + MethodBase.GetCurrentMethod().Name + "() - ex: " + ex.Message);
            }
            finally
            {
                log.Status = LogStatus.Stopped;
                LogStatuses[log.LogType] = LogStatus.Stopped;
                Console.WriteLine(log.LogType + " stopped");
            }
        }
    }
}
