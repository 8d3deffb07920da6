using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SQLite;

namespace SQLiteDB
{
    /// <summary>
    /// Wraps one SQLite file named by a connection string. No connection is kept between calls.
    /// Every method opens its own connection, runs one statement and closes it, so an instance
    /// holds no open handle and separate calls never share a transaction.
    /// </summary>
    public class SQLiteDatabase : IDisposable
    {
        private String dbConnection;

        private Boolean _isDisposed;
        //Default Constructor
        public SQLiteDatabase()
        {
            // With no argument the file is LogReader\LogReaderDB.db3 under the 32-bit Program
            // Files folder, so 32-bit and 64-bit processes resolve to the same file.
            dbConnection = "Data Source=" + ProgramFilesx86() + "\\LogReader\\LogReaderDB.db3";
        }

        /// <summary>
        /// Returns the Program Files folder used by 32-bit programs. An IntPtr.Size of 8 means a
        /// 64-bit process, and PROCESSOR_ARCHITEW6432 is set for a 32-bit process running under
        /// WOW64. In both cases the machine is 64-bit Windows, where that folder is
        /// ProgramFiles(x86). Otherwise plain ProgramFiles is the only one.
        /// </summary>
        private string ProgramFilesx86()
        {
            if (8 == IntPtr.Size
                || (!String.IsNullOrEmpty(Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432"))))
            {
                return Environment.GetEnvironmentVariable("ProgramFiles(x86)");
            }

            return Environment.GetEnvironmentVariable("ProgramFiles");
        }

        //Single Param Constructor for specifying the DB file.
        public SQLiteDatabase(String inputFile)
        {
            // inputFile goes into the string as is, so a path containing a semicolon would be read
            // as further options.
            dbConnection = String.Format("Data Source={0}", inputFile);
        }
        //Single Param Constructor for specifying advanced connection options.
        public SQLiteDatabase(Dictionary<string, string> connectionOpts)
        {
            // Builds "key=value; " for each entry, in the dictionary's enumeration order. For
            // example, Data Source=a.db3 and Version=3 give "Data Source=a.db3; Version=3; ".
            String str = "";
            foreach (KeyValuePair<string, string> row in connectionOpts)
            {
                str += String.Format("{0}={1}; ", row.Key, row.Value);
            }
            // Trim drops only the trailing space while str.Length still counts it, so the cut
            // keeps the whole trimmed text and its last semicolon. The example ends as "Data
            // Source=a.db3; Version=3;". An empty dictionary leaves str empty, and Substring(0,
            // -1) then throws ArgumentOutOfRangeException.
            str = str.Trim().Substring(0, str.Length - 1);
            dbConnection = str;
        }
        /// <summary>
        /// Runs a query and returns its rows. Any exception is written to the console and null is
        /// returned instead, so callers must check for null.
        /// </summary>
        public DataTable GetDataTable(string sql)
        {
            try
            {
                using (DataTable dt = new DataTable())
                {
                    using (SQLiteConnection cnn = new SQLiteConnection(dbConnection))
                    {
                        cnn.Open();
                        using (var mycommand = new SQLiteCommand(cnn))
                        {
                            mycommand.CommandText = sql;
                            using (SQLiteDataReader reader = mycommand.ExecuteReader())
                            {
                                dt.Load(reader);
                                reader.Close();
                            }
                        }
                        cnn.Close();
                    }
                    return dt;
                }//using (DataTable dt = new DataTable())
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return null;
            }
        }
        /// <summary>
        /// Same as GetDataTable, but the query runs inside a transaction that is committed only
        /// after all rows are loaded. If reading throws, Commit is skipped and disposing the
        /// transaction rolls it back.
        /// </summary>
        public DataTable GetDataTableWithTransaction(string sql)
        {
            try
            {
                using (DataTable dt = new DataTable())
                {
                    using (SQLiteConnection cnn = new SQLiteConnection(dbConnection))
                    {
                        cnn.Open();
                        using (var transaction = cnn.BeginTransaction())
                        {
                            using (var mycommand = new SQLiteCommand(cnn))
                            {
                                mycommand.CommandText = sql;
                                using (SQLiteDataReader reader = mycommand.ExecuteReader())
                                {
                                    dt.Load(reader);
                                    reader.Close();
                                }
                            }
                            transaction.Commit();
                            cnn.Close();
                        }//using (var transaction = cnn.BeginTransaction())
                    }
                    return dt;
                }//using DataTable
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return null;
            }
        }

        /// <summary>
        /// Parameterised form of GetDataTable. Values travel as bound parameters, not as SQL text,
        /// and the null-on-failure rule is the same.
        /// </summary>
        public DataTable GetDataTable(string sql, SQLiteParameter[] parameters)
        {
            try
            {
                using (DataTable dt = new DataTable())
                {
                    using (SQLiteConnection cnn = new SQLiteConnection(dbConnection))
                    {
                        cnn.Open();
                        using (var mycommand = new SQLiteCommand(cnn))
                        {
                            mycommand.CommandText = sql;
                            mycommand.Parameters.AddRange(parameters);
                            using (SQLiteDataReader reader = mycommand.ExecuteReader())
                            {
                                dt.Load(reader);
                                reader.Close();
                            }
                        }
                        cnn.Close();
                    }
                    return dt;
                }//using (DataTable dt = new DataTable())
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return null;
            }
        }
        /// <summary>
        /// Parameterised form of GetDataTableWithTransaction, with the same commit and
        /// null-on-failure rules.
        /// </summary>
        public DataTable GetDataTableWithTransaction(string sql, SQLiteParameter[] parameters)
        {
            try
            {
                using (DataTable dt = new DataTable())
                {
                    using (SQLiteConnection cnn = new SQLiteConnection(dbConnection))
                    {
                        cnn.Open();
                        using (var transaction = cnn.BeginTransaction())
                        {
                            using (var mycommand = new SQLiteCommand(cnn))
                            {
                                mycommand.CommandText = sql;
                                mycommand.Parameters.AddRange(parameters);
                                using (SQLiteDataReader reader = mycommand.ExecuteReader())
                                {
                                    dt.Load(reader);
                                    reader.Close();
                                }
                            }
                            transaction.Commit();
                        }//using (var transaction = cnn.BeginTransaction())
                    }
                    return dt;
                }//using DataTable
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return null;
            }
        }

        /// <summary>
        /// Allows the programmer to interact with the database for purposes other than a query.
        /// </summary>
        /// <param name="sql">The SQL to be run.</param>
        /// <returns>An Integer containing the number of rows updated.</returns>
        public int ExecuteNonQuery(string sql)
        {
            //Create a connection
            using (SQLiteConnection cnn = new SQLiteConnection(dbConnection))
            {
                // Unlike the query helpers, this one does not catch, so any SQLite error reaches
                // the caller. Update, Delete, Insert, ClearTable and DropTable rely on that to
                // turn failures into false.
                cnn.Open();
                using (var mycommand = new SQLiteCommand(cnn))
                {
                    mycommand.CommandText = sql;
                    int rowsUpdated = mycommand.ExecuteNonQuery();
                    cnn.Close();
                    return rowsUpdated;
                }
            }
        }

        /// <summary>
        /// Runs one statement in its own transaction. Commit happens only after ExecuteNonQuery
        /// returns. If it throws, the transaction is rolled back on dispose and the exception
        /// propagates.
        /// </summary>
        public int ExecuteNonQueryWithTransaction(string sql)
        {
            //Create a connection
            using (SQLiteConnection cnn = new SQLiteConnection(dbConnection))
            {
                cnn.Open();
                using (var transaction = cnn.BeginTransaction())
                {
                    int retVal = 0;
                    using (var mycommand = new SQLiteCommand(cnn))
                    {
                        mycommand.CommandText = sql;
                        retVal = mycommand.ExecuteNonQuery();
                    }
                    transaction.Commit();
                    return retVal;
                }//using (var transaction = cnn.BeginTransaction())
            }
        }

        /// <summary>
        /// Allows the programmer to interact with the database for purposes other than a query.
        /// </summary>
        /// <param name="sql">The SQL to be run.</param>
        /// <param name="parameters">The parameters to be passed to query</param>
        /// <returns>An Integer containing the number of rows updated.</returns>

        public int ExecuteNonQuery(string sql, SQLiteParameter[] parameters)
        {
            //Create a connection
            using (SQLiteConnection cnn = new SQLiteConnection(dbConnection))
            {
                cnn.Open();
                using (var mycommand = new SQLiteCommand(cnn))
                {
                    mycommand.CommandText = sql;
                    mycommand.Parameters.AddRange(parameters);

                    int rowsUpdated = mycommand.ExecuteNonQuery();
                    cnn.Close();
                    return rowsUpdated;
                }
            }
        }

        /// <summary>
        /// Same as ExecuteNonQueryWithTransaction, with bound parameters.
        /// </summary>
        public int ExecuteNonQueryWithTransaction(string sql, SQLiteParameter[] parameters)
        {
            //Create a connection
            using (SQLiteConnection cnn = new SQLiteConnection(dbConnection))
            {
                cnn.Open();
                using (var transaction = cnn.BeginTransaction())
                {
                    int retVal = 0;
                    using (var mycommand = new SQLiteCommand(cnn))
                    {
                        mycommand.CommandText = sql;
                        mycommand.Parameters.AddRange(parameters);
                        retVal = mycommand.ExecuteNonQuery();
                    }
                    transaction.Commit();
                    return retVal;
                }//using (var transaction = cnn.BeginTransaction())
            }
        }

        /// <summary>
        /// Allows the programmer to retrieve single items from the DB.
        /// </summary>
        /// <param name="sql">The query to run.</param>
        /// <returns>A string.</returns>
        public string ExecuteScalar(string sql)
        {
            // Throws on SQL errors, like ExecuteNonQuery.
            using (SQLiteConnection cnn = new SQLiteConnection(dbConnection))
            {
                cnn.Open();
                using (var mycommand = new SQLiteCommand(cnn))
                {
                    mycommand.CommandText = sql;
                    Object value = mycommand.ExecuteScalar();
                    cnn.Close();
                    // A query with no rows yields null, and a NULL column yields DBNull, whose
                    // ToString is empty. Both therefore reach the caller as an empty string,
                    // indistinguishable from stored empty text.
                    if (value != null)
                    {
                        return value.ToString();
                    }
                    return "";
                }
            }
        }

        /// <summary>
        /// Allows the programmer to retrieve single items from the DB.
        /// </summary>
        /// <param name="sql">The query to run.</param>
        /// <returns>A string.</returns>
        public string ExecuteScalarWithTransaction(string sql)
        {
            // Same result rules as ExecuteScalar. The statement runs in a transaction that is
            // committed only if it succeeds.
            using (SQLiteConnection cnn = new SQLiteConnection(dbConnection))
            {
                cnn.Open();
                using (var transaction = cnn.BeginTransaction())
                {
                    Object value = null;
                    using (var mycommand = new SQLiteCommand(cnn))
                    {
                        mycommand.CommandText = sql;
                        value = mycommand.ExecuteScalar();
                    }
                    transaction.Commit();
                    cnn.Close();
                    if (value != null)
                    {
                        return value.ToString();
                    }
                    return "";
                }//using (var transaction = cnn.BeginTransaction())
            }
        }

        /// <summary>
        /// Allows the programmer to easily update rows in the DB.
        /// </summary>
        /// <param name="tableName">The table to update.</param>
        /// <param name="data">A dictionary containing Column names and their new values.</param>
        /// <param name="where">The where clause for the update statement.</param>
        /// <returns>A boolean true or false to signify success or failure.</returns>
        public bool Update(String tableName, Dictionary<String, Object> data, String where)
        {
            string vals = "";
            Boolean returnCode = true;
            // Builds one "name = @name" pair per key. For example, keys A and B give " A = @A, B =
            // @B" once the last comma is cut. With an empty dictionary vals stays empty, the
            // statement reads "set  where", it fails to parse, and false is returned.
            if (data.Count >= 1)
            {
                foreach (KeyValuePair<String, Object> val in data)
                {
                    vals += string.Format(" {0} = @{1},", val.Key, val.Key);
                }
                vals = vals.Substring(0, vals.Length - 1);
            }
            try
            {
                // Parameter names are "@" plus the key, matching the placeholders above, so each
                // key must work both as a column name and as a parameter name. Only values are
                // bound; tableName, the keys and where go into the SQL text as given.
                SQLiteParameter[] parameters = data.Select(item => new SQLiteParameter("@" + item.Key) { Value = item.Value }).ToArray();
                ExecuteNonQuery(String.Format("update {0} set {1} where {2};", tableName, vals, where), parameters);
            }
            catch
            {
                // False covers every error, and unlike Delete and Insert nothing is written to the
                // console. True means only that the statement ran, not that any row matched where.
                returnCode = false;
            }
            return returnCode;
        }

        /// <summary>
        /// Allows the programmer to easily delete rows from a DB table.
        /// </summary>
        /// <returns>A boolean true or false to signify success or failure.</returns>
        public bool Delete(String tableName, String where)
        {
            // Returns true even when where matches no rows, because the row count is discarded.
            Boolean returnCode = true;
            try
            {
                ExecuteNonQuery(String.Format("delete from {0} where {1};", tableName, where));
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                returnCode = false;
            }
            return returnCode;
        }

        /// <summary>
        /// Allows the programmer to easily insert a row into the DB.
        /// </summary>
        /// <param name="tableName">The table to insert into.</param>
        /// <param name="data">A dictionary containing the table column names and the data to insert.</param>
        /// <returns>A boolean true or false to signify success or failure.</returns>
        public bool Insert(String tableName, Dictionary<String, Object> data)
        {
            Boolean returnCode = true;
            try
            {
                // For example, keys A and B build "insert into T(A, B) values(@A, @B);" with the
                // values bound to @A and @B. An empty dictionary gives "values(@)", which is a
                // syntax error, so false is returned.
                String columns = string.Join(", ", data.Keys);
                String values = "@" + string.Join(", @", data.Keys);
                string sql = String.Format("insert into {0}({1}) values({2});", tableName, columns, values);
                SQLiteParameter[] parameters = data.Select(item => new SQLiteParameter("@" + item.Key) { Value = item.Value }).ToArray();
                ExecuteNonQuery(sql, parameters);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                returnCode = false;
            }
            return returnCode;
        }

        //Allows the user to easily clear all data from a DB.
        public Boolean ClearDB()
        {
            try
            {
                // If the listing fails, GetDataTable returns null, tables.Rows throws, and the
                // catch turns that into false.
                DataTable tables = GetDataTable("select NAME from SQLITE_MASTER where type='table' order by NAME;");
                foreach (DataRow table in tables.Rows)
                {
                    // ClearTable's result is ignored, so a table that cannot be cleared does not
                    // stop the others, and ClearDB still returns true. Tables are only emptied,
                    // never dropped.
                    ClearTable(table["NAME"].ToString());
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Allows the user to easily clear all data from a DB table.
        /// </summary>
        /// <param name="table">The name of the table to clear.</param>
        /// <returns>A boolean true or false to signify success or failure.</returns>
        public bool ClearTable(String table)
        {
            try
            {
                this.ExecuteNonQuery(String.Format("delete from {0};", table));
                return true;
            }
            catch
            {
                return false;
            }
        }
        public Boolean DropTable(String table)
        {
            Boolean returnCode = true;
            try
            {
                // There is no "if exists", so dropping a table that is not there throws and gives
                // false. The single quotes let SQLite read the name as a quoted identifier.
                ExecuteNonQuery(String.Format("drop table '{0}';", table));
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                returnCode = false;
            }
            return returnCode;
        }
        /// <summary>
        /// Throws ObjectDisposedException once Dispose has run and otherwise does nothing. No other
        /// member checks _isDisposed, so the other methods keep working after disposal.
        /// </summary>
        public void Free()
        {
            if (_isDisposed)
                throw new ObjectDisposedException("SQLiteDatabase");
        }
        #region IDisposable implementation

        /// <summary>
        /// Disposal only sets the flag. There is no connection to release, since every call closes
        /// its own.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Runs only for instances that were never disposed, because Dispose suppresses
        /// finalization. It also only sets the flag.
        /// </summary>
        ~SQLiteDatabase()
        {
            Dispose(false);
        }

        protected virtual void Dispose(Boolean disposedStatus)
        {
            if (!_isDisposed)
            {
                _isDisposed = true;
            }
        }
        #endregion
    }
}
