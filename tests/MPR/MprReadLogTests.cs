using System;
using System.Data;
using System.Linq;
using LogReaderNET;
using SQLiteDB;
using SQLiteDB.Common;
using Xunit;

namespace LogReader.Tests.MPR
{
    public class MprReadLogTests
    {
        /// <summary>
        /// From and To cut out records 5 to 2: record 6 ends exactly at From (End-90 min) and is
        /// left out, and record 2 ends at To.
        /// </summary>
        private static readonly DateTime From = MprStand.End.AddMinutes(-90), To = MprStand.End.AddMinutes(-30);

        /// <summary>
        /// The range holds records 5..2 (0 = newest; value of record i = a + b*i). They come back oldest
        /// first and are saved; a second read takes them from SQLite (changed rows show through).
        /// </summary>
        [Theory]
        [InlineData(Enums.LogType.MPR_VoltageRecord, "VoltageRecords", "AVG_VLN1", 230.0, 0.1, "MIN_FREQ", 49.9, 0.01)]
        [InlineData(Enums.LogType.MPR_PowerRecord, "PowerRecords", "AVG_PSUMIMP", 1000.5, 1, "MIN_SSUMEXP", 870.5, 1)]
        [InlineData(Enums.LogType.MPR_CurrentRecord, "CurrentRecords", "AVG_IL1", 5.0, 0.001, "MIN_ILN", 5.11, 0.001)]
        [InlineData(Enums.LogType.MPR_THDRecord, "THDRecords", "AVG_THDV1", 3.0, 0.1, "MIN_THDI3", 29.0, 0.1)]
        [InlineData(Enums.LogType.MPR_ProfileRecord, "ProfileRecords", "Q14PH", 100.5, 1, "PC4", 31, 1)]
        [InlineData(Enums.LogType.MPR_TemperatureRecord, "TemperatureRecords", "AVG_TEMP1", 25.0, 0.1, "MIN_TEMP4", 36.0, 0.1)]
        public void ReadLogDecodesSavesAndReusesRecords(Enums.LogType logType, string table, string first, double a1, double b1, string last, double a2, double b2)
        {
            using var s = new MprStand();
            var records = s.Read(logType, From, To);

            Assert.Equal(new[] { 5, 4, 3, 2 }.Select(i => MprStand.End.AddMinutes(-15 * i)), records.Select(r => (DateTime)r.END_TIME));
            Assert.All(records, r => Assert.Equal(((DateTime)r.END_TIME).AddMinutes(-15), (DateTime)r.START_TIME));
            for (int i = 5; i >= 2; i--)
            {
                // Records come oldest first, so record i sits at index 5-i. For example, i = 5
                // gives index 0, whose voltage AVG_VLN1 is 230 + 0.1*5 = 230.5.
                dynamic r = records[5 - i];
                Assert.Equal(a1 + b1 * i, (double)r.GetType().GetProperty(first).GetValue(r), 6);
                Assert.Equal(a2 + b2 * i, Convert.ToDouble(r.GetType().GetProperty(last).GetValue(r)), 6);
            }
            Assert.Equal(4, new DBConnect().GetValues(MprStand.Serial, table, From, To).Rows.Count);

            // Every row of the table gets -1 in the first column; the second read returning -1
            // shows the records now come from SQLite, not from the meter again.
            new SQLiteDatabase().ExecuteNonQuery($"update {table} set {first} = -1");
            var again = s.Read(logType, From, To);
            Assert.Equal(records.Select(r => (DateTime)r.END_TIME), again.Select(r => (DateTime)r.END_TIME));
            Assert.All(again, r => Assert.Equal(-1.0, (double)r.GetType().GetProperty(first).GetValue(r)));
        }

        /// <summary>Events of every type the meter writes, decoded through Helper.Converters.</summary>
        [Fact]
        public void EventRecordsAreReadAndConverted()
        {
            using var s = new MprStand();
            // Three hours reach back past the oldest of the meter's 8 records (ending End-105
            // min), so all of them come back.
            var events = s.Read(Enums.LogType.MPR_EventRecord, MprStand.End.AddHours(-3), MprStand.End);

            Assert.Equal(Enumerable.Range(0, 8).Reverse().Select(i => MprStand.End.AddMinutes(-15 * i)), events.Select(e => (DateTime)e.END_TIME));
            Assert.Equal(new[] { "Reset", "Setup", "Time", "Alarm", "Alarm", "Swell", "Sag", "Interrupt" },
                events.Select(e => e.TypeResource.ToString()));
            Assert.Equal(new[] { "Communication", "Communication", "Communication", "L123", "L123", "L123", "L123", "L123" },
                events.Select(e => (string)e.SourceResource));
            Assert.Equal(new[] { "EventParameter_MMaxR,EventParameter_MDemandR", "EventParameter_None", "EventParameter_None",
                "EventParameter_VLN", "EventParameter_VLN", "EventParameter_None", "EventParameter_None", "EventParameter_None" },
                events.Select(e => (string)e.Parameter));
            // events[3] is the older Alarm and events[7] the Interrupt, the newest record; each
            // description lists its value names with the decoded numbers.
            Assert.Equal("HighTreshold: 244.5 - LowValue: 194.5 - HighValue: 254.5", (string)events[3].Description);
            Assert.Equal("L1MinValue: 240.5 - L2MinValue: 200.5 - L3MinValue: 250.5 - InterruptionLevel: 190.5", (string)events[7].Description);
            Assert.Equal(8, new DBConnect().GetValues(MprStand.Serial, "EventRecords", MprStand.End.AddHours(-3), MprStand.End).Rows.Count);
        }

        [Fact]
        public void RangeBeforeTheOldestRecordGivesNothing()
        {
            using var s = new MprStand();
            // The default 8 records reach back only to End-105 minutes, so a range wholly before
            // that gives null rather than an empty list.
            Assert.Null(s.Read(Enums.LogType.MPR_VoltageRecord, MprStand.End.AddHours(-10), MprStand.End.AddHours(-9)));
        }
    }
}
