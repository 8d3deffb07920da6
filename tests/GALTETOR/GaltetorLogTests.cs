/*
 * Checks how GALTETOR log downloads are decoded, saved in SQLite and returned, using GaltetorStand
 * and direct SQLite access under the meter's serial key. The stand's records lie 15 minutes apart
 * with the newest ending at End, and field values rise by one per step back in time, so each test
 * can predict exact end times and values. It also covers reuse of stored records, ranges older
 * than the meter's data, an index reset the meter refuses, stored indexes shifted to start at 0,
 * deleting a device's data, and the event code converters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GALTETOR.Entities;
using SQLiteDB;
using SQLiteDB.Common;
using Xunit;
using static LogReaderNET.Enums;
using G = GALTETOR.Common.Enums;

namespace LogReader.Tests.GALTETOR
{
    public class GaltetorLogTests
    {
        /// <summary>
        /// Key of the stand's meter in the SQLite tables: device id C103, version 01 and serial
        /// 12345678 joined.
        /// </summary>
        private const string Serial = "C10301_12345678";
        private static readonly DateTime End = GaltetorStand.End;

        /// <summary>
        /// Counts the rows GetValues returns for this meter between start and end; the record
        /// ending exactly at the range start isn't counted, which is why tests expect 4 where
        /// ReadLog returns 5.
        /// </summary>
        private static int Stored(string table, DateTime start, DateTime end)
        {
            using var c = new DBConnect();
            return c.GetValues(Serial, table, start, end).Rows.Count;
        }

        [Theory]
        [InlineData(LogType.GALTETOR_VoltageRecord, "GALTETOR_VoltageRecords", "AVG_VLN1", 230.5)]
        [InlineData(LogType.GALTETOR_CurrentRecord, "GALTETOR_CurrentRecords", "AVG_IL1", 5.5)]
        [InlineData(LogType.GALTETOR_THDRecord, "GALTETOR_THDRecords", "AVG_THDV1", 3.5)]
        [InlineData(LogType.GALTETOR_ProfileRecord, "GALTETOR_ProfileRecords", "ImWh", 100.5)]
        [InlineData(LogType.GALTETOR_EventRecord, "GALTETOR_EventRecords", "HighTresValue", 250.5)]
        public void ReadLog_DecodesSavesAndReturnsRecordsInEndTimeOrder(LogType logType, string table, string field, double newest)
        {
            using var db = new TestDb();
            using var stand = new GaltetorStand();

            stand.Adaptor.ReadLog(new List<LogType> { logType }, End.AddHours(-1), End);
            Assert.Equal(LogStatus.InQueue, stand.Adaptor.GetLogStatus()[logType]);
            var records = stand.WaitRecords(logType);

            // Records ending 11:00 .. 12:00; the one ending at the range start is kept.
            Assert.Equal(Enumerable.Range(0, 5).Select(k => End.AddMinutes(-60 + 15 * k)), records.Select(r => (DateTime)((dynamic)r).END_TIME));
            // Values are read by reflection since each log type has its own record class;
            // records[4] is the newest and records[0] four steps older, hence newest + 4.
            var type = records[0].GetType();
            Assert.Equal(newest, Convert.ToDouble(type.GetProperty(field).GetValue(records[4])));
            Assert.Equal(newest + 4, Convert.ToDouble(type.GetProperty(field).GetValue(records[0])));
            Assert.Equal(4, Stored(table, End.AddHours(-1), End));
        }

        [Fact]
        public void ReadLog_Power_JoinsMinAvgMax()
        {
            using var db = new TestDb();
            using var stand = new GaltetorStand();

            var records = stand.Read(LogType.GALTETOR_PowerRecord, End.AddHours(-1), End).Cast<PowerRecord>().ToList();

            Assert.Equal(Enumerable.Range(0, 5).Select(k => End.AddMinutes(-60 + 15 * k)), records.Select(r => r.END_TIME));
            // A power record merges the MIN, AVG and MAX tables: the newest holds 500.5, 1000.5
            // and 2000.5, and each is 4 higher at the oldest.
            Assert.Equal(new[] { 500.5, 1000.5, 2000.5 }, new[] { records[4].MIN_L1IMPP, records[4].AVG_L1IMPP, records[4].MAX_L1IMPP });
            Assert.Equal(new[] { 504.5, 1004.5, 2004.5 }, new[] { records[0].MIN_L1IMPP, records[0].AVG_L1IMPP, records[0].MAX_L1IMPP });
            foreach (var table in new[] { "GALTETOR_PowerMINRecords", "GALTETOR_PowerAVGRecords", "GALTETOR_PowerMAXRecords" })
                Assert.Equal(4, Stored(table, End.AddHours(-1), End));
        }

        [Fact]
        public void ReadLog_Again_ReusesRecordsHeldInSQLite()
        {
            using var db = new TestDb();
            using var stand = new GaltetorStand();
            stand.Read(LogType.GALTETOR_VoltageRecord, End.AddHours(-1), End);
            // Overwrites every stored AVG_VLN1, so a second read shows which records came from
            // SQLite (999) and which from the meter.
            new SQLiteDatabase().ExecuteNonQuery("update GALTETOR_VoltageRecords set AVG_VLN1 = 999");

            var records = stand.Read(LogType.GALTETOR_VoltageRecord, End.AddHours(-1), End).Cast<VoltageRecord>().ToList();

            // The four stored records (END_TIME after the range start) come from SQLite, the oldest from the meter.
            Assert.Equal(new[] { 234.5, 999, 999, 999, 999 }, records.Select(r => r.AVG_VLN1));
        }

        [Fact]
        public void ReadLog_RangeBeforeOldestRecord_StopsWithNoRecords()
        {
            using var db = new TestDb();
            using var stand = new GaltetorStand();

            // Five to three hours before End is older than any record the stand holds, so both a
            // single-table and a three-table read return null, not an empty list.
            Assert.Null(stand.Read(LogType.GALTETOR_VoltageRecord, End.AddHours(-5), End.AddHours(-3)));
            Assert.Null(stand.Read(LogType.GALTETOR_PowerRecord, End.AddHours(-5), End.AddHours(-3)));
        }

        [Fact]
        public void ReadLog_MeterRefusingTheIndexReset_StillReads()
        {
            using var db = new TestDb();
            using var stand = new GaltetorStand(maxWrite: 2);   // the 52-register index reset is refused

            Assert.Equal(5, stand.Read(LogType.GALTETOR_VoltageRecord, End.AddHours(-1), End).Count);
        }

        [Fact]
        public void ReadLog_StoredRecordAtIndexZero_EndsTheRead()
        {
            using var db = new TestDb();
            // Five records in a two-hour window, so the read takes every record the meter has.
            using var stand = new GaltetorStand(count: 5);
            stand.Read(LogType.GALTETOR_VoltageRecord, End.AddHours(-2), End);
            // Stored as a meter numbering its records from 0 would have stored them.
            new SQLiteDatabase().ExecuteNonQuery("update GALTETOR_VoltageRecords set RecordIndex = RecordIndex - 1");

            // With stored indexes now starting at 0, the second read must still end with each of
            // the five end times exactly once.
            var records = stand.Read(LogType.GALTETOR_VoltageRecord, End.AddHours(-2), End);

            Assert.Equal(5, records.Select(r => ((dynamic)r).END_TIME).Distinct().Count());
        }

        [Fact]
        public void DeleteDeviceData_RemovesTheMetersRecords()
        {
            using var db = new TestDb();
            using var stand = new GaltetorStand();
            var device = new global::GALTETOR.Common.Device("GAL1");
            // Reads through GALTETOR.Common.Device with its own LogType enum; the loop waits up to
            // 20 s (400 × 50 ms) for both downloads to stop.
            device.ReadLog(new List<G.LogType> { G.LogType.VoltageRecord, G.LogType.EventRecord }, End.AddHours(-1), End);
            for (int k = 0; k < 400 && device.GetLogStatus().Values.Any(s => s != LogStatus.Stopped); k++)
                System.Threading.Thread.Sleep(50);
            // The one-day window counts all five event records, including the one ending at the
            // range start.
            Assert.Equal(5, Stored("GALTETOR_EventRecords", End.AddDays(-1), End));

            Assert.True(device.DeleteDeviceData());
            Assert.Equal(0, Stored("GALTETOR_VoltageRecords", End.AddDays(-1), End));
            Assert.Equal(0, Stored("GALTETOR_EventRecords", End.AddDays(-1), End));

            // a device just loaded, before anything has built its logger
            stand.Read(LogType.GALTETOR_VoltageRecord, End.AddHours(-1), End);
            Assert.True(new global::GALTETOR.Common.Device("GAL1").DeleteDeviceData());
            Assert.Equal(0, Stored("GALTETOR_VoltageRecords", End.AddDays(-1), End));
        }

        /// <summary>
        /// Builds a 26-register event buffer: log type at index 8, event type at 9, and source,
        /// param1 and param2 as 32-bit values split high word first into indexes 10 to 15; the
        /// other registers stay 0.
        /// </summary>
        private static EventRecord Event(short logType, short type, uint source = 0, uint param1 = 0, uint param2 = 0)
        {
            var buf = new ushort[26];
            buf[8] = (ushort)logType;
            buf[9] = (ushort)type;
            buf[10] = (ushort)(source >> 16); buf[11] = (ushort)source;
            buf[12] = (ushort)(param1 >> 16); buf[13] = (ushort)param1;
            buf[14] = (ushort)(param2 >> 16); buf[15] = (ushort)param2;
            return new EventRecord(Serial, buf);
        }

        [Fact]
        public void EventConverters_NameLogTypesAlarmsSystemLogsSourcesAndParameters()
        {
            // Source 0x0207 fills only register 11, its high word being 0, so both LowAlarmSource
            // and HighAlarmSource are derived from that one register.
            var start = Event(1, 13, source: 0x0207);
            Assert.Equal(G.EventLogType.AlarmStart, start.LogTypeResource);
            Assert.Equal(G.EventType.OVERVOLTAGEALARM, start.TypeResource);
            Assert.Equal(G.EventSource.L1L2L3, start.LowAlarmSource);
            Assert.Equal(G.EventSource.L2, start.HighAlarmSource);
            Assert.Equal(G.EventParameter1.Null, start.Parameter1);

            // param1 3 gives IL here under log type 2 but Null under log type 3 below, so
            // Parameter1's meaning depends on the log type.
            var user = Event(2, 24, param1: 3, param2: 1);
            Assert.Equal(G.EventType.USERALARM1ALARM, user.TypeResource);
            Assert.Equal(G.EventParameter1.IL, user.Parameter1);
            Assert.Equal(G.EventParameter2.Low, user.Parameter2);

            var log = Event(3, 5, param1: 3);
            Assert.Equal(G.EventType.SETUPCHANGESYSTEMLOG, log.TypeResource);
            Assert.Equal(G.EventParameter1.Null, log.Parameter1);

            // Unknown codes fall back to each table's null value.
            Assert.Equal(G.EventType.NULLALARM, Event(1, 500).TypeResource);
            Assert.Equal(G.EventType.NULLSYSTEMLOG, Event(3, 99).TypeResource);
            Assert.Equal(G.EventSource.NULLSOURCE, Event(1, 13, source: 20).LowAlarmSource);
            // Log type 7 is outside the table, so both LogTypeResource and TypeResource fall to
            // plain Null rather than an alarm or system-log null.
            var unknown = Event(7, 13);
            Assert.Equal(G.EventLogType.Null, unknown.LogTypeResource);
            Assert.Equal(G.EventType.Null, unknown.TypeResource);
        }
    }
}
