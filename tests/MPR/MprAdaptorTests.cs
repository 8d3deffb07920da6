using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using LogReaderNET;
using ModbusFT;
using MPR34X_CL.Generic;
using SQLiteDB.Common;
using Xunit;
using static MPR34X_CL.Common.Enums;

namespace LogReader.Tests.MPR
{
    public class MprAdaptorTests
    {
        /// <summary>
        /// The adaptor's log types in the order RecordSettings and GetReportTypes give them;
        /// several asserts compare whole sequences against this array, so its order matters.
        /// </summary>
        private static readonly Enums.LogType[] Logs =
        {
            Enums.LogType.MPR_EventRecord, Enums.LogType.MPR_ProfileRecord, Enums.LogType.MPR_CurrentRecord, Enums.LogType.MPR_VoltageRecord,
            Enums.LogType.MPR_PowerRecord, Enums.LogType.MPR_THDRecord, Enums.LogType.MPR_TemperatureRecord
        };

        [Fact]
        public void DeviceInfoAndModelAreRead()
        {
            using var s = new MprStand();
            var info = s.Adaptor.DeviceInfo;
            Assert.Equal(("A107", "09", 12345678u), (info.DeviceId, info.DeviceVersionNo, info.SerialNumber));
            Assert.Equal(("01.05.00", "01.00.00", "3", "2"), (info.SoftwareVersion, info.HardwareVersion, info.ModbusTableVersion, info.BootLoaderVersion));
            // The expected dates pass through LocalDateTime, so the adaptor must turn the meter's
            // Unix seconds into local time, and the test holds in any time zone.
            Assert.Equal(DateTimeOffset.FromUnixTimeSeconds(1704067200).LocalDateTime, info.FabricationDate);
            Assert.Equal(DateTimeOffset.FromUnixTimeSeconds(1704153600).LocalDateTime, info.CalibrationDate);
            Assert.Equal(("MPR", "MPR4x", "MPR-47S"), (info.Model.BaseModel, info.Model.ParentModel, info.Model.Model));
        }

        [Fact]
        public void NetworkSettingsAreRead()
        {
            using var s = new MprStand();
            NetworkSettings n = s.Adaptor.NetworkSettings;
            Assert.Equal((NetworkType.nt_3P4W, CurrentTransformerSecondary.cts_5A, (ushort)100), (n.NetworkType, n.CurrentTransformerSecondary, n.CurrentTransformerPrimary));
            Assert.Equal((VoltageTransformerPresent.vtp_None, (ushort)100, 400u), (n.VoltageTransformerPresent, n.VoltageTransformerSecondary, n.VoltageTransformerPrimary));
            Assert.Equal((15.0, 15.0, 1.0), (n.PDemandTime.TotalMinutes, n.IDemandTime.TotalMinutes, n.VAverageTime.TotalMinutes));
            Assert.Equal((SystemFrequency.sf_50Hz, 230u, (ushort)5), (n.SystemFrequency, n.SystemVoltage, n.SystemCurrent));
            Assert.Equal((90.0, 2.0, 110.0, 2.0), (n.SagLevel, n.SagHysteresis, n.SwellLevel, n.SwellHysteresis));
        }

        [Fact]
        public void RecordSettingsAndReportTypesAreRead()
        {
            using var s = new MprStand();
            Assert.Equal(Logs, s.Adaptor.RecordSettings.Select(r => r.LogType));
            Assert.All(s.Adaptor.RecordSettings, r => Assert.True(r.IsEnable));
            // The event log has no record period (0), while each other log is taken every 15
            // minutes, the PeriodMinutes the stand gives its meter.
            Assert.Equal(new[] { 0.0, 15, 15, 15, 15, 15, 15 }, s.Adaptor.RecordSettings.Select(r => r.RecordTime.TotalMinutes));

            var reports = s.Adaptor.GetReportTypes();
            Assert.Equal(Logs, reports.Select(r => (Enums.LogType)r.Tag));
            // Only the event log starts checked, and it alone is not hit-test visible.
            Assert.Equal(new[] { true, false, false, false, false, false, false }, reports.Select(r => r.IsChecked));
            Assert.Equal(new[] { false, true, true, true, true, true, true }, reports.Select(r => r.IsHitTestVisible));
            // An adaptor on which CreateDevice was never called gives no report types at all.
            Assert.Empty(new MPR34X_CL.Model.Adaptor().GetReportTypes());
        }

