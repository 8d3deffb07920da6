/*
 * Maps one row of the Devices table onto public fields, loaded by ID, by exact name or from a
 * DataRow already read, and written back with Save or removed with Delete. All three loading paths
 * end in Create, which copies columns in order and stops at the first conversion error, so a
 * partly filled object can result. Save builds its column list by reflection over the public
 * fields, so field names must match the Devices columns. Errors are caught throughout and written
 * to the console.
 */
#region

using System;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Collections.Generic;
using System.Data.SQLite;

#endregion

namespace SQLiteDB.Entities
{
    public class Device : IDisposable
    {
        #region Properties

        /// <summary>
        /// Left out of Save's column list; a value of 0 or below means the device has not been
        /// stored yet.
        /// </summary>
        public int ID;
        public String Name;
        public UInt16 Nad;
        public String HostIP;
        public UInt16? TcpPort;
        public int? ComPort;
        public uint? BaudRate;
        public UInt16? DataBits;
        public UInt16? StopBit;
        public UInt16? Parity;

        /// <summary>
        /// 1 when HostIP is null or empty, otherwise 0. As a property, not a field, it is not
        /// written by Save's reflection.
        /// </summary>
        public int ConnectionType
        {
            get
            {
                return String.IsNullOrEmpty(HostIP) ? 1 : 0;
            }
        }

        #endregion

        #region Construction

        public Device()
        {
           
        }

        public Device(int id)
        {
            try
            {
                if (id <= 0)
                    return;

                using (var db = new SQLiteDatabase())
                {
                    var dtDevices = db.GetDataTable("select * from Devices where ID == " + id);
                    if (dtDevices.Rows.Count > 0)
                        Create(dtDevices.Rows[0]);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("ex: " + ex.Message);
            }
        }

        public Device(String name)
        {
            try
            {
                if (String.IsNullOrEmpty(name))
                    return;

                using (var db = new SQLiteDatabase())
                {
                    var parameters = new[]
                                         {
                                             new SQLiteParameter("@Name") { Value = name.Trim() }
                                         };

                    // Exact match after trimming, so spaces around the argument are ignored, but a
                    // stored name with surrounding spaces would not match.
                    var dtDevices = db.GetDataTable("select * from Devices where Name == @Name", parameters);
                    if (dtDevices.Rows.Count > 0)
                        Create(dtDevices.Rows[0]);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(GetType().FullName + " - ex: " + ex.Message);
            }
        }

        public Device(DataRow dr)
        {
            try
            {
                // Create catches its own errors, so this outer catch seldom runs.
                Create(dr);
            }
            catch (Exception ex)
            {
                Console.WriteLine("ex: " + ex.Message);
            }
        }

        private void Create(DataRow dr)
        {
            try
            {
                // ID is set first, so if a later column fails to convert, for example a NULL Nad,
                // which makes Convert.ToUInt16 throw, the object keeps its ID and the remaining
                // fields stay at their defaults; DBConnect.GetDevices still includes such a
                // device.
                ID = Convert.ToInt32(dr["ID"]);
                Name = Convert.ToString(dr["Name"]);
                Nad = Convert.ToUInt16(dr["Nad"]);
                // A NULL HostIP becomes an empty string here, which makes ConnectionType return 1.
                HostIP = Convert.ToString(dr["HostIP"]);
                TcpPort = dr["TcpPort"] != DBNull.Value ? Convert.ToUInt16(dr["TcpPort"]) : (UInt16?)null;
                ComPort = dr["ComPort"] != DBNull.Value ? Convert.ToInt32(dr["ComPort"]) : (int?)null;
                BaudRate = dr["BaudRate"] != DBNull.Value ? Convert.ToUInt32(dr["BaudRate"]) : (uint?)null;
                DataBits = dr["DataBits"] != DBNull.Value ? Convert.ToUInt16(dr["DataBits"]) : (UInt16?)null;
                StopBit = dr["StopBit"] != DBNull.Value ? Convert.ToUInt16(dr["StopBit"]) : (UInt16?)null;
                Parity = dr["Parity"] != DBNull.Value ? Convert.ToUInt16(dr["Parity"]) : (UInt16?)null;
            }
            catch (Exception ex)
            {
                Console.WriteLine(GetType().FullName + " - ex: " + ex.Message);
            }
        }

        #endregion

        #region Database related

        public Boolean Save()
        {
            try
            {
                // Without a Name, Save refuses, because a new row's ID is found again by name.
                if (String.IsNullOrEmpty(Name))
                    return false;

                using (var db = new SQLiteDatabase())
                {
                    // GetFields returns public fields only, so the private _isDisposed flag and
                    // the ConnectionType property stay out. Every other public field is written,
                    // including nullable ones as null, so adding a public field adds a column
                    // write.
                    var fieldInfos = GetType().GetFields().Where(q => q.Name != "ID");

                    var values = new Dictionary<String, Object>();
                    foreach (var fieldInfo in fieldInfos)
                        values.Add(fieldInfo.Name, fieldInfo.GetValue(this));

                    if (ID < 1)
                    {
                        db.Insert("Devices", values);
                        // The name is bound and matched exactly. If several rows carry it, the
                        // newest, the one just inserted, has the highest ID.
                        ID = Convert.ToInt32(db.GetDataTable("select max(ID) from Devices where Name = @Name",
                            new[] { new SQLiteParameter("@Name") { Value = Name } }).Rows[0][0]);
                    }
                    else
                        db.Update("Devices", values, "ID == " + ID);
                }

                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine("ex: " + ex.Message);
                return false;
            }
        }

        private Boolean CheckIfExists()
        {
            try
            {
                using (var db = new SQLiteDatabase())
                {

                    var parameters = new[]
                                         {
                                             new SQLiteParameter("@ID") { Value = ID },
                                            new SQLiteParameter("@Name") { Value = Name },

                                         };

                    // A row must match on both ID and Name.
                    var dtDevice = db.GetDataTable("select * from Devices where ID = @ID and Name = @Name", parameters);

                    return dtDevice.Rows.Count > 0;

                }
            }
            catch (Exception ex)
            {
                // Any error is reported as true, meaning the row is treated as existing.
                return true;
            }
        }

        public bool Delete()
        {
            try
            {
                using (var db = new SQLiteDatabase())
                {
                    // The ID check comes after the connection is opened; an unsaved device returns
                    // false without issuing a delete.
                    if (ID < 1)
                        return false;

                    db.Delete("Devices", "ID == " + ID);
                }
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine("ex: " + ex.Message);
                return false;
            }
            finally
            {
                // Runs on every path, so after Delete, whether it succeeded or not, the object is
                // marked disposed and Free will throw.
                Dispose();
            }
        }

        #endregion

        #region Overriders

        public override string ToString()
        {
            return "Device - ID: " + ID + ", Name: " + Name + ", NAD: " + Nad;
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
                throw new ObjectDisposedException("Device");
        }

        //Dispose
        public void Dispose()
        {
            // Dispose(true) only sets the flag; no connection is held by the instance.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~Device()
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
