/*
 * Reads and deletes meter data in the local SQLite store, opening a new SQLiteDatabase in a using
 * block inside each method so no connection outlives a call. GetDevices and GetConfigParameters
 * first list row IDs, then build each entity through its ID constructor. GetSerialNumbers merges
 * serial numbers from fifteen record tables, and DeleteDeviceData clears those same fifteen tables
 * for one serial through DeleteDeviceDatabyTableName. GetValues returns one table's rows for a
 * serial within a time window. Every method catches its errors and returns an empty or partial
 * list, false or null instead of throwing.
 */
#region

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using SQLiteDB.Entities;
#endregion

namespace SQLiteDB.Common
{
    /// <summary>
    /// No state is shared between calls except the disposal flag, so the methods can be called in
    /// any order on one instance.
    /// </summary>
    public class DBConnect : IDisposable
    {
        public List<Device> GetDevices()
        {
            // If the query or an ID conversion throws, the caller gets whatever was added before
            // the failure, often an empty list, and the error goes only to the console.
            var retVal = new List<Device>();

            try
            {
                using (var db = new SQLiteDatabase())
                {
                    var devices = db.GetDataTable("select * from Devices");
                    // Each device is read again by ID with its own connection, so there is one
                    // extra query per row. A row that fails to load (ID still 0) is left out.
                    retVal.AddRange(devices.Rows.Cast<DataRow>().Select(item => new Device(Convert.ToInt32(item["ID"]))).Where(q => q.ID > 0));
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("ex: " + ex.Message);
            }

            return retVal;
        }

        public List<ConfigParameter> GetConfigParameters()
        {
            // ConfigParameter's ID constructor swallows its errors without a message, so a row
            // that fails to load simply has ID 0 and is dropped by the filter.
            var retVal = new List<ConfigParameter>();

            try
            {
                using (var db = new SQLiteDatabase())
                {
                    var configParameters = db.GetDataTable("select * from ConfigParameters");
                    // As with devices, each entry is read again by ID. Failed reads (ID still 0)
                    // are left out.
                    retVal.AddRange(configParameters.Rows.Cast<DataRow>().Select(item => new ConfigParameter(Convert.ToInt32(item["ID"]))).Where(q => q.ID > 0));
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("ex: " + ex.Message);
            }

            return retVal;
        }

        public List<string> GetSerialNumbers()
        {
            // Serials come back in first-seen order, following the table order below, with each
            // serial once.
            var retVal = new List<string>();

            try
            {
                using (var db = new SQLiteDatabase())
                {
                    // distinct removes repeats within one table, and the Contains filter drops
                    // serials already taken from earlier tables. Example: serial S in both
                    // VoltageRecords and PowerRecords appears once, at the position VoltageRecords
                    // gave it. A NULL SerialNumber becomes an empty string through
                    // Convert.ToString.
                    var dtSerial = db.GetDataTable("select distinct SerialNumber from VoltageRecords");
                    if (dtSerial.Rows.Count > 0)
                        retVal.AddRange(dtSerial.Rows.Cast<DataRow>().Select(q => Convert.ToString(q["SerialNumber"])).Where(q => !retVal.Contains(q)));
                    dtSerial = db.GetDataTable("select distinct SerialNumber from PowerRecords");
                    if (dtSerial.Rows.Count > 0)
                        retVal.AddRange(dtSerial.Rows.Cast<DataRow>().Select(q => Convert.ToString(q["SerialNumber"])).Where(q => !retVal.Contains(q)));
                    dtSerial = db.GetDataTable("select distinct SerialNumber from CurrentRecords");
                    if (dtSerial.Rows.Count > 0)
                        retVal.AddRange(dtSerial.Rows.Cast<DataRow>().Select(q => Convert.ToString(q["SerialNumber"])).Where(q => !retVal.Contains(q)));
                    dtSerial = db.GetDataTable("select distinct SerialNumber from THDRecords");
                    if (dtSerial.Rows.Count > 0)
                        retVal.AddRange(dtSerial.Rows.Cast<DataRow>().Select(q => Convert.ToString(q["SerialNumber"])).Where(q => !retVal.Contains(q)));
                    dtSerial = db.GetDataTable("select distinct SerialNumber from ProfileRecords");
                    if (dtSerial.Rows.Count > 0)
                        retVal.AddRange(dtSerial.Rows.Cast<DataRow>().Select(q => Convert.ToString(q["SerialNumber"])).Where(q => !retVal.Contains(q)));
                    dtSerial = db.GetDataTable("select distinct SerialNumber from EventRecords");
                    if (dtSerial.Rows.Count > 0)
                        retVal.AddRange(dtSerial.Rows.Cast<DataRow>().Select(q => Convert.ToString(q["SerialNumber"])).Where(q => !retVal.Contains(q)));
                    dtSerial = db.GetDataTable("select distinct SerialNumber from TemperatureRecords");
                    if (dtSerial.Rows.Count > 0)
                        retVal.AddRange(dtSerial.Rows.Cast<DataRow>().Select(q => Convert.ToString(q["SerialNumber"])).Where(q => !retVal.Contains(q)));

                    // The eight GALTETOR tables are read after the seven base tables, so a serial
                    // found in both keeps its position from the base tables.
                    dtSerial = db.GetDataTable("select distinct SerialNumber from GALTETOR_VoltageRecords");
                    if (dtSerial.Rows.Count > 0)
                        retVal.AddRange(dtSerial.Rows.Cast<DataRow>().Select(q => Convert.ToString(q["SerialNumber"])).Where(q => !retVal.Contains(q)));
                    dtSerial = db.GetDataTable("select distinct SerialNumber from GALTETOR_PowerMINRecords");
                    if (dtSerial.Rows.Count > 0)
                        retVal.AddRange(dtSerial.Rows.Cast<DataRow>().Select(q => Convert.ToString(q["SerialNumber"])).Where(q => !retVal.Contains(q)));
                    dtSerial = db.GetDataTable("select distinct SerialNumber from GALTETOR_PowerAVGRecords");
                    if (dtSerial.Rows.Count > 0)
                        retVal.AddRange(dtSerial.Rows.Cast<DataRow>().Select(q => Convert.ToString(q["SerialNumber"])).Where(q => !retVal.Contains(q)));
                    dtSerial = db.GetDataTable("select distinct SerialNumber from GALTETOR_PowerMAXRecords");
                    if (dtSerial.Rows.Count > 0)
                        retVal.AddRange(dtSerial.Rows.Cast<DataRow>().Select(q => Convert.ToString(q["SerialNumber"])).Where(q => !retVal.Contains(q)));
                    dtSerial = db.GetDataTable("select distinct SerialNumber from GALTETOR_CurrentRecords");
                    if (dtSerial.Rows.Count > 0)
                        retVal.AddRange(dtSerial.Rows.Cast<DataRow>().Select(q => Convert.ToString(q["SerialNumber"])).Where(q => !retVal.Contains(q)));
                    dtSerial = db.GetDataTable("select distinct SerialNumber from GALTETOR_THDRecords");
                    if (dtSerial.Rows.Count > 0)
                        retVal.AddRange(dtSerial.Rows.Cast<DataRow>().Select(q => Convert.ToString(q["SerialNumber"])).Where(q => !retVal.Contains(q)));
                    dtSerial = db.GetDataTable("select distinct SerialNumber from GALTETOR_ProfileRecords");
                    if (dtSerial.Rows.Count > 0)
                        retVal.AddRange(dtSerial.Rows.Cast<DataRow>().Select(q => Convert.ToString(q["SerialNumber"])).Where(q => !retVal.Contains(q)));
                    dtSerial = db.GetDataTable("select distinct SerialNumber from GALTETOR_EventRecords");
                    if (dtSerial.Rows.Count > 0)
                        retVal.AddRange(dtSerial.Rows.Cast<DataRow>().Select(q => Convert.ToString(q["SerialNumber"])).Where(q => !retVal.Contains(q)));
                }
            }
            catch (Exception ex)
            {
                // A failing query, for example on a table that does not exist, ends the scan at
                // that table; serials gathered from earlier tables are still returned.
                Console.WriteLine("ex: " + ex.Message);
            }

            return retVal;
        }

        /// <summary>
        /// Deleting the Devices row is not part of this. Each table uses its own connection with no
        /// transaction. DeleteDeviceDatabyTableName catches its own errors, so one failure doesn't
        /// stop the rest, and this returns false when any table failed.
        /// </summary>
        public bool DeleteDeviceData(String serialNumber)
        {
            try
            {
                var isSuccess = true;
                // &= applies the non-short-circuit & to bool, so every later table is still
                // attempted after isSuccess turns false.
                isSuccess &= DeleteDeviceDatabyTableName("VoltageRecords", serialNumber);
                isSuccess &= DeleteDeviceDatabyTableName("PowerRecords", serialNumber);
                isSuccess &= DeleteDeviceDatabyTableName("CurrentRecords", serialNumber);
                isSuccess &= DeleteDeviceDatabyTableName("THDRecords", serialNumber);
                isSuccess &= DeleteDeviceDatabyTableName("ProfileRecords", serialNumber);
                isSuccess &= DeleteDeviceDatabyTableName("EventRecords", serialNumber);
                isSuccess &= DeleteDeviceDatabyTableName("TemperatureRecords", serialNumber);

                // These fifteen tables are the same fifteen that GetSerialNumbers reads, so after
                // a fully successful call that serial no longer appears in its result unless new
                // rows arrive.
                isSuccess &= DeleteDeviceDatabyTableName("GALTETOR_VoltageRecords", serialNumber);
                isSuccess &= DeleteDeviceDatabyTableName("GALTETOR_PowerMINRecords", serialNumber);
                isSuccess &= DeleteDeviceDatabyTableName("GALTETOR_PowerAVGRecords", serialNumber);
                isSuccess &= DeleteDeviceDatabyTableName("GALTETOR_PowerMAXRecords", serialNumber);
                isSuccess &= DeleteDeviceDatabyTableName("GALTETOR_CurrentRecords", serialNumber);
                isSuccess &= DeleteDeviceDatabyTableName("GALTETOR_THDRecords", serialNumber);
                isSuccess &= DeleteDeviceDatabyTableName("GALTETOR_ProfileRecords", serialNumber);
                isSuccess &= DeleteDeviceDatabyTableName("GALTETOR_EventRecords", serialNumber);

                return isSuccess;
            }
            catch (Exception ex)
            {
                // Reached only if something outside the per-table calls throws, because each of
                // those catches its own errors.
                Console.WriteLine("ex: " + ex.Message);
                return false;
            }
        }

        public bool DeleteDeviceDatabyTableName(String tableName, String serialNumber)
        {
            try
            {
                // tableName is joined into the SQL text as given, so it must be an actual table
                // name; only the serial number is bound as a parameter.
                using (var db = new SQLiteDatabase())
                {
                    // Null becomes an empty string. The serial number is bound and matched
                    // exactly, so only that meter's rows go.
                    db.ExecuteNonQuery("delete from " + tableName + " where SerialNumber = @SerialNumber",
                        new[] { new SQLiteParameter("@SerialNumber") { Value = serialNumber ?? String.Empty } });
                }
                // True means the statement ran, not that rows were removed: a serial with no rows
                // deletes nothing and still returns true.
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine("ex: " + ex.Message);
                return false;
            }
        }

        public DataTable GetValues(String serialNumber, String tableName, DateTime startDate, DateTime endDate)
        {
            try
            {
                using (var db = new SQLiteDatabase())
                {
                    // The serial number and both bounds are bound as parameters, while tableName
                    // is joined into the SQL text as given.
                    var parameters = new[]
                                         {
                                             new SQLiteParameter("@SerialNumber") { Value = serialNumber },
                                             new SQLiteParameter("@START_TIME") { Value = startDate },
                                             new SQLiteParameter("@END_TIME") { Value = endDate }
                                         };

                    // The window is open at the start and closed at the end. Example: start 10:00
                    // and end 11:00 exclude a row whose END_TIME is 10:00 and include rows at
                    // 10:30 and 11:00, so back-to-back windows never return the same row twice.
                    return db.GetDataTable("select * from " + tableName + " where SerialNumber = @SerialNumber and "
                        + "END_TIME > @START_TIME and END_TIME <= @END_TIME", parameters);
                }
            }
            catch (Exception ex)
            {
                // Returns null rather than an empty table, and nothing is written to the console,
                // so callers must check for null.
                return null;
            }
        }

        #region IDisposable Pattern
        //private fields
        bool _isDisposed;

        //Free other state
        internal void Free()
        {
            // Throws ObjectDisposedException once Dispose has set the flag.
            if (_isDisposed)
                throw new ObjectDisposedException("DBConnect");
        }

        //Dispose
        public void Dispose()
        {
            // Dispose(true) only sets the flag, and suppressing finalization skips the finalizer,
            // which would do the same.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~DBConnect()
        {
            Dispose(false);
        }

        //dispose pattern
        protected virtual void Dispose(bool disposedStatus)
        {
            // Both the disposing and the finalizing path just mark the object; no connection is
            // held by the class to release.
            if (!_isDisposed)
            {
                _isDisposed = true;
            }
        }
        #endregion
    }
}
