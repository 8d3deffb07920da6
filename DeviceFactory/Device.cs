/*
 * Wraps one data logger behind a single IDeviceModel adaptor that is chosen when the object is
 * built. Two constructors first save connection settings for TCP or serial to a SQLite device
 * record under the given name. All three constructors then call SetModel, which tries the MPR34X
 * adaptor and then the GALTETOR adaptor, choosing by the first character of the reported device
 * id. After that, every property and method passes straight to Model. If no adaptor is kept, Model
 * stays null and those members throw NullReferenceException.
 */
using static LogReaderNET.Enums;
using LogReaderNET.Generic;
using LogReaderNET.Interfaces;
using MPR34X_CL.Model;
using GALTETOR.Model;
using SQLiteDB.Entities;
using System;
using System.Collections.Generic;
using System.Reflection;
namespace DeviceFactory
{
    public class Device : IDisposable
    {
        #region Attributes

        /// <summary>
        /// Null when the name is empty or when the GALTETOR probe reports an id that does not start
        /// with "C".
        /// </summary>
        private IDeviceModel Model;

        private bool _isDisposed;

        #endregion

        #region Constructors

        /// <param name="name">system name e.g. "PortC1"</param>
        public Device(String name)
        {
            SetModel(name);
        }

        public Device(String name, ushort nad, String hostIP, ushort tcpPort)
        {
            // The TCP settings are stored and every serial field is set to null, so the saved
            // record holds one transport only; Save runs before SetModel.
            using (var d = new SQLiteDB.Entities.Device(name))
            {
                d.Name = name;
                d.Nad = nad;
                d.HostIP = hostIP;
                d.TcpPort = tcpPort;
                d.ComPort = null;
                d.BaudRate = null;
                d.DataBits = null;
                d.StopBit = null;
                d.Parity = null;
                d.Save();
            }
            
            SetModel(name);
        }

        public Device(String name, ushort nad, ushort comPort, uint baudRate, ushort dataBits, ushort stopBit, ushort parity)
        {
            // The serial settings are stored and HostIP and TcpPort are set to null, the mirror of
            // the TCP constructor; Save runs before SetModel.
            using (var d = new SQLiteDB.Entities.Device(name))
            {
                d.Name = name;
                d.Nad = nad;
                d.ComPort = comPort;
                d.BaudRate = baudRate;
                d.DataBits = dataBits;
                d.StopBit = stopBit;
                d.Parity = parity;
                d.HostIP = null;
                d.TcpPort = null;
                d.Save();
            }

            SetModel(name);
        }

        private void SetModel(String name)
        {
            try
            {
                // A null or empty name skips both probes and leaves Model null.
                if (String.IsNullOrEmpty(name))
                    return;

                Model = new MPR34X_CL.Model.Adaptor();
                Model.CreateDevice(name);
                // Substring(0, 1) is reached only after the id is known to be non-empty. For
                // example, id "A12" keeps the MPR34X adaptor, while "C5", an empty id or a null
                // DeviceInfo falls through to GALTETOR.
                if (Model.DeviceInfo != null && !String.IsNullOrEmpty(Model.DeviceInfo.DeviceId) && Model.DeviceInfo.DeviceId.Substring(0, 1) == "A")   // MPR34x
                {
                    return;
                }
                else
                {
                    // This runs only when the MPR34x probe did not match, before the GALTETOR adaptor
                    // is tried: the probe's own connection is closed (each logger has its own).
                    Model.FinishHim();
                }

                Model = new GALTETOR.Model.Adaptor();
                Model.CreateDevice(name);
                // The GALTETOR adaptor is dropped only when a non-empty id starts with something other
                // than "C". A null DeviceInfo or an empty id keeps it.
                if (Model.DeviceInfo != null && !String.IsNullOrEmpty(Model.DeviceInfo.DeviceId) && Model.DeviceInfo.DeviceId.Substring(0, 1) != "C")   // GALTETOR300
                {
                    // For example, id "B7" ends here with no adaptor, so later member calls fail.
                    Model = null;
                }
            }
            catch (Exception ex)
            {
                // Errors are written to the console and passed on, so the constructor fails
                // rather than keep a half-made adaptor.
                Console.WriteLine(GetType().FullName + "." + MethodBase.GetCurrentMethod().Name + "() - ex: " + ex.Message);
                throw;
            }
        }

        #endregion

        #region Properties

        public IDeviceInfo DeviceInfo
        {
            get
            {
                // This and the other forwarding members throw NullReferenceException when SetModel
                // kept no adaptor.
                return Model.DeviceInfo;
            }
        }

        public object NetworkSettings
        {
            get
            {
                return Model.NetworkSettings;
            }
        }

        public List<RecordSetting> RecordSettings
        {
            get
            {
                return Model.RecordSettings;
            }
        }

        public SQLiteDB.Entities.Device DeviceEntity
        {
            get
            {
                return Model.DeviceEntity;
            }
        }
        #endregion

        #region Methods

        public void ReadLog(List<LogType> logTypes, DateTime startDate, DateTime endDate)
        {
            Model.ReadLog(logTypes, startDate, endDate);
        }

        public void StopLog(LogType logType)
        {
            Model.StopLog(logType);
        }

        public int ApproximateRecords(LogType logType, DateTime startDate, DateTime endDate)
        {
            return Model.ApproximateRecords(logType, startDate, endDate);
        }

        public Dictionary<LogType, LogStatus> GetLogStatus()
        {
            return Model.GetLogStatus();
        }

        public List<ReportCheckBox> GetReportTypes()
        {
            return Model.GetReportTypes();
        }

        /// <summary>
        /// Because logType is dynamic, the adaptor's GetRecords overload is bound at run time from
        /// the argument's actual type.
        /// </summary>
        public List<dynamic> GetRecords(dynamic logType)
        {
            return Model.GetRecords(logType);
        }

        internal void Free()
        {
            // Free only checks the disposed flag: it throws after Dispose and otherwise does
            // nothing.
            if (_isDisposed) throw new ObjectDisposedException("Device");
        }
        #endregion

        #region IDisposable implementation

        public void Dispose()
        {
            // The adaptor's connection is closed here and only through explicit Dispose; the
            // finalizer path never reaches FinishHim.
            if (Model != null)
                Model.FinishHim();

            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~Device()
        {
            Dispose(false);
        }

        /// <summary>
        /// Sets the flag on the first call; disposedStatus does not change what happens.
        /// </summary>
        protected virtual void Dispose(bool disposedStatus)
        {
            if (!_isDisposed)
            {
                _isDisposed = true;
            }
        }
        #endregion
    }
}
