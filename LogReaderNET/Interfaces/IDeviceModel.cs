using System;
using System.Collections.Generic;
using SQLiteDB;
using SQLiteDB.Entities;
using LogReaderNET.Generic;

namespace LogReaderNET.Interfaces
{
    public interface IDeviceInfo
    {
        string DeviceId { get; }
        string DeviceVersionNo { get; }
        UInt32 SerialNumber { get; }
        string SoftwareVersion { get; }
        string HardwareVersion { get; }
        string ModbusTableVersion { get; }
        string BootLoaderVersion { get; }
        DateTime FabricationDate { get; }
        DateTime CalibrationDate { get; }
        /// <summary>Base, Parent, Actual Device Model which uniquely defines itself</summary>
        ModelInfo Model { get; }
    }

    public interface IDeviceModel
    {
        Device DeviceEntity { get; }
        IDeviceInfo DeviceInfo { get; }
        object NetworkSettings { get; }
        List<RecordSetting> RecordSettings { get; }

        /// <summary>To instantiate Device</summary>
        /// <param name="name">Device's Name</param>
        void CreateDevice(string name);

        void ReadLog(List<Enums.LogType> logTypes, DateTime startDate, DateTime endDate);

        void StopLog(Enums.LogType logType);

        /// <summary>To know how many records REALLY read</summary>
        /// <returns>RowCount of Selected Table</returns>
        int ApproximateRecords(Enums.LogType logType, DateTime startDate,
            DateTime endDate);

        Dictionary<Enums.LogType, Enums.LogStatus> GetLogStatus();

        List<ReportCheckBox> GetReportTypes();

        /// <summary>To get limited sum of data</summary>
        List<object> GetRecords(object logType);

        void FinishHim();
    }
}