        /// <summary>Devices that log no records, or no THD, report them disabled whatever the meter holds.</summary>
        [Theory]
        [InlineData(0xA106, 0x0901, false, false)]
        [InlineData(0xA131, 0x0101, false, false)]
        [InlineData(0xA107, 0x0201, true, false)]
        public void RecordSettingsAreOverriddenByDeviceId(int id, int version, bool others, bool thd)
        {
            // beforeConnect runs after the Devices row is saved but before CreateDevice, so the
            // adaptor's first read already sees the new device id and version.
            using var s = new MprStand(beforeConnect: port =>
            {
                // The stand-in keeps every register writable: give it another device id and version.
                using var b = new Base(1, "127.0.0.1", port) { Timeout = 1000 };
                Assert.Equal(0, b.WriteMultipleRegisters(60417, new[] { (ushort)id, (ushort)version }, 2));
            });
            var settings = s.Adaptor.RecordSettings.ToDictionary(r => r.LogType, r => r.IsEnable);
            Assert.True(settings[Enums.LogType.MPR_EventRecord]);
            Assert.Equal(thd, settings[Enums.LogType.MPR_THDRecord]);
            // Skip(1) leaves out the event log, which stays enabled for every device in the data;
            // THD is checked on its own above.
            Assert.All(Logs.Skip(1).Where(l => l != Enums.LogType.MPR_THDRecord), l => Assert.Equal(others, settings[l]));
            // GetReportTypes follows the same overrides, with each report's IsEnabled matching the
            // setting at the same position.
            Assert.Equal(settings.Values, s.Adaptor.GetReportTypes().Select(r => r.IsEnabled));
        }

        [Fact]
        public void TwoMetersAreEachReadOverTheirOwnConnection()
        {
            using var a = new MprStand();
            // The second meter is given 200 where the first keeps 100, so equal results would mean
            // both adaptors read through one connection.
            using var b = new MprStand(beforeConnect: port =>
            {
                using var m = new Base(1, "127.0.0.1", port) { Timeout = 1000 };
                Assert.Equal(0, m.WriteMultipleRegisters(16387, new ushort[] { 200 }, 1));
            });
            NetworkSettings na = a.Adaptor.NetworkSettings, nb = b.Adaptor.NetworkSettings;
            Assert.Equal(((ushort)100, (ushort)200), (na.CurrentTransformerPrimary, nb.CurrentTransformerPrimary));
        }

        [Fact]
        public void ApproximateRecordsCountsPeriodsFromStartToNow()
        {
            using var s = new MprStand();
            // Start lies 40 periods and 7 minutes before now. The expected 39 is far more than the
            // 4 periods between start and the end argument, so the count runs toward the current
            // time, not toward end.
            var start = DateTime.Now.AddMinutes(-15 * 40 - 7);
            Assert.Equal(39, s.Adaptor.ApproximateRecords(Enums.LogType.MPR_PowerRecord, start, start.AddHours(1)));
            // The event log's record time is 0, so it gives no estimate.
            Assert.Equal(0, s.Adaptor.ApproximateRecords(Enums.LogType.MPR_EventRecord, start, start.AddHours(1)));
        }

        [Fact]
        public void LogStatusGoesFromInQueueThroughOnProgressToStopped()
        {
            using var s = new MprStand(count: 40);
            // Ten hours hold 40 periods of 15 minutes, ending at End, End-15 min, and so on down
            // to End-585 min, so all 40 records of the meter fall inside the range.
            s.Adaptor.ReadLog(new List<Enums.LogType> { Enums.LogType.MPR_CurrentRecord }, MprStand.End.AddHours(-10), MprStand.End);
            // WaitFor's first poll comes right after ReadLog returns and must already see InQueue,
            // since a null first status would appear in the list.
            Assert.Equal(new Enums.LogStatus?[] { Enums.LogStatus.InQueue, Enums.LogStatus.OnProgress, Enums.LogStatus.Stopped },
                s.WaitFor(Enums.LogType.MPR_CurrentRecord, Enums.LogStatus.Stopped));
            Assert.Equal(40, s.Adaptor.GetRecords(Enums.LogType.MPR_CurrentRecord).Count);
        }

        [Fact]
        public void StopLogDropsAQueuedDownload()
        {
            using var s = new MprStand();
            s.Adaptor.ReadLog(new List<Enums.LogType> { Enums.LogType.MPR_CurrentRecord, Enums.LogType.MPR_THDRecord }, MprStand.End.AddHours(-1), MprStand.End);
            // THD is still queued behind the current log when it is stopped.
            s.Adaptor.StopLog(Enums.LogType.MPR_THDRecord);
            s.WaitFor(Enums.LogType.MPR_CurrentRecord, Enums.LogStatus.Stopped);
            // The pause gives a dropped download time to have run anyway, so the null result and
            // empty table below would catch it.
            Thread.Sleep(1500);
            // A one-hour range holds the records ending at End-45, End-30, End-15 and End; the
            // record ending exactly at the range start is left out.
            Assert.Equal(4, s.Adaptor.GetRecords(Enums.LogType.MPR_CurrentRecord).Count);
            Assert.Null(s.Adaptor.GetRecords(Enums.LogType.MPR_THDRecord));
            Assert.Equal(0, new DBConnect().GetValues(MprStand.Serial, "THDRecords", MprStand.End.AddHours(-1), MprStand.End).Rows.Count);
        }

