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
            rIndex = ApproximateLog(logType, end, -1, -1);

            if (rIndex >= 0)
            {
                SetRecordIndex(logType, rIndex);

                dynamic rec = GetRecordFromDevice(logType, false);

                AddRecord2List(logType, rec);

                while (!_abortFlag)
                {
                    rec = GetRecordFromDevice(logType, false);

                    if (rec == null) break;

                    logger.Info("Record =" + rec.END_TIME);

                    if (rec.RecordIndex < rIndex)
                    {
                        SetRecordIndex(logType, rIndex);
                    }
                    else
                    {
                        if (rec.END_TIME <= end && rec.END_TIME >= start)
                        {
                            AddRecord2List(logType, rec);
                            rIndex = Convert.ToInt32(rec.RecordIndex);
                        }

                        if ((rec.END_TIME < start && rec.RecordIndex >= rIndex) || (rec.START_TIME == start && rec.RecordIndex == rIndex)) break;
                    }
                }
            }
        }
        #endregion
    }
}
