/*
 * Tests the SQLite layer directly, each on a TestDb of its own: the schema update, Device and
 * ConfigParameter rows, and DBConnect's record queries and deletion by serial number. Records go
 * straight into tables through SQLiteDatabase.Insert, with no meter involved, so each query result
 * can be checked against known rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SQLiteDB;
using SQLiteDB.Common;
using SQLiteDB.Entities;
using Xunit;

namespace LogReader.Tests
{
    public class SQLiteDBTests
    {
        /// <summary>
        /// Joins the names of the GALTETOR tables in name order with commas; an empty string means
        /// none exist.
        /// </summary>
        private static string Tables(SQLiteDatabase db) =>
            string.Join(",", db.GetDataTable("select name from sqlite_master where type='table' and name like 'GALTETOR%' order by name")
                .Rows.Cast<System.Data.DataRow>().Select(r => r[0]));

        private static void AddVoltage(string table, string serial, DateTime end)
        {
            var values = new Dictionary<string, object> { { "SerialNumber", serial }, { "START_TIME", end.AddMinutes(-15) }, { "END_TIME", end } };
            // Only the GALTETOR tables get a RecordIndex value as well.
            if (table.StartsWith("GALTETOR"))
                values.Add("RecordIndex", 1);
            Assert.True(new SQLiteDatabase().Insert(table, values));
        }

        [Fact]
        public void CheckUpdateBringsV1ToV1_1Once()
        {
            // update: false leaves the database at the shipped schema, without running
            // CheckUpdate.
            using (new TestDb(update: false))
            {
                var db = new SQLiteDatabase();
                Assert.Equal("", Tables(db));
                new Updater().CheckUpdate();
                Assert.Equal("GALTETOR_CurrentRecords,GALTETOR_EventRecords,GALTETOR_PowerAVGRecords,GALTETOR_PowerMAXRecords,"
                    + "GALTETOR_PowerMINRecords,GALTETOR_ProfileRecords,GALTETOR_THDRecords,GALTETOR_VoltageRecords", Tables(db));
                Assert.Equal("1.1", new ConfigParameter("DB.Version").ConfigValue);

                // A second call changes nothing: there is still one config parameter and the same
                // version.
                new Updater().CheckUpdate();
                Assert.Single(new DBConnect().GetConfigParameters());
                Assert.Equal("1.1", new ConfigParameter("DB.Version").ConfigValue);
            }
        }

        [Fact]
        public void DeviceIsSavedFoundUpdatedAndDeleted()
        {
            using (new TestDb())
            {
                var d = new Device { Name = "Port1", Nad = 3, HostIP = "127.0.0.1", TcpPort = 502 };
                Assert.True(d.Save());
                Assert.True(d.ID > 0);
                // A new name that differs in case and holds _ gets a row and an ID of its own.
                var other = new Device { Name = "PORT_", Nad = 4 };
                Assert.True(other.Save());
                Assert.True(other.Delete());

                var byName = new Device("Port1");
                Assert.Equal(d.ID, byName.ID);
                Assert.Equal((ushort)502, byName.TcpPort);
                // A device saved with a TCP port has no COM port and connection type 0.
                Assert.Null(byName.ComPort);
                Assert.Equal(0, byName.ConnectionType);

                byName.HostIP = null;
                byName.TcpPort = null;
                byName.ComPort = 4;
                byName.BaudRate = 9600;
                Assert.True(byName.Save());
                var byId = new Device(d.ID);
                Assert.Equal(4, byId.ComPort);
                // Swapping the TCP settings for a COM port changes the connection type to 1.
                Assert.Equal(1, byId.ConnectionType);
                // There is only one row, because the other device was deleted above and the update
                // did not add a row.
                Assert.Single(new DBConnect().GetDevices());

                Assert.True(byId.Delete());
                Assert.Empty(new DBConnect().GetDevices());
            }
        }

        [Fact]
        public void DeviceWithoutNameOrIdIsNotSavedOrDeleted()
        {
            using (new TestDb())
            {
                Assert.False(new Device { Nad = 1 }.Save());
                Assert.False(new Device().Delete());
                // Looking up an unknown name gives ID 0 rather than throwing.
                Assert.Equal(0, new Device("missing").ID);
                Assert.Empty(new DBConnect().GetDevices());
            }
        }

        [Fact]
        public void ConfigParameterIsSavedAndReadBackByKey()
        {
            using (new TestDb())
            {
                Assert.True(new ConfigParameter { ConfigKey = "Conn.Timeout", ConfigValue = "500" }.Save());
                // The key is found though it is written in another case, so lookup by key ignores
                // case.
                var p = new ConfigParameter("conn.timeout");
                Assert.Equal("500", p.ConfigValue);

                p.ConfigValue = "700";
                // Saving an existing key updates its value; the list below still holds two
                // parameters, with DB.Version from the update first.
                Assert.True(p.Save());
                Assert.Equal("700", new ConfigParameter("Conn.Timeout").ConfigValue);
                Assert.Equal(new[] { "DB.Version", "Conn.Timeout" }, new DBConnect().GetConfigParameters().Select(q => q.ConfigKey));
            }
        }

        [Fact]
        public void DBConnectListsQueriesAndDeletesRecords()
        {
            using (new TestDb())
            {
                // Four voltage records for serial 111 end at t0+15, t0+30, t0+45 and t0+60
                // minutes; two other tables get one record each.
                var t0 = new DateTime(2026, 1, 1, 0, 0, 0);
                for (int i = 1; i <= 4; i++)
                    AddVoltage("VoltageRecords", "111", t0.AddMinutes(15 * i));
                AddVoltage("GALTETOR_VoltageRecords", "222", t0);
                AddVoltage("TemperatureRecords", "111", t0);

                var dbc = new DBConnect();
                // Each serial is listed once, though 111 has rows in two tables.
                Assert.Equal(new[] { "111", "222" }, dbc.GetSerialNumbers());

                // (start, end]: the record ending at the start is left out, the one ending at the end is kept.
                var rows = dbc.GetValues("111", "VoltageRecords", t0.AddMinutes(15), t0.AddMinutes(45));
                Assert.Equal(new[] { t0.AddMinutes(30), t0.AddMinutes(45) }, rows.Rows.Cast<System.Data.DataRow>().Select(r => Convert.ToDateTime(r["END_TIME"])));
                // An unknown table name gives null rather than an empty table.
                Assert.Null(dbc.GetValues("111", "NoSuchRecords", t0, t0.AddDays(1)));

                // The serial number is matched exactly: _ is no wildcard.
                AddVoltage("VoltageRecords", "1_1", t0);
                Assert.True(dbc.DeleteDeviceData("1_1"));
                Assert.Equal(new[] { "111", "222" }, dbc.GetSerialNumbers());
                // Once 111 is deleted it no longer appears, so its rows are gone from both
                // VoltageRecords and TemperatureRecords.
                Assert.True(dbc.DeleteDeviceData("111"));
                Assert.Equal(new[] { "222" }, dbc.GetSerialNumbers());
                Assert.True(dbc.DeleteDeviceData("222"));
                Assert.Empty(dbc.GetSerialNumbers());
            }
        }

        [Fact]
        public void SerialNumbersStopAtTheFirstMissingTable()
        {
            // Without the update the GALTETOR tables do not exist, yet the serial saved in
            // VoltageRecords is still listed rather than the call failing.
            using (new TestDb(update: false))
            {
                AddVoltage("VoltageRecords", "111", new DateTime(2026, 1, 1));
                Assert.Equal(new[] { "111" }, new DBConnect().GetSerialNumbers());
            }
        }
    }
}
