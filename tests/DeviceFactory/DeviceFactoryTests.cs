/*
 * Drives the public DeviceFactory.Device class end to end against Meter instances served over
 * loopback TCP or a serial device path, each test inside its own TestDb scope. A Device built with
 * connection settings identifies the meter, takes the MPR or GALTETOR driver matching the id it
 * reports, and stores the settings under the given name; a Device built from a name alone reloads
 * them. Log downloads run in the background: ReadLog queues each type, GetLogStatus moves it from
 * InQueue through OnProgress to Stopped, and GetRecords returns the decoded records. StopLog and
 * Dispose are checked to end a running download and to drop queued ones.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using MeterStandIn;
using SQLiteDB.Common;
using Xunit;
using static LogReaderNET.Enums;

namespace LogReader.Tests.DeviceFactory
{
    /// <summary>The public entry, DeviceFactory.Device, against stand-in meters on loopback.</summary>
    public class DeviceFactoryTests
    {
        /// <summary>
        /// Newest record time every meter serves; each log range below is measured back from it.
        /// </summary>
        private static readonly DateTime End = new DateTime(2026, 12, 1, 0, 0, 0);

        /// <summary>
        /// Starts a meter on TCP port 0 and hands back, through port, the port it actually listens
        /// on; count sets how many log records the meter holds, and serial and deviceId set the
        /// identity it reports.
        /// </summary>
        private static Meter StartMeter(Family family, out ushort port, uint serial = 12345678, int count = 8, ushort deviceId = 0)
        {
            var meter = new Meter(new MeterOptions { Family = family, Count = count, End = End, SerialNumber = serial, DeviceId = deviceId });
            port = (ushort)meter.StartTcp(0);
            return meter;
        }

        /// <summary>
        /// Polls every 20 ms until every log type in GetLogStatus is Stopped, failing the test once
        /// the given seconds pass; any type still InQueue or OnProgress keeps it waiting.
        /// </summary>
        private static void WaitUntilStopped(global::DeviceFactory.Device device, int seconds = 30)
        {
            var sw = Stopwatch.StartNew();
            while (device.GetLogStatus().Values.Any(q => q != LogStatus.Stopped))
            {
                Assert.True(sw.Elapsed.TotalSeconds < seconds, "the download did not stop");
                Thread.Sleep(20);
            }
        }

        [Theory]
        [InlineData(Family.MPR, "A107", "MPR-47S", typeof(MPR34X_CL.Generic.NetworkSettings))]
        [InlineData(Family.GALTETOR, "C103", "RGA-15S", typeof(global::GALTETOR.Generic.NetworkSettings))]
        public void TcpMeterIsRegisteredAndGetsItsFamilysDriver(Family family, string id, string model, Type networkSettings)
        {
            using (new TestDb())
            using (var meter = StartMeter(family, out ushort port))
            using (var device = new global::DeviceFactory.Device("Port1", 1, "127.0.0.1", port))
            {
                // Expected id and model come from the InlineData row, and the family's
                // NetworkSettings type shows which driver was chosen.
                Assert.Equal(id, device.DeviceInfo.DeviceId);
                Assert.Equal(12345678u, device.DeviceInfo.SerialNumber);
                Assert.Equal(model, device.DeviceInfo.Model.Model);
                Assert.IsType(networkSettings, device.NetworkSettings);
                // The TCP port must be kept both on the device entity and in the single stored
                // row.
                Assert.Equal(port, device.DeviceEntity.TcpPort);
                Assert.Equal(port, new DBConnect().GetDevices().Single().TcpPort);
            }
        }

        [Theory]
        [InlineData(Family.MPR, "A107")]
        [InlineData(Family.GALTETOR, "C103")]
        public void SerialMeterIsRegisteredAndRead(Family family, string id)
        {
            using (new TestDb())
            using (var meter = new Meter(new MeterOptions { Family = family, Count = 8, End = End }))
            {
                // StartSerial's device path is published as MODBUSFT_COM9, the variable the Modbus
                // layer reads to resolve port Com9, matching the COM number 9 the device passes
                // and asserts below.
                Environment.SetEnvironmentVariable("MODBUSFT_COM9", meter.StartSerial());
                using (var device = new global::DeviceFactory.Device("Line9", 1, 9, 9600, 8, 1, 0))
                {
                    Assert.Equal(id, device.DeviceInfo.DeviceId);
                    Assert.Equal(12345678u, device.DeviceInfo.SerialNumber);
                    Assert.Equal(9, device.DeviceEntity.ComPort);
                    // A serial registration leaves HostIP null or empty.
                    Assert.True(string.IsNullOrEmpty(device.DeviceEntity.HostIP));
                }
            }
        }

        [Fact]
        public void StoredMeterIsOpenedByName()
        {
            using (new TestDb())
            using (var meter = StartMeter(Family.GALTETOR, out ushort port, serial: 777))
            {
                // Registers the meter as Port1 and disposes it at once, so the next Device can
                // reach the meter only through the stored row.
                new global::DeviceFactory.Device("Port1", 1, "127.0.0.1", port).Dispose();
                using (var device = new global::DeviceFactory.Device("Port1"))
                {
                    Assert.Equal("C103", device.DeviceInfo.DeviceId);
                    Assert.Equal(777u, device.DeviceInfo.SerialNumber);
                }
            }
        }

        [Fact]
        public void NameThatIsNotStoredHasNoDeviceInfoAndDisposes()
        {
            using (new TestDb())
            {
                // A name with no stored row still yields a Device, with DeviceInfo null, and
                // Dispose must succeed on it.
                var device = new global::DeviceFactory.Device("Nobody");
                Assert.Null(device.DeviceInfo);
                device.Dispose();
            }
        }

        [Fact]
        public void RegisteringANameAgainStoresAndUsesTheNewSettings()
        {
            using (new TestDb())
            using (var first = StartMeter(Family.MPR, out ushort port1, serial: 111))
            using (var second = StartMeter(Family.MPR, out ushort port2, serial: 222))
            {
                // Port1 is first stored with NAD 1 and port1; registering it again with NAD 2 and
                // port2 must replace that row, as Single proves, and connect to the second meter,
                // serial 222.
                new global::DeviceFactory.Device("Port1", 1, "127.0.0.1", port1).Dispose();
                using (var device = new global::DeviceFactory.Device("Port1", 2, "127.0.0.1", port2))
                {
                    Assert.Equal(222u, device.DeviceInfo.SerialNumber);
                    var row = new DBConnect().GetDevices().Single();
                    Assert.Equal((port2, (ushort)2), (row.TcpPort.Value, row.Nad));
                }
            }
        }

        [Fact]
        public void MeterOfNeitherFamilyLeavesNoDriver()
        {
            // The meter reports deviceId 0xB201, which matches neither driver, so Device holds no
            // driver and reading DeviceInfo throws NullReferenceException.
            using (new TestDb())
            using (var meter = StartMeter(Family.GALTETOR, out ushort port, deviceId: 0xB201))
            using (var device = new global::DeviceFactory.Device("Port1", 1, "127.0.0.1", port))
                Assert.Throws<NullReferenceException>(() => device.DeviceInfo);
        }

        [Theory]
        [InlineData(Family.MPR, LogType.MPR_VoltageRecord, LogType.MPR_EventRecord)]
        [InlineData(Family.GALTETOR, LogType.GALTETOR_VoltageRecord, LogType.GALTETOR_EventRecord)]
        public void ReadLogDownloadsAnIntervalLogAndTheEventLog(Family family, LogType interval, LogType events)
        {
            using (new TestDb())
            using (var meter = StartMeter(family, out ushort port))
            using (var device = new global::DeviceFactory.Device("Port1", 1, "127.0.0.1", port))
            {
                // Right after the call the event log is still waiting behind the interval log, so
                // its status is InQueue.
                device.ReadLog(new List<LogType> { interval, events }, End.AddHours(-1), End);
                Assert.Equal(LogStatus.InQueue, device.GetLogStatus()[events]);
                WaitUntilStopped(device);

                // Records must come back oldest first with the newest ending at End; 4 or 5 fit a
                // one-hour window depending on whether the record ending at the range start is
                // included.
                var ends = device.GetRecords(interval).Select(q => (DateTime)q.END_TIME).ToList();
                Assert.Equal(ends.OrderBy(q => q), ends);
                Assert.Equal(End, ends.Last());
                Assert.InRange(ends.Count, 4, 5);
                Assert.InRange(device.GetRecords(events).Count, 4, 5);
            }
        }

        [Fact]
        public void StopLogEndsARunningDownload()
        {
            using (new TestDb())
            using (var meter = StartMeter(Family.MPR, out ushort port, count: 3000))
            using (var device = new global::DeviceFactory.Device("Port1", 1, "127.0.0.1", port))
            {
                // 3000 records over a 40-day window keep the download running past the 300 ms
                // pause, so StopLog hits it midway.
                device.ReadLog(new List<LogType> { LogType.MPR_VoltageRecord }, End.AddDays(-40), End);
                while (device.GetLogStatus()[LogType.MPR_VoltageRecord] != LogStatus.OnProgress)
                    Thread.Sleep(5);
                Thread.Sleep(300);
                device.StopLog(LogType.MPR_VoltageRecord);
                WaitUntilStopped(device, 5);
                // A partial result: at least one record saved before the stop, but fewer than all
                // 3000.
                Assert.InRange(device.GetRecords(LogType.MPR_VoltageRecord).Count, 1, 2999);
            }
        }

        [Fact]
        public void DisposeEndsTheDownloadAndDropsTheQueue()
        {
            using (new TestDb())
            using (var meter = StartMeter(Family.GALTETOR, out ushort port, count: 3000))
            {
                var device = new global::DeviceFactory.Device("Port1", 1, "127.0.0.1", port);
                device.ReadLog(new List<LogType> { LogType.GALTETOR_VoltageRecord, LogType.GALTETOR_CurrentRecord }, End.AddDays(-40), End);
                while (device.GetLogStatus()[LogType.GALTETOR_VoltageRecord] != LogStatus.OnProgress)
                    Thread.Sleep(5);
                // Disposing while the voltage download is OnProgress; after the 1.5 s pause it
                // must be Stopped, and the current download queued behind it must never start,
                // staying InQueue with no records.
                device.Dispose();
                Thread.Sleep(1500);
                Assert.Equal(LogStatus.Stopped, device.GetLogStatus()[LogType.GALTETOR_VoltageRecord]);
                Assert.Equal(LogStatus.InQueue, device.GetLogStatus()[LogType.GALTETOR_CurrentRecord]);
                Assert.Null(device.GetRecords(LogType.GALTETOR_CurrentRecord));
            }
        }
    }
}
