/*
 * Upgrades the application's SQLite schema based on a "DB.Version" config entry. CheckUpdate reads
 * that entry through DBConnect and creates it with the value "1" when it is absent. For version
 * "1" it runs v1to1_1_Updater, which creates eight record tables through SQLiteDatabase and then
 * writes "1.1" back to the entry. v1_1to_1_Restore reverses this by deleting the version row and
 * dropping the same tables, so the next check treats the database as version 1 again. Disposal
 * only sets a flag that Free checks.
 */
using SQLiteDB.Common;
using System;
using System.Linq;

namespace SQLiteDB
{
    /// <summary>
    /// Holds no connections itself; each call opens its own DBConnect and SQLiteDatabase inside
    /// using blocks and disposes them before returning.
    /// </summary>
    public class Updater:IDisposable
    {
        /// <summary>
        /// Set once and never cleared; only Free and Dispose(Boolean) read it.
        /// </summary>
        private Boolean _isDisposed;

        /// <summary>
        /// Releases nothing; it only throws ObjectDisposedException when called after Dispose, so
        /// callers can use it as a guard.
        /// </summary>
        public void Free()
        {
            if (_isDisposed)
                throw new ObjectDisposedException("Updater");
        }
        public void Dispose()
        {
            Dispose(true);
            // Called after Dispose(true) so the finalizer does not run again for an object already
            // marked disposed.
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Runs only if Dispose was never called, and just sets the same flag.
        /// </summary>
        ~Updater()
        { Dispose(false); }

        protected virtual void Dispose(Boolean disposedStatus)
        {
            // The check makes repeated Dispose calls harmless.
            if (!_isDisposed)
            {
                _isDisposed = true;
            }
        }
        
        /// <summary>
        /// Returns true after a normal check, and false when the check or an update step failed;
        /// the error is written to the console.
        /// </summary>
        public Boolean CheckUpdate()
        {
            try
            {
                Console.WriteLine("Checking for DB Updates...");
                using (DBConnect DBC = new DBConnect())
                {
                    var pars = DBC.GetConfigParameters();
                    // Keys are compared with ==, an exact, case-sensitive string match, and the
                    // first match wins.
                    var dbvc = pars.FirstOrDefault(q => q.ConfigKey == "DB.Version");
                    // A database without the entry is taken to be version "1" and the entry is
                    // saved, so a fresh install goes straight into the 1 to 1.1 upgrade below.
                    if (dbvc == null)
                    {
                        dbvc = new Entities.ConfigParameter() { ConfigKey = "DB.Version", ConfigValue = "1" };
                        dbvc.Save();
                    }
                    string dbv = dbvc.ConfigValue;
                    // The version is compared as a string, so "1.1" and any other value, including
                    // "1.0", fall to default and nothing is changed.
                    switch (dbv)
                    {
                        case "1":
                            // A failed step leaves the version at "1", so it is tried again on
                            // the next check.
                            if (!v1to1_1_Updater())
                                return false;
                            break;
                        default:
                            Console.WriteLine("No Update found...");
                            break;
                    }
                }
                Console.WriteLine("DB Update check finished...");
            }
            catch (Exception ex) { Console.WriteLine("ex: " + ex.Message); return false; }

            // Reached both after a successful upgrade from "1" and for every other version, so
            // true does not tell the caller whether anything was updated.
            return true;
        }
        
        private Boolean v1to1_1_Updater()
        {
            try
            {
                Console.WriteLine("DB v1 found, updating to v1.1");
                // The DBConnect instance spans the schema work so that the version entry can be
                // reread and saved after all tables are created.
                using (DBConnect DBC = new DBConnect())
                {
                    // The default constructor points at LogReader\LogReaderDB.db3 under the 32-bit
                    // Program Files folder, and each ExecuteNonQuery call opens and closes its own
                    // connection without a transaction.
                    using (SQLiteDatabase db = new SQLiteDatabase())
                    {
                        //Event table
                        String q1 = "CREATE TABLE IF NOT EXISTS GALTETOR_EventRecords (SerialNumber NVARCHAR(75) NOT NULL, START_TIME DATETIME NOT NULL, END_TIME DATETIME NOT NULL, RecordIndex INT NOT NULL, Duration INT, LogType SMALLINT, Type INT, Source INT, Param1 INT, Param2 INT, HighTresValue DOUBLE, LowTresValue DOUBLE, MaxHighValue DOUBLE, MaxLowValue DOUBLE)";
                        // If any CREATE throws, tables made by earlier statements stay in place
                        // and the catch returns false before the version is written; IF NOT EXISTS
                        // lets the retry on the next check pass over those tables instead of
                        // failing on them.
                        db.ExecuteNonQuery(q1);
                        //Profile table
                        String q2 = "CREATE TABLE IF NOT EXISTS GALTETOR_ProfileRecords (SerialNumber NVARCHAR(75) NOT NULL, START_TIME DATETIME NOT NULL, END_TIME DATETIME NOT NULL, RecordIndex INT NOT NULL, ImWh DOUBLE, ExWh DOUBLE, ImIndVARh DOUBLE, ExIndVARh DOUBLE, ExCapVARh DOUBLE, ImCapVARh DOUBLE, ImVAh DOUBLE, ExVAh DOUBLE, GenImWh DOUBLE, GenExWh DOUBLE)";
                        db.ExecuteNonQuery(q2);
                        //Voltage Records
                        String q3 = "CREATE TABLE IF NOT EXISTS GALTETOR_VoltageRecords (SerialNumber NVARCHAR(75) NOT NULL, START_TIME DATETIME NOT NULL, END_TIME DATETIME NOT NULL, RecordIndex INT NOT NULL, AVG_VLN1 DOUBLE, AVG_VLN2 DOUBLE, AVG_VLN3 DOUBLE, AVG_VLN4 DOUBLE, AVG_VLL1 DOUBLE, AVG_VLL2 DOUBLE, AVG_VLL3 DOUBLE, AVG_FREQ DOUBLE, AVG_UNB DOUBLE, MAX_VLN1 DOUBLE, MAX_VLN2 DOUBLE, MAX_VLN3 DOUBLE, MAX_VLN4 DOUBLE, MAX_VLL1 DOUBLE, MAX_VLL2 DOUBLE, MAX_VLL3 DOUBLE, MAX_FREQ DOUBLE, MAX_UNB DOUBLE, MIN_VLN1 DOUBLE, MIN_VLN2 DOUBLE, MIN_VLN3 DOUBLE, MIN_VLN4 DOUBLE, MIN_VLL1 DOUBLE, MIN_VLL2 DOUBLE, MIN_VLL3 DOUBLE, MIN_FREQ DOUBLE, MIN_UNB DOUBLE)";
                        db.ExecuteNonQuery(q3);
                        //Current Records
                        String q4 = "CREATE TABLE IF NOT EXISTS GALTETOR_CurrentRecords (SerialNumber NVARCHAR(75) NOT NULL, START_TIME DATETIME NOT NULL, END_TIME DATETIME NOT NULL, RecordIndex INT NOT NULL, AVG_IL1 DOUBLE, AVG_IL2 DOUBLE, AVG_IL3 DOUBLE, AVG_ILN DOUBLE, AVG_CIL1 DOUBLE, AVG_CIL2 DOUBLE, AVG_CIL3 DOUBLE, MAX_IL1 DOUBLE, MAX_IL2 DOUBLE, MAX_IL3 DOUBLE, MAX_ILN DOUBLE, MAX_CIL1 DOUBLE, MAX_CIL2 DOUBLE, MAX_CIL3 DOUBLE, MIN_IL1 DOUBLE, MIN_IL2 DOUBLE, MIN_IL3 DOUBLE, MIN_ILN DOUBLE, MIN_CIL1 DOUBLE, MIN_CIL2 DOUBLE, MIN_CIL3 DOUBLE)";
                        db.ExecuteNonQuery(q4);
                        //PowerMIN Records
                        String q5 = "CREATE TABLE IF NOT EXISTS GALTETOR_PowerMINRecords (SerialNumber NVARCHAR(75) NOT NULL, START_TIME DATETIME NOT NULL, END_TIME DATETIME NOT NULL, RecordIndex INT NOT NULL, MIN_L1IMPP DOUBLE, MIN_L2IMPP DOUBLE, MIN_L3IMPP DOUBLE, MIN_SUMP DOUBLE, MIN_SUMIMPP DOUBLE, MIN_SUMEXPP DOUBLE, MIN_L1VARP DOUBLE, MIN_L2VARP DOUBLE, MIN_L3VARP DOUBLE, MIN_QSUMVARP DOUBLE, MIN_Q1VARP DOUBLE, MIN_Q2VARP DOUBLE, MIN_Q3VARP DOUBLE, MIN_Q4VARP DOUBLE, MIN_Q1VAP DOUBLE, MIN_Q2VAP DOUBLE, MIN_Q3VAP DOUBLE, MIN_QSUMVAP DOUBLE, MIN_QSUMIMPVAP DOUBLE, MIN_QSUMEXPVAP DOUBLE, MIN_CL1IMPP DOUBLE, MIN_CL2IMPP DOUBLE, MIN_CL3IMPP DOUBLE, MIN_CSUMP DOUBLE, MIN_CSUMIMPP DOUBLE, MIN_CSUMEXPP DOUBLE, MIN_CL1VARP DOUBLE, MIN_CL2VARP DOUBLE, MIN_CL3VARP DOUBLE, MIN_CQSUMVARP DOUBLE, MIN_CQ1VARP DOUBLE, MIN_CQ2VARP DOUBLE, MIN_CQ3VARP DOUBLE, MIN_CQ4VARP DOUBLE, MIN_CL1VAP DOUBLE, MIN_CL2VAP DOUBLE, MIN_CL3VAP DOUBLE, MIN_CQSUMVAP DOUBLE, MIN_CQSUMIMPVAP DOUBLE, MIN_CQSUMEXPVAP DOUBLE)";
                        db.ExecuteNonQuery(q5);
                        //PowerAVG Records
                        String q6 = "CREATE TABLE IF NOT EXISTS GALTETOR_PowerAVGRecords (SerialNumber NVARCHAR(75) NOT NULL, START_TIME DATETIME NOT NULL, END_TIME DATETIME NOT NULL, RecordIndex INT NOT NULL, AVG_L1IMPP DOUBLE, AVG_L2IMPP DOUBLE, AVG_L3IMPP DOUBLE, AVG_SUMP DOUBLE, AVG_SUMIMPP DOUBLE, AVG_SUMEXPP DOUBLE, AVG_L1VARP DOUBLE, AVG_L2VARP DOUBLE, AVG_L3VARP DOUBLE, AVG_QSUMVARP DOUBLE, AVG_Q1VARP DOUBLE, AVG_Q2VARP DOUBLE, AVG_Q3VARP DOUBLE, AVG_Q4VARP DOUBLE, AVG_Q1VAP DOUBLE, AVG_Q2VAP DOUBLE, AVG_Q3VAP DOUBLE, AVG_QSUMVAP DOUBLE, AVG_QSUMIMPVAP DOUBLE, AVG_QSUMEXPVAP DOUBLE, AVG_CL1IMPP DOUBLE, AVG_CL2IMPP DOUBLE, AVG_CL3IMPP DOUBLE, AVG_CSUMP DOUBLE, AVG_CSUMIMPP DOUBLE, AVG_CSUMEXPP DOUBLE, AVG_CL1VARP DOUBLE, AVG_CL2VARP DOUBLE, AVG_CL3VARP DOUBLE, AVG_CQSUMVARP DOUBLE, AVG_CQ1VARP DOUBLE, AVG_CQ2VARP DOUBLE, AVG_CQ3VARP DOUBLE, AVG_CQ4VARP DOUBLE, AVG_CL1VAP DOUBLE, AVG_CL2VAP DOUBLE, AVG_CL3VAP DOUBLE, AVG_CQSUMVAP DOUBLE, AVG_CQSUMIMPVAP DOUBLE, AVG_CQSUMEXPVAP DOUBLE)";
                        db.ExecuteNonQuery(q6);
                        //PowerMAX Records
                        String q7 = "CREATE TABLE IF NOT EXISTS GALTETOR_PowerMAXRecords (SerialNumber NVARCHAR(75) NOT NULL, START_TIME DATETIME NOT NULL, END_TIME DATETIME NOT NULL, RecordIndex INT NOT NULL, MAX_L1IMPP DOUBLE, MAX_L2IMPP DOUBLE, MAX_L3IMPP DOUBLE, MAX_SUMP DOUBLE, MAX_SUMIMPP DOUBLE, MAX_SUMEXPP DOUBLE, MAX_L1VARP DOUBLE, MAX_L2VARP DOUBLE, MAX_L3VARP DOUBLE, MAX_QSUMVARP DOUBLE, MAX_Q1VARP DOUBLE, MAX_Q2VARP DOUBLE, MAX_Q3VARP DOUBLE, MAX_Q4VARP DOUBLE, MAX_Q1VAP DOUBLE, MAX_Q2VAP DOUBLE, MAX_Q3VAP DOUBLE, MAX_QSUMVAP DOUBLE, MAX_QSUMIMPVAP DOUBLE, MAX_QSUMEXPVAP DOUBLE, MAX_CL1IMPP DOUBLE, MAX_CL2IMPP DOUBLE, MAX_CL3IMPP DOUBLE, MAX_CSUMP DOUBLE, MAX_CSUMIMPP DOUBLE, MAX_CSUMEXPP DOUBLE, MAX_CL1VARP DOUBLE, MAX_CL2VARP DOUBLE, MAX_CL3VARP DOUBLE, MAX_CQSUMVARP DOUBLE, MAX_CQ1VARP DOUBLE, MAX_CQ2VARP DOUBLE, MAX_CQ3VARP DOUBLE, MAX_CQ4VARP DOUBLE, MAX_CL1VAP DOUBLE, MAX_CL2VAP DOUBLE, MAX_CL3VAP DOUBLE, MAX_CQSUMVAP DOUBLE, MAX_CQSUMIMPVAP DOUBLE, MAX_CQSUMEXPVAP DOUBLE)";
                        db.ExecuteNonQuery(q7);
                        //THD Records
                        String q8 = "CREATE TABLE IF NOT EXISTS GALTETOR_THDRecords (SerialNumber NVARCHAR(75) NOT NULL, START_TIME DATETIME NOT NULL, END_TIME DATETIME NOT NULL, RecordIndex INT NOT NULL, AVG_THDV1 DOUBLE, AVG_THDV2 DOUBLE, AVG_THDV3 DOUBLE, AVG_THDV4 DOUBLE, AVG_THDU1 DOUBLE, AVG_THDU2 DOUBLE, AVG_THDU3 DOUBLE, AVG_THDI1 DOUBLE, AVG_THDI2 DOUBLE, AVG_THDI3 DOUBLE, AVG_THDIN DOUBLE, AVG_THDCI1 DOUBLE, AVG_THDCI2 DOUBLE, AVG_THDCI3 DOUBLE, MAX_THDV1 DOUBLE, MAX_THDV2 DOUBLE, MAX_THDV3 DOUBLE, MAX_THDV4 DOUBLE, MAX_THDU1 DOUBLE, MAX_THDU2 DOUBLE, MAX_THDU3 DOUBLE, MAX_THDI1 DOUBLE, MAX_THDI2 DOUBLE, MAX_THDI3 DOUBLE, MAX_THDIN DOUBLE, MAX_THDCI1 DOUBLE, MAX_THDCI2 DOUBLE, MAX_THDCI3 DOUBLE, MIN_THDV1 DOUBLE, MIN_THDV2 DOUBLE, MIN_THDV3 DOUBLE, MIN_THDV4 DOUBLE, MIN_THDU1 DOUBLE, MIN_THDU2 DOUBLE, MIN_THDU3 DOUBLE, MIN_THDI1 DOUBLE, MIN_THDI2 DOUBLE, MIN_THDI3 DOUBLE, MIN_THDIN DOUBLE, MIN_THDCI1 DOUBLE, MIN_THDCI2 DOUBLE, MIN_THDCI3 DOUBLE)";
                        db.ExecuteNonQuery(q8);
                        
                    }
                    // The entry is read again here because nothing is passed in from CheckUpdate.
                    var pars = DBC.GetConfigParameters();
                    var dbvc = pars.FirstOrDefault(q => q.ConfigKey == "DB.Version");
                    // If the entry is missing at this point, the tables exist but no version is
                    // written, and the method still returns true.
                    if (dbvc != null)
                    {
                        dbvc.ConfigValue = "1.1";
                        dbvc.Save();
                    }
                }
                Console.WriteLine("DB v1.1 update finished successfully");
            }
            catch (Exception ex) { Console.WriteLine("ex: " + ex.Message); return false; }
            return true;
        }

        private Boolean v1_1to_1_Restore()
        {
            try
            {
                Console.WriteLine("DB v1.1 found, restoring to v1");
                // Delete and DropTable catch their own exceptions, print the message and return
                // false. Those results are ignored here, so every step is attempted and true is
                // returned even when some steps fail; the outer catch sees only errors thrown
                // elsewhere, such as in the constructor.
                using (SQLiteDatabase db = new SQLiteDatabase())
                {
                    // The row is removed rather than set back to "1", because CheckUpdate treats a
                    // missing DB.Version entry as version 1. LIKE without wildcards matches the
                    // whole text, ignoring ASCII case.
                    db.Delete("ConfigParameters","ConfigKey like 'DB.Version'");
                    // DropTable wraps the name in single quotes. A table that does not exist makes
                    // the drop fail inside DropTable, which only prints the message, so the
                    // remaining drops still run.
                    db.DropTable("GALTETOR_EventRecords");
                    db.DropTable("GALTETOR_ProfileRecords");
                    db.DropTable("GALTETOR_VoltageRecords");
                    db.DropTable("GALTETOR_CurrentRecords");
                    db.DropTable("GALTETOR_PowerMINRecords");
                    db.DropTable("GALTETOR_PowerAVGRecords");
                    db.DropTable("GALTETOR_PowerMAXRecords");
                    db.DropTable("GALTETOR_THDRecords");
                }
                Console.WriteLine("DB v1 restore finished successfully...");
            }
            catch (Exception) { return false; }
            return true;
        }
    }
}
