// Stand-in for an MPR or a GALTETOR electricity meter (a device; no meter is attached to these
// machines). It is not a meter's firmware: a plain Modbus server (FC03 read, FC16 write) on a
// loopback TCP port and on a pseudo-terminal (Modbus RTU) that answers the blocks the drivers use,
// with the register layouts and record pointers their code relies on. Tests may run it in-process.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace MeterStandIn
{
    public enum Family { MPR, GALTETOR }

    public sealed class MeterOptions
    {
        public Family Family;                 // MPR: DeviceId 0xA107, version 0x09xx; GALTETOR: 0xC103, 0x01xx
        public int Count = 96;                // records per record type (events too)
        public int PeriodMinutes = 15;        // record period, whole minutes, one of the family's period codes
        public DateTime End;                  // END_TIME of the newest record, local time, whole minute (unset: 2026-12-01 00:00)
        public uint SerialNumber = 12345678;
        public string SoftwareVersion;        // "major.minor.patch"; null: MPR 1.5.0, GALTETOR 1.2.0
        public ushort DeviceId;               // 0: the family's id; another id lets a test see a meter of neither family
        public int MaxWrite = 123;            // largest FC16 write taken, registers; a longer one gets an exception reply
    }

    public sealed class Meter : IDisposable
    {
        #region [Fields]
        private readonly MeterMemory _memory;
        private readonly List<TcpClient> _clients = new List<TcpClient>();
        private TcpListener _listener;
        private PtyPort _pty;
        private volatile bool _stopped;
        private readonly int _maxWrite;
        #endregion

        #region [Ctor]
        public Meter(MeterOptions options)
        {
            if (options == null)
                throw new ArgumentNullException(nameof(options));
            if (options.Count < 1 || options.Count > 60000)
                throw new ArgumentException("Count must be 1..60000");
            if (options.End == default(DateTime))
                options.End = new DateTime(2026, 12, 1, 0, 0, 0);
            options.End = options.End.AddTicks(-(options.End.Ticks % TimeSpan.TicksPerMinute));
            _memory = new MeterMemory(options);
            _maxWrite = options.MaxWrite;
        }
        #endregion

        #region [Public Methods]
        /// <summary>Listens on 127.0.0.1; port 0 takes a free port. Returns the port.</summary>
        public int StartTcp(int port)
        {
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            var accept = new Thread(AcceptLoop) { IsBackground = true, Name = "Meter TCP accept" };
            accept.Start();
            return ((IPEndPoint)_listener.LocalEndpoint).Port;
        }

        /// <summary>Opens a pseudo-terminal that speaks Modbus RTU; returns the slave's path (e.g. /dev/pts/3).</summary>
        public string StartSerial()
        {
            _pty = new PtyPort(Process);
            return _pty.Start();
        }

        public void Dispose()
        {
            _stopped = true;
            try { _listener?.Stop(); } catch (Exception) { }
            lock (_clients)
            {
                foreach (TcpClient c in _clients)
                    try { c.Close(); } catch (Exception) { }
                _clients.Clear();
            }
            _pty?.Dispose();
        }
        #endregion

        #region [Modbus]
        /// <summary>Answers one request PDU (function code first) with the response PDU.</summary>
        internal byte[] Process(byte[] pdu)
        {
            byte fc = pdu[0];
            if (fc == 3 && pdu.Length >= 5)
            {
                int addr = pdu[1] << 8 | pdu[2], count = pdu[3] << 8 | pdu[4];
                if (count < 1 || count > 125)
                    return new byte[] { 0x83, 3 };
                ushort[] regs = _memory.Read(addr + 1, count);
                var resp = new byte[2 + count * 2];
                resp[0] = 3;
                resp[1] = (byte)(count * 2);
                for (int k = 0; k < count; k++)
                {
                    resp[2 + k * 2] = (byte)(regs[k] >> 8);
                    resp[3 + k * 2] = (byte)regs[k];
                }
                return resp;
            }
            if (fc == 16 && pdu.Length >= 6)
            {
                int addr = pdu[1] << 8 | pdu[2], count = pdu[3] << 8 | pdu[4], bytes = pdu[5];
                if (count < 1 || count > _maxWrite || bytes != count * 2 || pdu.Length < 6 + bytes)
                    return new byte[] { 0x90, 3 };
                var values = new ushort[count];
                for (int k = 0; k < count; k++)
                    values[k] = (ushort)(pdu[6 + k * 2] << 8 | pdu[7 + k * 2]);
                _memory.Write(addr + 1, values);
                return new byte[] { 16, pdu[1], pdu[2], pdu[3], pdu[4] };
            }
            return new byte[] { (byte)(fc | 0x80), 1 };
        }
        #endregion

        #region [TCP]
        private void AcceptLoop()
        {
            while (!_stopped)
            {
                TcpClient client;
                try
                {
                    client = _listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                lock (_clients)
                    _clients.Add(client);
                new Thread(() => Serve(client)) { IsBackground = true, Name = "Meter TCP client" }.Start();
            }
        }

        /// <summary>Modbus TCP: MBAP header (transaction, protocol, length, unit) then the PDU.</summary>
        private void Serve(TcpClient client)
        {
            try
            {
                client.NoDelay = true;
                NetworkStream stream = client.GetStream();
                var header = new byte[7];
                while (!_stopped && ReadExact(stream, header, 7))
                {
                    int length = header[4] << 8 | header[5];
                    if (length < 2 || length > 254)
                        break;
                    var pdu = new byte[length - 1];
                    if (!ReadExact(stream, pdu, pdu.Length))
                        break;
                    byte[] resp = Process(pdu);
                    var frame = new byte[7 + resp.Length];
                    frame[0] = header[0];
                    frame[1] = header[1];
                    frame[4] = (byte)((resp.Length + 1) >> 8);
                    frame[5] = (byte)(resp.Length + 1);
                    frame[6] = header[6];
                    resp.CopyTo(frame, 7);
                    stream.Write(frame, 0, frame.Length);
                }
            }
            catch (Exception)
            {
                // the client went away
            }
            finally
            {
                lock (_clients)
                    _clients.Remove(client);
                client.Close();
            }
        }

        private static bool ReadExact(NetworkStream stream, byte[] buf, int count)
        {
            int got = 0;
            while (got < count)
            {
                int n = stream.Read(buf, got, count - got);
                if (n <= 0)
                    return false;
                got += n;
            }
            return true;
        }
        #endregion
    }
}
