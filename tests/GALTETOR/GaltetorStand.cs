using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using GALTETOR.Model;
using MeterStandIn;
using static LogReaderNET.Enums;

namespace LogReader.Tests.GALTETOR
{
    /// <summary>
    /// Test helper: a stand-in GALTETOR meter on loopback, registered as a Devices row and opened
    /// through the GALTETOR adaptor the way DeviceFactory.Device joins it.
    /// </summary>
    internal sealed class GaltetorStand : IDisposable
    {
        /// <summary>END_TIME of the meter's newest record; records are 15 minutes long.</summary>
        public static readonly DateTime End = new DateTime(2026, 11, 2, 12, 0, 0);

        public readonly Meter Meter;
        public readonly Adaptor Adaptor = new Adaptor();

        public GaltetorStand(int count = 8, string name = "GAL1", int maxWrite = 123)
        {
            Meter = new Meter(new MeterOptions { Family = Family.GALTETOR, Count = count, End = End, MaxWrite = maxWrite });
            int port = Meter.StartTcp(0);
            using (var d = new SQLiteDB.Entities.Device(name))
            {
                d.Name = name;
                d.Nad = 1;
                d.HostIP = "127.0.0.1";
                d.TcpPort = (ushort)port;
                d.Save();
            }
            Adaptor.CreateDevice(name);
            _ = Adaptor.DeviceInfo;   // DeviceFactory reads the identity right after CreateDevice
        }

        /// <summary>Waits until the log type's status is Stopped (or the time runs out) and returns its records.</summary>
        public List<object> WaitRecords(LogType logType, int seconds = 20)
        {
            var sw = Stopwatch.StartNew();
            while (sw.Elapsed.TotalSeconds < seconds)
            {
                if (Adaptor.GetLogStatus().TryGetValue(logType, out LogStatus s) && s == LogStatus.Stopped)
                    return Adaptor.GetRecords(logType);
                Thread.Sleep(50);
            }
            throw new TimeoutException(logType + " did not stop");
        }

        public List<object> Read(LogType logType, DateTime start, DateTime end)
        {
            Adaptor.ReadLog(new List<LogType> { logType }, start, end);
            return WaitRecords(logType);
        }

        public void Dispose()
        {
            Adaptor.FinishHim();
            Meter.Dispose();
        }
    }
}
