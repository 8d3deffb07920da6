/*
 * Declares the contract for a disposable device logger. It covers opening, resetting and closing a
 * connection, and reading device, record and network settings. It also covers estimating and
 * reading logs per LogType into the Results lists, and raw register reads and writes. Results and
 * LogStatuses are both keyed by LogType, and each result list is a SortedList ordered by DateTime.
 */
using System;
using System.Collections.Generic;
using MPR34X_CL;
using MPR34X_CL.Common;

using System.Net.Sockets;
using static LogReaderNET.Enums;

namespace MPR34X_CL.Generic
{
    public interface IDeviceLogger : IDisposable
    {
        string SerialNumber                                                 { get; }
        DeviceInfo DeviceInformation                                        { get; set; }
        RecordSettings RecordSetting                                        { get; set; }
        NetworkSettings NetworkSetting                                      { get; set; }
        Dictionary<Enums.LogType, LogStatus> LogStatuses                    { get; set; }
        /// <summary>
        /// A SortedList holds one value per key, so two records with the same timestamp cannot both
        /// be kept under one log type. Values are typed object, so callers must cast each entry to
        /// the record type they expect.
        /// </summary>
        Dictionary<Enums.LogType, SortedList<DateTime, object>> Results     { get; set; }
        void InitiateLogger();
        Enums.ReturnCodes SetConnection();
        void AbortOperations();
        Enums.ReturnCodes CloseConnection();
        Enums.ReturnCodes ResetConnection();
        void PrintModbusError(int stat);
        void StartQueue(object o);
        DeviceInfo ReadDeviceInfo();
        RecordSettings ReadRecordSettings();
        NetworkSettings ReadNetworkSettings();
        bool ResetRecordIndexes();
        bool SetRecordIndex(Enums.LogType logType, double recordIndex);
        bool ResetList(Enums.LogType logType);
        int ApproximateRecords(Enums.LogType logType, DateTime startDate, DateTime endDate);
        /// <summary>
        /// This overload takes several log types over one date range and returns one count per
        /// requested type.
        /// </summary>
        Dictionary<Enums.LogType, int> ApproximateRecords(List<Enums.LogType> logTypes, DateTime startDate, DateTime endDate);
        int ApproximateLog(Enums.LogType logType, DateTime lastDate, int startIndex, int endIndex);
        void ReadLog(List<Enums.LogType> logTypes, DateTime startDate, DateTime endDate);
        void StopLog(Enums.LogType logType);
        void GetLogRecordsFromDB(QueuedLog log);
        string GetLogTableName(Enums.LogType logType);
        bool AddRecord2List(Enums.LogType logType, object value);
        bool AddRecord2ListFromDB(QueuedLog log, object value);
        void ReadDeviceLogs(QueuedLog log);
        void ReadEventRecords(QueuedLog log);
        void ReadDeviceEventRecords(QueuedLog log);
        object GetRecordFromDevice(Enums.LogType logType, bool isApproximation);
        /// <summary>
        /// Takes a ushort register buffer and the log type it belongs to, and returns the record as
        /// an untyped object.
        /// </summary>
        object SetModbus2Class(Enums.LogType logType, ushort[] buffer);
        int VersionConverter(string version);
        /// <summary>
        /// Register reads and writes return a ushort status, while PrintModbusError takes an int
        /// status. The read count is a ushort but the write count is an int.
        /// </summary>
        ushort ReadMultipleRegisters(ushort startRef, ushort[] regArr, ushort refCnt);
        ushort ReadMultipleRegisters(ushort startRef, ushort[] regArr, ushort refCnt, int retryCount);
        ushort WriteMultipleRegisters(ushort startRef, ushort[] regArr, int refCnt);
        ushort WriteMultipleRegisters(ushort startRef, ushort[] regArr, int refCnt, int retryCount);
        void Free();
        void Dispose();
        /// <summary>
        /// Dispose(bool) is part of the public contract here, so every implementation must expose
        /// it publicly alongside Dispose().
        /// </summary>
        void Dispose(bool disposedStatus);
    }
}
