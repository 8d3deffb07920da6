/*
 * Adapts one MPR34X_CL.Common.Device to the IDeviceModel interface from LogReaderNET. CreateDevice
 * must run first, because every other member reads _device. DeviceInfo, RecordSettings,
 * GetReportTypes and GetLogStatus cope with a missing device, and the rest dereference it
 * directly. Log types cross between the two libraries through two LogTypeConverter overloads, one
 * for each direction, so callers use LogReaderNET values and the device uses its own enum. Reads,
 * stops, estimates and record fetches are converted and then forwarded to the device, and status
 * keys are converted back on the way out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using static LogReaderNET.Enums;
using LogReaderNET.Generic;
using LogReaderNET.Interfaces;
using MPR34X_CL.Common;
using SQLiteDB.Entities;

namespace MPR34X_CL.Model
{
    public class Adaptor : IDeviceModel
    {
        /// <summary>
        /// Stays null until CreateDevice runs.
        /// </summary>
        public MPR34X_CL.Common.Device _device;

        public void CreateDevice(string name)
        {
            _device = new MPR34X_CL.Common.Device(name);
        }

        public IDeviceInfo DeviceInfo
        {
            get
            {
                try
                {
                    // Returns null both when no device exists and when reading its info throws, so
                    // a caller cannot tell the two cases apart.
                    if (_device == null) return null;
                    return _device.DeviceInfo;
                }
                catch (Exception ex)
                {
                    Console.WriteLine(GetType().FullName + "." + MethodBase.GetCurrentMethod().Name + "() - ex: " + ex.Message);
                    return null;
                }
            }
        }

        public dynamic NetworkSettings
        {
            // Unlike DeviceInfo, this has no null check, so reading it before CreateDevice throws
            // NullReferenceException.
            get { return _device.NetworkSettings; }
        }

        public List<RecordSetting> RecordSettings
        {
            get
            {
                try
                {
                    if (_device == null) return null;
                    // Builds a new list of seven entries on every read, with the event entry
                    // first. The event entry gets TimeSpan.Zero because RecordSettings holds no
                    // event period. The others copy each enable flag and decoded period.
                    return new List<RecordSetting>()
                        {
                            new RecordSetting(LogType.MPR_EventRecord, _device.RecordSettings.EventEnable, TimeSpan.Zero),
                            new RecordSetting(LogType.MPR_ProfileRecord, _device.RecordSettings.ProfileEnable, _device.RecordSettings.ProfileRecordTime),
                            new RecordSetting(LogType.MPR_CurrentRecord, _device.RecordSettings.CurrentEnable, _device.RecordSettings.CurrentRecordTime),
                            new RecordSetting(LogType.MPR_VoltageRecord, _device.RecordSettings.VoltageEnable, _device.RecordSettings.VoltageRecordTime),
                            new RecordSetting(LogType.MPR_PowerRecord, _device.RecordSettings.PowerEnable, _device.RecordSettings.PowerRecordTime),
                            new RecordSetting(LogType.MPR_THDRecord, _device.RecordSettings.ThdEnable, _device.RecordSettings.ThdRecordTime),
                            new RecordSetting(LogType.MPR_TemperatureRecord, _device.RecordSettings.TemperatureEnable, _device.RecordSettings.TemperatureRecordTime),
                        };
                }
                catch (Exception ex)
                {
                    Console.WriteLine(GetType().FullName + "." + MethodBase.GetCurrentMethod().Name + "() - ex: " + ex.Message);
                    return null;
                }
            }
        }

        public SQLiteDB.Entities.Device DeviceEntity
        {
            // Reads _entityItem directly, so this needs CreateDevice first.
            get { return _device._entityItem; }
        }

        /// <summary>
        /// Maps LogReaderNET types to device types, for example MPR_VoltageRecord to VoltageRecord,
        /// and DefaultChart to DefaultChart. Any value without a case throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        MPR34X_CL.Common.Enums.LogType LogTypeConverter(LogReaderNET.Enums.LogType logType)
        {
            switch (logType)
            {
                case LogReaderNET.Enums.LogType.DefaultChart:
                    return MPR34X_CL.Common.Enums.LogType.DefaultChart;
                case LogReaderNET.Enums.LogType.MPR_VoltageRecord:
                    return MPR34X_CL.Common.Enums.LogType.VoltageRecord;
                case LogReaderNET.Enums.LogType.MPR_PowerRecord:
                    return MPR34X_CL.Common.Enums.LogType.PowerRecord;
                case LogReaderNET.Enums.LogType.MPR_CurrentRecord:
                    return MPR34X_CL.Common.Enums.LogType.CurrentRecord;
                case LogReaderNET.Enums.LogType.MPR_THDRecord:
                    return MPR34X_CL.Common.Enums.LogType.THDRecord;
                case LogReaderNET.Enums.LogType.MPR_ProfileRecord:
                    return MPR34X_CL.Common.Enums.LogType.ProfileRecord;
                case LogReaderNET.Enums.LogType.MPR_EventRecord:
                    return MPR34X_CL.Common.Enums.LogType.EventRecord;
                case LogReaderNET.Enums.LogType.MPR_TemperatureRecord:
                    return MPR34X_CL.Common.Enums.LogType.TemperatureRecord;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Inverse of the overload above. The two mappings are one-to-one, so converted keys cannot
        /// collide when GetLogStatus adds them.
        /// </summary>
        LogReaderNET.Enums.LogType LogTypeConverter(MPR34X_CL.Common.Enums.LogType logType)
        {
            switch (logType)
            {
                case MPR34X_CL.Common.Enums.LogType.DefaultChart:
                    return LogReaderNET.Enums.LogType.DefaultChart;
                case MPR34X_CL.Common.Enums.LogType.VoltageRecord:
                    return LogReaderNET.Enums.LogType.MPR_VoltageRecord;
                case MPR34X_CL.Common.Enums.LogType.PowerRecord:
                    return LogReaderNET.Enums.LogType.MPR_PowerRecord;
                case MPR34X_CL.Common.Enums.LogType.CurrentRecord:
                    return LogReaderNET.Enums.LogType.MPR_CurrentRecord;
                case MPR34X_CL.Common.Enums.LogType.THDRecord:
                    return LogReaderNET.Enums.LogType.MPR_THDRecord;
                case MPR34X_CL.Common.Enums.LogType.ProfileRecord:
                    return LogReaderNET.Enums.LogType.MPR_ProfileRecord;
                case MPR34X_CL.Common.Enums.LogType.EventRecord:
                    return LogReaderNET.Enums.LogType.MPR_EventRecord;
                case MPR34X_CL.Common.Enums.LogType.TemperatureRecord:
                    return LogReaderNET.Enums.LogType.MPR_TemperatureRecord;
                default:
                    throw new ArgumentOutOfRangeException("logType");
            }
        }

        public void ReadLog(List<LogReaderNET.Enums.LogType> logTypes, DateTime startDate, DateTime endDate)
        {
            // The method group resolves to the LogReaderNET-to-device overload because of the
            // element type. ToList converts every entry before the device is called, so one
            // unmapped type throws before any read starts.
            var convertedLogTypes = logTypes.Select(LogTypeConverter).ToList();
            _device.ReadLog(convertedLogTypes, startDate, endDate);
        }

        public void StopLog(LogReaderNET.Enums.LogType logType)
        {
            _device.StopLog(LogTypeConverter(logType));
        }

        public int ApproximateRecords(LogReaderNET.Enums.LogType logType, DateTime startDate, DateTime endDate)
        {
            return _device.ApproximateRecords(LogTypeConverter(logType), startDate, endDate);
        }

        public Dictionary<LogReaderNET.Enums.LogType, LogStatus> GetLogStatus()
        {
            var dic = new Dictionary<LogReaderNET.Enums.LogType, LogStatus>();
            try
            {
                // A failure in the device call or in a conversion is swallowed. Entries added
                // before the failure are returned, and the rest are dropped. Status values pass
                // through unchanged.
                foreach (var kvp in _device.GetLogStatus())
                {
                    dic.Add(LogTypeConverter(kvp.Key), kvp.Value);
                }
            }
            catch (Exception)
            {

            }
            return dic;
        }

        public List<ReportCheckBox> GetReportTypes()
        {
            var reportCheckBoxs = new List<ReportCheckBox>();
            // A null RecordSettings, which happens with no device or a failed read, gives an empty
            // list.
            foreach (var recordSetting in RecordSettings ?? new List<RecordSetting>())
            {
                // The event type is always checked and cannot be clicked, so it is always part of
                // a report. Other types start unchecked. Each box is enabled only when its
                // recording is enabled.
                reportCheckBoxs.Add(new ReportCheckBox()
                {
                    Tag = recordSetting.LogType,
                    IsChecked = recordSetting.LogType == LogReaderNET.Enums.LogType.MPR_EventRecord,
                    IsEnabled = recordSetting.IsEnable,
                    IsHitTestVisible = !(recordSetting.LogType == LogReaderNET.Enums.LogType.MPR_EventRecord)
                });
            }
            return reportCheckBoxs;
        }

        public List<dynamic> GetRecords(dynamic logType)
        {
            // The explicit cast turns the dynamic argument into a LogReaderNET LogType before
            // conversion. A value with no converter case throws ArgumentOutOfRangeException.
            return _device.GetRecords(LogTypeConverter((LogReaderNET.Enums.LogType)logType));
        }

        public void FinishHim()
        {
            // _device stays assigned after this call, so later members still reach the disposed
            // object.
            _device.Dispose();
        }
    }
}
