/*
 * Maps one row of the ConfigParameters table, loaded by ID or by key in a constructor and written
 * back with Save. Both constructors pass their query result to Create, which copies the first row
 * if there is one. When nothing matches or any step throws, the object keeps default values and ID
 * 0, and no message is written. Save inserts when ID is below 1 and reads the new ID back;
 * otherwise it updates the row by ID.
 */
#region

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;

#endregion

namespace SQLiteDB.Entities
{
    public class ConfigParameter : IDisposable
    {
        #region Properties

        public int ID { get; set; }

        public String ConfigKey { get; set; }

        public String ConfigValue { get; set; }

        public Byte[] ImageValue { get; set; }

        #endregion

        #region Construction

        //create an empty object
        public ConfigParameter()
        {
        }

        public ConfigParameter(int id)
        {
            try
            {
                using (var db = new SQLiteDatabase())
                {
                    // Only the first row is used; an ID of 0 or less finds no row and leaves the
                    // object empty.
                    var dtResults = db.GetDataTable("select * from ConfigParameters where ID == " + id);
                    Create(dtResults);
                }
            }
            catch (Exception ex)
            {
            }
        }

        public ConfigParameter(String configKey)
        {
            try
            {
                using (var db = new SQLiteDatabase())
                {
                    // A null key throws on Trim, which is caught, so the object stays empty. The
                    // key is used as a LIKE pattern with no wildcards added, which SQLite matches
                    // ignoring ASCII case by default, and the first matching row wins.
                    var parameters = new[]
                                         {
                                             new SQLiteParameter("@ConfigKey") { Value = configKey.Trim() }
                                         };

                    var dtResults = db.GetDataTable("select * from ConfigParameters where ConfigKey like @ConfigKey", parameters);
                    Create(dtResults);
                }
            }
            catch (Exception ex)
            {
            }
        }

        private void Create(DataTable dt)
        {
            try
            {
                if (dt.Rows.Count > 0)
                {
                    ID = Convert.ToInt32(dt.Rows[0]["ID"]);
                    ConfigKey = Convert.ToString(dt.Rows[0]["ConfigKey"]);
                    ConfigValue = Convert.ToString(dt.Rows[0]["ConfigValue"]);
                    // A NULL image becomes null. A failing cast is swallowed after ID, key and
                    // value are already set.
                    ImageValue = dt.Rows[0]["ImageValue"] != DBNull.Value ? (Byte[])dt.Rows[0]["ImageValue"] : null;
                }
            }
            catch (Exception ex)
            {
            }
        }

        #endregion

        #region Database related

        public bool Save()
        {
            try
            {
                using (var db = new SQLiteDatabase())
                {
                    var values = new Dictionary<String, Object> { { "ConfigValue", ConfigValue } };
                    // A null ImageValue leaves the column out, so an update keeps the stored
                    // image; an empty array writes NULL. Example: ImageValue = new Byte[0] and
                    // then Save clears the stored image, while ImageValue = null leaves it
                    // unchanged.
                    if (ImageValue != null)
                        values.Add("ImageValue", ImageValue.SequenceEqual(new Byte[0]) ? null : ImageValue);

                    // ConfigKey is written only on insert, so an update never renames a key. ID is
                    // read back after an insert, so a second Save updates that row.
                    if (ID < 1)
                    {
                        values.Add("ConfigKey", ConfigKey);
                        db.Insert("ConfigParameters", values);
                        ID = Convert.ToInt32(db.GetDataTable("select max(ID) from ConfigParameters where ConfigKey = @ConfigKey",
                            new[] { new SQLiteParameter("@ConfigKey") { Value = ConfigKey } }).Rows[0][0]);
                    }
                    else
                        db.Update("ConfigParameters", values, "ID == " + ID);
                }

                return true;
            }
            catch (Exception ex)
            {
                // Any failure, including the ID read-back after an insert, yields false with no
                // message; if the read-back failed, ID stays below 1 and the next Save inserts
                // again.
                return false;
            }
        }

        #endregion

        #pragma warning disable 169

        #region IDisposable Pattern

        //private fields
        bool _isDisposed;

        //Free other state
        internal void Free()
        {
            if (_isDisposed)
                throw new ObjectDisposedException("ConfigParameter");
        }

        //Dispose
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~ConfigParameter()
        {
            Dispose(false);
        }

        //dispose pattern
        protected virtual void Dispose(bool disposedStatus)
        {
            if (!_isDisposed)
            {
                _isDisposed = true;
            }
        }
        #endregion

        #pragma warning restore 169
    }
}
