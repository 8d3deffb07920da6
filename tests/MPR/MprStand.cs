using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using LogReaderNET;
using MeterStandIn;
using MPR34X_CL.Model;
using SQLiteDB.Common;
using SQLiteDB.Entities;
using Xunit;

namespace LogReader.Tests.MPR
{
    /// <summary>
    /// A database of its own, a stand-in MPR meter on loopback and the MPR Adaptor joined to it the way
    /// DeviceFactory.Device does: a Devices row saved, CreateDevice(name), then DeviceInfo read.
    /// </summary>
    internal sealed class MprStand : IDisposable
    {
        public const string Serial = "A10709_12345678";
        public static readonly DateTime End = new DateTime(2026, 12, 1, 0, 0, 0);
        public readonly TestDb Db = new TestDb();
        public readonly Meter Meter;
        public readonly Adaptor Adaptor = new Adaptor();

        /// <param name="beforeConnect">runs with the meter's port before the adaptor first reads the meter</param>
        public MprStand(int count = 8, Action<ushort> beforeConnect = null)
        {
            Meter = new Meter(new MeterOptions { Family = Family.MPR, Count = count, PeriodMinutes = 15, End = End });
            var port = (ushort)Meter.StartTcp(0);
            using (var d = new Device { Name = "MPR1", Nad = 1, HostIP = "127.0.0.1", TcpPort = port })
                d.Save();
            beforeConnect?.Invoke(port);
            Adaptor.CreateDevice("MPR1");
            Assert.StartsWith("A", Adaptor.DeviceInfo?.DeviceId);
        }

        public Enums.LogStatus? Status(Enums.LogType logType)
        {
            Enums.LogStatus status;
            return Adaptor.GetLogStatus().TryGetValue(logType, out status) ? status : (Enums.LogStatus?)null;
        }

        /// <summary>Waits for the status (or until the time is out) and returns the statuses seen on the way.</summary>
        public List<Enums.LogStatus?> WaitFor(Enums.LogType logType, Enums.LogStatus status, int seconds = 30)
        {
            var seen = new List<Enums.LogStatus?>();
            var sw = Stopwatch.StartNew();
            while (sw.Elapsed.TotalSeconds < seconds)
            {
                var now = Status(logType);
                if (seen.Count == 0 || seen[seen.Count - 1] != now)
                    seen.Add(now);
                if (now == status)
                    return seen;
                Thread.Sleep(5);
            }
            throw new TimeoutException($"{logType} never reached {status}; seen: {string.Join(",", seen)}");
        }

        /// <summary>Waits until the table holds more than n rows (records are saved as they are read).</summary>
        public void WaitForRows(string table, int n)
        {
            var sw = Stopwatch.StartNew();
            while ((new DBConnect().GetValues(Serial, table, DateTime.MinValue, DateTime.MaxValue)?.Rows.Count ?? 0) <= n)
            {
                Assert.True(sw.Elapsed.TotalSeconds < 30, table + " stays at " + n + " rows or fewer");
                Thread.Sleep(5);
            }
        }

        public List<dynamic> Read(Enums.LogType logType, DateTime start, DateTime end)
        {
            Adaptor.ReadLog(new List<Enums.LogType> { logType }, start, end);
            WaitFor(logType, Enums.LogStatus.Stopped);
            return Adaptor.GetRecords(logType);
        }

        public void Dispose()
        {
            Adaptor.FinishHim();
            Meter.Dispose();
            Db.Dispose();
        }
    }
}
