using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using LogReaderNET.Enums;
using LogReaderNET.Generic;
using LogReaderNET.Interfaces;
using SQLiteDB.Entities;

namespace GALTETOR.Model
{
    public class Adaptor : IDeviceModel
    {
        private Common.Device _device;

        public void CreateDevice(string name)
        {
            _device = new Common.Device(name);
        }

        public IDeviceInfo DeviceInfo
        {
            get
            {
                try
                {
                    return _device == null ? null : _device.DeviceInfo;
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        public object NetworkSettings
        {
            get { return _device.NetworkSettings; }
        }

        public List<RecordSetting> RecordSettings
        {
            get
            {
                try
                {
                    return _device == null
                        ? null
                        : new List<RecordSetting>
                              {
                                  new RecordSetting(LogType.EventRecord, _device.RecordSettings.EventEnable),
                                  new RecordSetting(
                                      LogType.ProfileRecord,
                                      _device.RecordSettings.ProfileEnable,
                                      _device.RecordSettings.ProfileRecordTime),
                                  new RecordSetting(
                                      LogType.CurrentRecord,
                                      _device.RecordSettings.CurrentEnable,
                                      _device.RecordSettings.CurrentRecordTime),
                                  new RecordSetting(
                                      LogType.VoltageRecord,
                                      _device.RecordSettings.VoltageEnable,
                                      _device.RecordSettings.VoltageRecordTime),
                                  new RecordSetting(
                                      LogType.PowerRecord,
                                      _device.RecordSettings.PowerEnable,
                                      _device.RecordSettings.PowerRecordTime),
                                  new RecordSetting(
                                      LogType.THDRecord,
                                      _device.RecordSettings.ThdEnable,
                                      _device.RecordSettings.ThdRecordTime)
                              };
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        public Device DeviceEntity
        {
            get { return _device._entityItem; }
        }

        private Common.Enums.LogType LogTypeConverter(LogType logType)
        {
            switch (logType)
            {
                case LogType.DefaultChart:
                    return Common.Enums.LogType.DefaultChart;
                case LogType.VoltageRecord:
                    return Common.Enums.LogType.VoltageRecord;
                case LogType.PowerRecord:
                    return Common.Enums.LogType.PowerRecord;
                case LogType.CurrentRecord:
                    return Common.Enums.LogType.CurrentRecord;
                case LogType.THDRecord:
                    return Common.Enums.LogType.THDRecord;
                case LogType.ProfileRecord:
                    return Common.Enums.LogType.ProfileRecord;
                case LogType.EventRecord:
                    return Common.Enums.LogType.EventRecord;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private LogType LogTypeConverter(Common.Enums.LogType logType)
        {
            switch (logType)
            {
                case Common.Enums.LogType.VoltageRecord:
                    return LogType.VoltageRecord;
                case Common.Enums.LogType.PowerRecord:
                    return LogType.PowerRecord;
                case Common.Enums.LogType.CurrentRecord:
                    return LogType.CurrentRecord;
                case Common.Enums.LogType.THDRecord:
                    return LogType.THDRecord;
                case Common.Enums.LogType.ProfileRecord:
                    return LogType.ProfileRecord;
                case Common.Enums.LogType.EventRecord:
                    return LogType.EventRecord;
                case Common.Enums.LogType.DefaultChart:
                    return LogType.DefaultChart;
                default:
                    throw new ArgumentOutOfRangeException("logType");
            }
        }

        public void ReadLog(List<LogType> logTypes, DateTime startDate, DateTime endDate)
        {
            var logs = logTypes.Select(LogTypeConverter).ToList();
            _device.ReadLog(logs, startDate, endDate);
        }

        public void StopLog(LogType logType)
        {
            _device.StopLog(LogTypeConverter(logType));
        }
        public int ApproximateRecords(LogType logType, DateTime startDate, DateTime endDate)
        {
            return _device.ApproximateRecords(LogTypeConverter(logType), startDate, endDate);
        }

        public Dictionary<LogType, LogStatus> GetLogStatus()
        {
            var retVal = new Dictionary<LogType, LogStatus>();

            try
            {
                foreach (var item in _device.GetLogStatus())
                {
                    retVal.Add(LogTypeConverter(item.Key), item.Value);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(GetType().FullName + "." + MethodBase.GetCurrentMethod().Name + "() - ex: " + ex.Message);
            }

            return retVal;
        }




        public List<ReportCheckBox> GetReportTypes()
        {
            var retVal = new List<ReportCheckBox>();

            try
            {
                foreach (var item in RecordSettings)
                {
                    retVal.Add(new ReportCheckBox
                                                  {
                                                      Tag = item.LogType,
                                                      IsChecked = item.LogType == LogType.EventRecord,
                                                      IsEnabled = item.IsEnable,
                                                      IsHitTestVisible = item.LogType != LogType.EventRecord
                                                  });
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(GetType().FullName + "." + MethodBase.GetCurrentMethod().Name + "() - ex: " + ex.Message);
            }

            return retVal;
        }

        public List<object> GetRecords(object logType)
        {
            return _device.GetRecords((dynamic)logType);
        }

        public void FinishHim()
        {
            _device.Dispose();
        }
    }
}
