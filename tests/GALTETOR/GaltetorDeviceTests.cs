/*
 * Checks the GALTETOR adaptor through GaltetorStand.Adaptor inside a TestDb scope: decoding of
 * identity and model, network and record settings, the report list built from those settings, and
 * the record estimate. The remaining tests cover how StopLog, FinishHim and disposing a second
 * stand affect queued and running downloads, using sleeps and bounded polling loops to let the
 * background download move on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using GALTETOR.Generic;
using Xunit;
using static LogReaderNET.Enums;

namespace LogReader.Tests.GALTETOR
{
    public class GaltetorDeviceTests
    {
        [Fact]
        public void DeviceInfo_ReadsIdentityAndModel()
        {
            using var db = new TestDb();
            using var stand = new GaltetorStand();

            var info = stand.Adaptor.DeviceInfo;

            Assert.Equal("C103", info.DeviceId);
            Assert.Equal("01", info.DeviceVersionNo);
            Assert.Equal(12345678u, info.SerialNumber);
            Assert.Equal("01.02.00", info.SoftwareVersion);
            Assert.Equal("01.00.03", info.ModbusTableVersion);
            // The fabrication date is expected as a UTC midnight converted to local time, so the
            // adaptor must return it in local time.
            Assert.Equal(new DateTimeOffset(2024, 1, 1, 0, 0, 0, TimeSpan.Zero).LocalDateTime, info.FabricationDate);
            Assert.Equal("GALTETOR", info.Model.BaseModel);
            Assert.Equal("RGA-15S", info.Model.Model);
        }

        [Fact]
        public void NetworkSettings_AreDecoded()
        {
            using var db = new TestDb();
            using var stand = new GaltetorStand();

            // IsType both checks and casts, so another family's NetworkSettings fails here.
            var net = Assert.IsType<NetworkSettings>(stand.Adaptor.NetworkSettings);

            Assert.Equal(230f, net.SystemNominalVoltageValue);
            Assert.Equal(400f, net.VoltageTransformerPrimaryValue);
            Assert.Equal(TimeSpan.FromMinutes(15), net.PDemandTime);
            Assert.Equal(9600u, net.BaudRate);
        }

        [Fact]
        public void RecordSettings_AndReportTypes()
        {
            using var db = new TestDb();
            using var stand = new GaltetorStand();

            var settings = stand.Adaptor.RecordSettings;
            var reports = stand.Adaptor.GetReportTypes();

            // Six log types, all enabled; the event log has no recording period, unlike the
            // 15-minute power log.
            Assert.Equal(6, settings.Count);
            Assert.All(settings, s => Assert.True(s.IsEnable));
            Assert.Equal(TimeSpan.Zero, settings.Single(s => s.LogType == LogType.GALTETOR_EventRecord).RecordTime);
            Assert.Equal(TimeSpan.FromMinutes(15), settings.Single(s => s.LogType == LogType.GALTETOR_PowerRecord).RecordTime);
            // Report tags must follow the record settings one for one and in the same order.
            Assert.Equal(settings.Select(s => (object)s.LogType), reports.Select(r => r.Tag));
            var ev = reports.Single(r => (LogType)r.Tag == LogType.GALTETOR_EventRecord);
            // The event report is checked and takes no mouse input, so it can't be unticked; every
            // other report starts unchecked and selectable.
            Assert.True(ev.IsChecked);
            Assert.False(ev.IsHitTestVisible);
            Assert.All(reports.Where(r => r != ev), r => Assert.True(!r.IsChecked && r.IsHitTestVisible));
        }

        [Fact]
        public void ApproximateRecords_DividesRangeByPeriod()
        {
            using var db = new TestDb();
            using var stand = new GaltetorStand();
            var end = GaltetorStand.End;

            // Two hours over the 15-minute voltage period gives 120 / 15 = 8; the event log, with
            // a zero period, yields 0.
            Assert.Equal(8, stand.Adaptor.ApproximateRecords(LogType.GALTETOR_VoltageRecord, end.AddHours(-2), end));
            Assert.Equal(0, stand.Adaptor.ApproximateRecords(LogType.GALTETOR_EventRecord, end.AddHours(-2), end));
        }

        [Fact]
        public void StopLog_RemovesQueuedDownload()
        {
            using var db = new TestDb();
            using var stand = new GaltetorStand();
            var end = GaltetorStand.End;

            // Both types are queued; stopping CurrentRecord while still queued must remove it
            // without disturbing the voltage download.
            stand.Adaptor.ReadLog(new List<LogType> { LogType.GALTETOR_VoltageRecord, LogType.GALTETOR_CurrentRecord }, end.AddHours(-1), end);
            stand.Adaptor.StopLog(LogType.GALTETOR_CurrentRecord);

            Assert.NotEmpty(stand.WaitRecords(LogType.GALTETOR_VoltageRecord));
            // The pause gives the current download time to have started had it stayed queued; it
            // must still be InQueue with null records.
            Thread.Sleep(1500);
            Assert.Equal(LogStatus.InQueue, stand.Adaptor.GetLogStatus()[LogType.GALTETOR_CurrentRecord]);
            Assert.Null(stand.Adaptor.GetRecords(LogType.GALTETOR_CurrentRecord));
        }

        [Fact]
        public void Dispose_OfOneMeter_LeavesAnothersDownloadRunning()
        {
            using var db = new TestDb();
            using var stand = new GaltetorStand(count: 40);
            var other = new GaltetorStand(name: "GAL2");
            var end = GaltetorStand.End;

            // The loop waits up to 4 s (400 × 10 ms) for this download to leave InQueue, so GAL2
            // is disposed while the first stand is reading.
            stand.Adaptor.ReadLog(new List<LogType> { LogType.GALTETOR_VoltageRecord }, end.AddDays(-1), end);
            for (int k = 0; k < 400 && stand.Adaptor.GetLogStatus()[LogType.GALTETOR_VoltageRecord] == LogStatus.InQueue; k++)
                Thread.Sleep(10);
            other.Dispose();

            // All 40 records arrive, showing that disposing GAL2 did not end the first stand's
            // download.
            Assert.Equal(40, stand.WaitRecords(LogType.GALTETOR_VoltageRecord)?.Count);
        }

        [Fact]
        public void Dispose_DropsQueuedDownloads()
        {
            using var db = new TestDb();
            using var stand = new GaltetorStand();
            var end = GaltetorStand.End;

            stand.Adaptor.ReadLog(new List<LogType> { LogType.GALTETOR_VoltageRecord }, end.AddHours(-1), end);
            // FinishHim right after queuing: after 1.5 s the download must still be InQueue with
            // no records, meaning it never started.
            stand.Adaptor.FinishHim();
            Thread.Sleep(1500);

            Assert.Equal(LogStatus.InQueue, stand.Adaptor.GetLogStatus()[LogType.GALTETOR_VoltageRecord]);
            Assert.Null(stand.Adaptor.GetRecords(LogType.GALTETOR_VoltageRecord));
        }
    }
}
