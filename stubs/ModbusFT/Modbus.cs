// Stand-in for the missing outside library ModbusFT: the static handle API (ModbusFT.Modbus) that
// the MPR driver calls. Each handle is a Master (see Master.cs); IntPtr.Zero means no handle.
using System;
using System.Collections.Generic;
using System.Threading;

namespace ModbusFT
{
    public static class Modbus
    {
        /// <summary>Result codes of the calls: 0 success, otherwise the reason of the failure.</summary>
        public enum ModBusErrors : ushort
        {
            Success = 0,
            IllegalArgument = 1,
            IllegalState = 2,        // unknown handle, or the protocol is not opened
            OpenFailed = 3,          // the port or the connection could not be opened
            ConnectTimeout = 4,
            LinkError = 5,           // read/write failed or the peer closed the connection
            ReplyTimeout = 6,
            InvalidFrame = 7,
            ChecksumError = 8,
            InvalidReply = 9,        // reply of another slave, function, address or count
            ExceptionBase = 0x80,    // + the exception code the slave answered with
            IllegalFunction = 0x81,
            IllegalDataAddress = 0x82,
            IllegalDataValue = 0x83,
            SlaveDeviceFailure = 0x84,
            Acknowledge = 0x85,
            SlaveDeviceBusy = 0x86,
            GatewayPathUnavailable = 0x8A,
            GatewayTargetFailed = 0x8B
        }

        private static readonly Dictionary<IntPtr, Master> Handles = new Dictionary<IntPtr, Master>();
        private static long _lastHandle;

        public static IntPtr CreateTcpProtocol()
        {
            return Create(false);
        }

        public static IntPtr CreateRtuProtocol()
        {
            return Create(true);
        }

        private static IntPtr Create(bool rtu)
        {
            try
            {
                var handle = new IntPtr(Interlocked.Increment(ref _lastHandle));
                lock (Handles) Handles[handle] = new Master(rtu);
                return handle;
            }
            catch (Exception)
            {
                return IntPtr.Zero;
            }
        }

        private static Master Find(IntPtr handle)
        {
            Master m;
            lock (Handles) return Handles.TryGetValue(handle, out m) ? m : null;
        }

        /// <summary>Reply timeout (and connect timeout) in ms; 0 = 1000 ms.</summary>
        public static int SetTimeout(IntPtr handle, ushort timeout)
        {
            Master m = Find(handle);
            if (m == null) return (int)ModBusErrors.IllegalState;
            m.Timeout = timeout;
            return 0;
        }

        /// <summary>Silence in ms kept between a reply and the next request.</summary>
        public static int SetPollDelay(IntPtr handle, ushort delay)
        {
            Master m = Find(handle);
            if (m == null) return (int)ModBusErrors.IllegalState;
            m.PollDelay = delay;
            return 0;
        }

        public static int SetTcpPort(IntPtr handle, ushort port)
        {
            Master m = Find(handle);
            return m == null ? (int)ModBusErrors.IllegalState : m.SetTcpPort(port);
        }

        public static int OpenTcpProtocol(IntPtr handle, char[] hostName)
        {
            Master m = Find(handle);
            if (m == null) return (int)ModBusErrors.IllegalState;
            if (m.IsRtu || hostName == null) return (int)ModBusErrors.IllegalArgument;
            int rc = m.ConfigureTcp(new string(hostName).TrimEnd('\0'));
            if (rc == 0) rc = m.Open();
            if (rc != 0) m.Unconfigure();
            return rc;
        }

        /// <summary>
        /// portName "Com&lt;N&gt;": device path from environment variable MODBUSFT_COM&lt;N&gt;, else /dev/ttyS&lt;N-1&gt;.
        /// parity: 0 none, 1 odd, 2 even (the mapping chosen for this stand-in). stopBits 1 or 2.
        /// </summary>
        public static int OpenSerialProtocol(IntPtr handle, char[] portName, uint baudRate, ushort dataBits,
            ushort stopBits, ushort parity)
        {
            Master m = Find(handle);
            if (m == null) return (int)ModBusErrors.IllegalState;
            if (!m.IsRtu || portName == null) return (int)ModBusErrors.IllegalArgument;
            int rc = m.ConfigureSerial(new string(portName).TrimEnd('\0'), baudRate, dataBits, stopBits, parity);
            if (rc == 0) rc = m.Open();
            if (rc != 0) m.Unconfigure();
            return rc;
        }

        public static int CloseProtocol(IntPtr handle)
        {
            Master m = Find(handle);
            if (m == null) return (int)ModBusErrors.IllegalState;
            m.Unconfigure();
            return 0;
        }

        public static int DestroyProtocol(IntPtr handle)
        {
            Master m;
            lock (Handles)
            {
                if (!Handles.TryGetValue(handle, out m)) return (int)ModBusErrors.IllegalState;
                Handles.Remove(handle);
            }
            m.Dispose();
            return 0;
        }

        /// <summary>FC03: reads count registers from the 1-based ref startRef into regs.</summary>
        public static ushort ReadMultipleRegisters(IntPtr handle, ushort slaveAddr, ushort startRef, ushort[] regArr,
            ushort refCnt)
        {
            Master m = Find(handle);
            return m == null ? (ushort)ModBusErrors.IllegalState : m.ReadMultipleRegisters(slaveAddr, startRef, regArr, refCnt);
        }

        /// <summary>FC16: writes count registers of regs from the 1-based ref startRef.</summary>
        public static ushort WriteMultipleRegisters(IntPtr handle, ushort slaveAddr, ushort startRef, ushort[] regArr,
            int refCnt)
        {
            Master m = Find(handle);
            return m == null ? (ushort)ModBusErrors.IllegalState : m.WriteMultipleRegisters(slaveAddr, startRef, regArr, refCnt);
        }
    }
}
