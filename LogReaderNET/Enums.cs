using System.Collections.Generic;

namespace LogReaderNET
{
    public class Enums
    {
        /// <summary>
        ///  To give a status to Log service
        /// </summary>
        public enum LogStatus : int
        {
            /// <summary>Waiting for a turn</summary>
            InQueue,
            /// <summary>Currently Reading Log Data</summary>
            OnProgress,
            /// <summary>Reading Data Completed</summary>
            Stopped
        }

        public enum LogType : int
        {
            DefaultChart,
            MPR_VoltageRecord,
            MPR_PowerRecord,
            MPR_CurrentRecord,
            MPR_THDRecord,
            MPR_ProfileRecord,
            MPR_EventRecord,
            MPR_TemperatureRecord,
            GALTETOR_VoltageRecord,
            GALTETOR_PowerRecord,
            GALTETOR_CurrentRecord,
            GALTETOR_THDRecord,
            GALTETOR_ProfileRecord,
            GALTETOR_AlarmRecord,
            GALTETOR_EventRecord
        }

        public enum LineType : int
        {
            Hairline,
            Thin,
            Medium,
            Thick
        }

        public enum Pages : int
        {
            /// <summary>Login Page</summary>
            Login,
            /// <summary>Serial Connection Page, data inputs: Baudrate, Portname</summary>
            DeviceConnection,
            /// <summary>Device info, version, serial number etc.</summary>
            DeviceInfo,
            /// <summary>Report, records, logs</summary>
            Report,
            /// <summary>Program settings</summary>
            Settings
        }

        public enum ProjectFirm : int
        {
            Zenrator = 5674021,
            Sellario = 4331771,
            Brisator = 6238025,
            Calravia = 3428183,
            Calberix = 8910643,
            /// <summary>All Project Firms</summary>
            All = 9538354,
            Lannerel = 7584653,
            QualeZa = 4756673
        }

        public enum SheetType : int
        {
            InfoSheet = 1,
            DataSheet = 2
        }

        public enum ListControlNames : int
        {
            /// <summary>Name of the ListBox Control Instance which contains ComPort List</summary>
            ComPort,
            /// <summary>Name of the ListBox Control Instance which contains BaudRates List</summary>
            BaudRate,
            /// <summary>Name of the ListBox Control Instance which contains DataBits List</summary>
            DataBits,
            /// <summary>Name of the ListBox Control Instance which contains StopBits List</summary>
            StopBit,
            /// <summary>Name of the ListBox Control Instance which contains Parity List</summary>
            Parity
        }

        public enum ConnectionType : int
        {
            TcpIp,
            Serial
        }
    }
}
