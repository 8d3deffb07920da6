/*
 * Reads event records one at a time from the device for a queued log and adds those whose span
 * touches the requested range to the result list. Unlike ReadDeviceEventRecords, it does not cap
 * EndDate at the current time and does not log the record index. Its stop conditions,
 * version-dependent index setting and status handling are otherwise the same.
 */
#region Using Directives

using System;

using LogStatus = LogReaderNET.Enums.LogStatus;
using MPR34X_CL.Generic;
using static MPR34X_CL.Common.Enums;

using System.Reflection;

#endregion

namespace MPR34X_CL.Generic
{
    public partial class Logger : IDeviceLogger, IDisposable
    {     

        public void ReadEventRecords(QueuedLog log)
        {
            try
            {
                log.Status = LogStatus.OnProgress;
                LogStatuses[log.LogType] = LogStatus.OnProgress;
               

                ResetList(log.LogType);

                int i = 0;

                
                var previousRecordIndex = -1;


               
                while (!_abortFlag)
                {
                    dynamic record = GetRecordFromDevice(log.LogType, false);
                    if (record == null)
                        break;

                    if (record.START_TIME < log.StartDate && record.END_TIME < log.StartDate)
                        break;

                    // Stops when the device returns the same index twice in a row, or drops back
                    // to index 1 after a higher one. Without this check, the loop could keep
                    // re-reading records while auto-read is on.
                    if (previousRecordIndex == Convert.ToInt32(record.RecordIndex) || (previousRecordIndex > 1 && record.RecordIndex == 1))
                        break;

                    previousRecordIndex = Convert.ToInt32(record.RecordIndex);
                    i++;
                                       
                    // A record is kept when its start or end lies inside the range, or when it
                    // spans the range. Example: for a range of 10:00-11:00, a record from
                    // 09:50-10:05 passes by its end and one from 09:00-12:00 passes by spanning
                    // it. A record from 11:10-11:20 fails all three tests but does not stop the
                    // loop.
                    if ((record.START_TIME >= log.StartDate && record.START_TIME <= log.EndDate) ||
                        (record.END_TIME >= log.StartDate && record.END_TIME <= log.EndDate) ||
                        (record.START_TIME <= log.StartDate && record.END_TIME >= log.EndDate))
                    {
                        {
                            AddRecord2List(log.LogType, record);
                            logger.Info(record + " ADDED to " + log.LogType.ToString() + " ReadEventRecords");
                            Console.WriteLine(record + " ADDED to " + log.LogType.ToString() + " ReadEventRecords");
                            
                        }
                    }

                    // For versions that order ordinally before "01.01.10", the device is pointed
                    // at index i, the number of records read so far.
                    if (string.CompareOrdinal(DeviceInformation.SoftwareVersion, "01.01.10") < 0)
                    {
                        SetRecordIndex(log.LogType, i);
                    }
                    if (_isAutoRead == false)
                    {
                        break;
                    }
                }
                // Reset on normal exit so later reads are not ended at once by a stale abort
                // request.
                _abortFlag = false;
            }
            catch (Exception ex)
            {
                logger.Error(ex, GetType().FullName + "." + MethodBase.GetCurrentMethod().Name + "() - ex: " + ex.Message);
                Console.WriteLine(GetType().FullName + "." + MethodBase.GetCurrentMethod().Name + "() - ex: " + ex.Message);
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
