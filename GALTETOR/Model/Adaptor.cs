/*
 * Adapts a Common.Device to the IDeviceModel interface, translating between the shared
 * LogReaderNET LogType values and the device's own Common.Enums.LogType. CreateDevice must run
 * before the other members. Until then, DeviceInfo and RecordSettings return null, and the
 * remaining members dereference a null device. Requests such as ReadLog, StopLog,
 * ApproximateRecords and GetRecords convert the type on the way in and then forward to the device.
 * GetLogStatus converts the keys on the way out, and GetReportTypes builds its checkbox list from
 * RecordSettings. FinishHim disposes the device but keeps the reference.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using static LogReaderNET.Enums;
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

        /// <summary>
        /// Builds six entries in a fixed order, with Event first and given a zero interval. Any
        /// exception while reading the device settings makes the whole property null instead of
        /// returning a partial list.
        /// </summary>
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
                                  new RecordSetting(LogType.GALTETOR_EventRecord, _device.RecordSettings.EventEnable, TimeSpan.Zero),
                                  new RecordSetting(
                                      LogType.GALTETOR_ProfileRecord,
                                      _device.RecordSettings.ProfileEnable,
                                      _device.RecordSettings.ProfileRecordTime),
                                  new RecordSetting(
                                      LogType.GALTETOR_CurrentRecord,
                                      _device.RecordSettings.CurrentEnable,
                                      _device.RecordSettings.CurrentRecordTime),
                                  new RecordSetting(
                                      LogType.GALTETOR_VoltageRecord,
                                      _device.RecordSettings.VoltageEnable,
                                      _device.RecordSettings.VoltageRecordTime),
                                  new RecordSetting(
                                      LogType.GALTETOR_PowerRecord,
                                      _device.RecordSettings.PowerEnable,
                                      _device.RecordSettings.PowerRecordTime),
                                  new RecordSetting(
                                      LogType.GALTETOR_THDRecord,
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

        /// <summary>
        /// Converts a shared type to the device's type. Only DefaultChart and the six GALTETOR_
        /// values are mapped. Any other value throws, and ReadLog, StopLog, ApproximateRecords and
        /// GetRecords do not catch that.
        /// </summary>
        private Common.Enums.LogType LogTypeConverter(LogType logType)
        {
            switch (logType)
            {
                case LogType.DefaultChart:
                    return Common.Enums.LogType.DefaultChart;
                case LogType.GALTETOR_VoltageRecord:
                    return Common.Enums.LogType.VoltageRecord;
                case LogType.GALTETOR_PowerRecord:
                    return Common.Enums.LogType.PowerRecord;
                case LogType.GALTETOR_CurrentRecord:
                    return Common.Enums.LogType.CurrentRecord;
                case LogType.GALTETOR_THDRecord:
                    return Common.Enums.LogType.THDRecord;
                case LogType.GALTETOR_ProfileRecord:
                    return Common.Enums.LogType.ProfileRecord;
                case LogType.GALTETOR_EventRecord:
                    return Common.Enums.LogType.EventRecord;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Converts in the reverse direction. Device types with no case, such as PowerMinRecord,
        /// PowerAvgRecord or PowerMaxRecord, throw here.
        /// </summary>
        private LogType LogTypeConverter(Common.Enums.LogType logType)
        {
            switch (logType)
            {
                case Common.Enums.LogType.VoltageRecord:
                    return LogType.GALTETOR_VoltageRecord;
                case Common.Enums.LogType.PowerRecord:
                    return LogType.GALTETOR_PowerRecord;
                case Common.Enums.LogType.CurrentRecord:
                    return LogType.GALTETOR_CurrentRecord;
                case Common.Enums.LogType.THDRecord:
                    return LogType.GALTETOR_THDRecord;
                case Common.Enums.LogType.ProfileRecord:
                    return LogType.GALTETOR_ProfileRecord;
                case Common.Enums.LogType.EventRecord:
                    return LogType.GALTETOR_EventRecord;
                case Common.Enums.LogType.DefaultChart:
                    return LogType.DefaultChart;
                default:
                    throw new ArgumentOutOfRangeException("logType");
            }
        }

        public void ReadLog(List<LogType> logTypes, DateTime startDate, DateTime endDate)
        {
            // The method group resolves to the shared-to-device overload. ToList converts every
            // type before the device is called, so one unmapped type stops the whole read before
            // it starts.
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
                // If the device returns null, or a key has no mapping, the exception stops the
                // loop. The catch then returns whatever entries were added before the failure,
                // which may be an empty dictionary.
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
                // A null RecordSettings makes the foreach throw. The catch then returns an empty
                // list.
                foreach (var item in RecordSettings)
                {
                    // The Event entry starts checked and cannot be clicked, so it is always
                    // included. Every other entry starts unchecked and can only be used when its
                    // device flag is set.
                    retVal.Add(new ReportCheckBox
                                                  {
                                                      Tag = item.LogType,
                                                      IsChecked = item.LogType == LogType.GALTETOR_EventRecord,
                                                      IsEnabled = item.IsEnable,
                                                      IsHitTestVisible = item.LogType != LogType.GALTETOR_EventRecord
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
            // The object must be a boxed LogReaderNET LogType, otherwise the cast throws
            // InvalidCastException.
            return _device.GetRecords(LogTypeConverter((LogType)logType));
        }

        public void FinishHim()
        {
            // The field still points at the disposed device, so later calls go to that disposed
            // instance.
            _device.Dispose();
        }
    }
}