        [Fact]
        public void StopLogEndsARunningDownloadAndTheNextOneRuns()
        {
            using var s = new MprStand(count: 3000);
            // Forty days hold 3840 periods, more than the meter's 3000 records, so left alone the
            // download would read all 3000.
            s.Adaptor.ReadLog(new List<Enums.LogType> { Enums.LogType.MPR_VoltageRecord }, MprStand.End.AddDays(-40), MprStand.End);
            // More than 10 saved rows show the voltage download is under way before the next log
            // is queued and the stop is sent.
            s.WaitForRows("VoltageRecords", 10);
            s.Adaptor.ReadLog(new List<Enums.LogType> { Enums.LogType.MPR_PowerRecord }, MprStand.End.AddHours(-1), MprStand.End);
            s.Adaptor.StopLog(Enums.LogType.MPR_VoltageRecord);
            // The stopped download has 5 seconds to reach Stopped, and the queued power log then
            // runs to its end.
            s.WaitFor(Enums.LogType.MPR_VoltageRecord, Enums.LogStatus.Stopped, 5);
            s.WaitFor(Enums.LogType.MPR_PowerRecord, Enums.LogStatus.Stopped, 10);
            Assert.Equal(4, s.Adaptor.GetRecords(Enums.LogType.MPR_PowerRecord).Count);
            // The stopped download may have kept none or some of its records, but not all 3000;
            // the ?? covers GetRecords giving null.
            Assert.InRange(s.Adaptor.GetRecords(Enums.LogType.MPR_VoltageRecord)?.Count ?? 0, 0, 2999);
        }

        /// <summary>The meter goes away during a download: it and the next queued one end (Stopped).</summary>
        [Fact]
        public void LostMeterEndsTheRunningAndTheQueuedDownload()
        {
            using var s = new MprStand(count: 3000);
            s.Adaptor.ReadLog(new List<Enums.LogType> { Enums.LogType.MPR_VoltageRecord, Enums.LogType.MPR_PowerRecord }, MprStand.End.AddDays(-40), MprStand.End);
            s.WaitForRows("VoltageRecords", 10);
            s.Meter.Dispose();
            s.WaitFor(Enums.LogType.MPR_VoltageRecord, Enums.LogStatus.Stopped);
            s.WaitFor(Enums.LogType.MPR_PowerRecord, Enums.LogStatus.Stopped);
        }

        [Fact]
        public void DisposeAbortsTheDownloadAndDropsTheQueue()
        {
            using var s = new MprStand(count: 3000);
            s.Adaptor.ReadLog(new List<Enums.LogType> { Enums.LogType.MPR_VoltageRecord, Enums.LogType.MPR_PowerRecord }, MprStand.End.AddDays(-40), MprStand.End);
            s.WaitForRows("VoltageRecords", 10);
            // This is the call MprStand.Dispose makes; making it here lets the test inspect the
            // adaptor after the abort.
            s.Adaptor.FinishHim();
            s.WaitFor(Enums.LogType.MPR_VoltageRecord, Enums.LogStatus.Stopped, 5);
            Thread.Sleep(1500);
            // The queued power log never starts, so there are no records in memory and no rows in
            // its table.
            Assert.Null(s.Adaptor.GetRecords(Enums.LogType.MPR_PowerRecord));
            Assert.Equal(0, new DBConnect().GetValues(MprStand.Serial, "PowerRecords", MprStand.End.AddDays(-40), MprStand.End).Rows.Count);
        }

        [Fact]
        public void DeleteDeviceDataRemovesTheMetersRecords()
        {
            using var s = new MprStand();
            // Reading two logs saves rows under the stand's serial number, so that serial appears
            // among the database's serials.
            s.Read(Enums.LogType.MPR_ProfileRecord, MprStand.End.AddHours(-1), MprStand.End);
            s.Read(Enums.LogType.MPR_EventRecord, MprStand.End.AddHours(-1), MprStand.End);
            Assert.Contains(MprStand.Serial, new DBConnect().GetSerialNumbers());

            // a device just loaded, before anything has built its logger
            Assert.True(new MPR34X_CL.Common.Device("MPR1").DeleteDeviceData());
            Assert.DoesNotContain(MprStand.Serial, new DBConnect().GetSerialNumbers());

            // After this read the adaptor's own device object has a logger, and deleting through
            // it must still clear the rows.
            s.Read(Enums.LogType.MPR_ProfileRecord, MprStand.End.AddHours(-1), MprStand.End);
            Assert.True(s.Adaptor._device.DeleteDeviceData());
            Assert.DoesNotContain(MprStand.Serial, new DBConnect().GetSerialNumbers());
        }
    }
}
