/*
 * Reads one log type's records from the device into the result list. It starts at the record index
 * that ApproximateLog finds for the end time and reads on until it passes the start of the range.
 * The first record is added without a range check. After that, only records whose END_TIME lies
 * within [start, end] are added, and each one becomes the new _recordIndex.
 */
using System;
using NLog;
using LogReaderNET;
using static MPR34X_CL.Common.Enums;

namespace MPR34X_CL.Generic
{
    public partial class Logger : IDeviceLogger, IDisposable
    {
        #region GetLogRecordsFromDevice
        private void GetLogRecordsFromDevice(LogType logType, DateTime start, DateTime end)
        {
            _recordIndex = ApproximateLog(logType, end, -1, -1);

            if (_recordIndex >= 0)
            {
                SetRecordIndex(logType, _recordIndex);

                dynamic rec = GetRecordFromDevice(logType, false);

                AddRecord2List(logType, rec);

                while (!_abortFlag)
                {
                    rec = GetRecordFromDevice(logType, false);

                    if (rec == null) break;

                    logger.Info("Record =" + rec.END_TIME);

                    // A record whose index is below the last one accepted moves the device back to
                    // that index.
                    if (rec.RecordIndex < _recordIndex)
                    {
                        SetRecordIndex(logType, _recordIndex);
                    }
                    else
                    {
                        if (rec.END_TIME <= end && rec.END_TIME >= start)
                        {
                            AddRecord2List(logType, rec);
                            _recordIndex = Convert.ToInt32(rec.RecordIndex);
                        }

                        // Stops once a record ends before start, or starts exactly at start on the
                        // current index.
                        if ((rec.END_TIME < start && rec.RecordIndex >= _recordIndex) || (rec.START_TIME == start && rec.RecordIndex == _recordIndex)) break;
                    }
                }
            }
        }
        #endregion
    }
}
