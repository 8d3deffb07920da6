// Stand-in for the missing outside library ModbusFT: the Modbus master both ModbusFT.Modbus and
// ModbusFT.Base run on. Modbus TCP (MBAP header) and Modbus RTU (CRC-16) framing of function
// codes 03 (read holding registers) and 16 (write multiple registers). Register refs are 1-based
// (PDU address = ref - 1). Every call returns a code (0 = success, see Modbus.ModBusErrors) and
// never throws; a request is sent once and never repeated.
using System;
using System.Diagnostics;
using System.IO.Ports;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace ModbusFT
{
    internal sealed class Master : IDisposable
    {
        internal const int DefaultTimeout = 1000;   // ms, used when the timeout is 0 / unset

        private readonly object _sync = new object();
        private readonly bool _rtu;

        // Where to connect; kept so that the link can be opened again after an error.
        private string _host;
        private int _tcpPort = 502;
        private string _portName;
        private int _baudRate;
        private int _dataBits;
        private StopBits _stopBits;
        private Parity _parity;
        private bool _configured;

        private Socket _socket;
        private SerialPort _serial;
        private ushort _transactionId;
        private readonly Stopwatch _clock = Stopwatch.StartNew();
        private long _lastReplyMs;

        internal int Timeout;     // ms; 0 = DefaultTimeout
        internal int PollDelay;   // ms of silence kept between a reply and the next request

        internal Master(bool rtu)
        {
            _rtu = rtu;
        }

        internal bool IsRtu { get { return _rtu; } }

        private int TimeoutMs { get { return Timeout > 0 ? Timeout : DefaultTimeout; } }

        #region Settings

        internal ushort SetTcpPort(int port)
        {
            if (_rtu || port <= 0 || port > 65535) return (ushort)Modbus.ModBusErrors.IllegalArgument;
            lock (_sync) _tcpPort = port;
            return 0;
        }

        internal ushort ConfigureTcp(string host)
        {
            if (_rtu || string.IsNullOrWhiteSpace(host)) return (ushort)Modbus.ModBusErrors.IllegalArgument;
            lock (_sync)
            {
                _host = host.Trim();
                _configured = true;
            }
            return 0;
        }

        /// <summary>
        /// port: "Com&lt;N&gt;" maps to the path in environment variable MODBUSFT_COM&lt;N&gt;, else /dev/ttyS&lt;N-1&gt;;
        /// anything else is taken as a device path. Parity mapping chosen here: 0 none, 1 odd, 2 even.
        /// </summary>
        internal ushort ConfigureSerial(string port, uint baudRate, ushort dataBits, ushort stopBits, ushort parity)
        {
            if (!_rtu || string.IsNullOrWhiteSpace(port) || baudRate == 0 || baudRate > int.MaxValue
                || dataBits < 5 || dataBits > 8 || stopBits > 2 || parity > 2)
                return (ushort)Modbus.ModBusErrors.IllegalArgument;
            lock (_sync)
            {
                _portName = ComPath(port.Trim());
                _baudRate = (int)baudRate;
                _dataBits = dataBits;
                _stopBits = stopBits == 2 ? StopBits.Two : StopBits.One;
                _parity = parity == 1 ? Parity.Odd : parity == 2 ? Parity.Even : Parity.None;
                _configured = true;
            }
            return 0;
        }

        internal static string ComPath(string port)
        {
            int n;
            if (port.StartsWith("Com", StringComparison.OrdinalIgnoreCase)
                && int.TryParse(port.Substring(3), out n) && n > 0)
            {
                string path = Environment.GetEnvironmentVariable("MODBUSFT_COM" + n);
                return string.IsNullOrEmpty(path) ? "/dev/ttyS" + (n - 1) : path;
            }
            return port;
        }

        #endregion

        #region Link

        /// <summary>Opens the link if it is not open (or if the peer has closed it).</summary>
        internal ushort Open()
        {
            lock (_sync)
            {
                if (!_configured) return (ushort)Modbus.ModBusErrors.IllegalState;
                if (IsOpen()) return 0;
                Close();
                try
                {
                    if (_rtu)
                    {
                        var sp = new SerialPort(_portName, _baudRate, _parity, _dataBits, _stopBits);
                        sp.Handshake = Handshake.None;
                        sp.Open();
                        sp.DiscardInBuffer();
                        _serial = sp;
                    }
                    else
                    {
                        // A non-blocking connect waited on with Poll: no thread-pool thread is
                        // needed, since the drivers keep pool threads busy with their queues.
                        var s = new Socket(SocketType.Stream, ProtocolType.Tcp);
                        try
                        {
                            s.Blocking = false;
                            IPAddress[] addresses = Dns.GetHostAddresses(_host);
                            try { s.Connect(Array.Find(addresses, a => a.AddressFamily == AddressFamily.InterNetwork) ?? addresses[0], _tcpPort); }
                            catch (SocketException e) when (e.SocketErrorCode == SocketError.WouldBlock || e.SocketErrorCode == SocketError.InProgress) { }
                            if (!s.Poll(TimeoutMs * 1000, SelectMode.SelectWrite) || (int)s.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Error) != 0)
                            {
                                s.Dispose();
                                return (ushort)Modbus.ModBusErrors.ConnectTimeout;
                            }
                            s.Blocking = true;
                        }
                        catch
                        {
                            s.Dispose();
                            throw;
                        }
                        s.NoDelay = true;
                        _socket = s;
                    }
                    return 0;
                }
                catch (Exception)
                {
                    Close();
                    return (ushort)Modbus.ModBusErrors.OpenFailed;
                }
            }
        }

        private bool IsOpen()
        {
            if (_rtu) return _serial != null && _serial.IsOpen;
            if (_socket == null || !_socket.Connected) return false;
            try
            {
                // Readable with nothing to read = the peer has closed the connection.
                return !(_socket.Poll(0, SelectMode.SelectRead) && _socket.Available == 0);
            }
            catch (Exception)
            {
                return false;
            }
        }

        internal void Close()
        {
            lock (_sync)
            {
                try { _socket?.Dispose(); } catch (Exception) { }
                try { _serial?.Dispose(); } catch (Exception) { }
                _socket = null;
                _serial = null;
            }
        }

        /// <summary>Closes the link and forgets where to connect (the handle is closed).</summary>
        internal void Unconfigure()
        {
            lock (_sync)
            {
                Close();
                _configured = false;
            }
        }

        public void Dispose()
        {
            Unconfigure();
        }

        #endregion

        #region Requests

        internal ushort ReadMultipleRegisters(int slave, int startRef, ushort[] regs, int count)
        {
            if (slave < 0 || slave > 255 || startRef < 1 || startRef > 65536 || regs == null
                || count < 1 || count > 125 || regs.Length < count)
                return (ushort)Modbus.ModBusErrors.IllegalArgument;
            int addr = startRef - 1;
            byte[] pdu = { 0x03, (byte)(addr >> 8), (byte)addr, (byte)(count >> 8), (byte)count };
            byte[] reply;
            ushort rc = Transact((byte)slave, pdu, 2 + 2 * count, out reply);
            if (rc != 0) return rc;
            if (reply[1] != 2 * count) return (ushort)Modbus.ModBusErrors.InvalidReply;
            for (int i = 0; i < count; i++)
                regs[i] = (ushort)(reply[2 + 2 * i] << 8 | reply[3 + 2 * i]);
            return 0;
        }

        internal ushort WriteMultipleRegisters(int slave, int startRef, ushort[] regs, int count)
        {
            if (slave < 0 || slave > 255 || startRef < 1 || startRef > 65536 || regs == null
                || count < 1 || count > 123 || regs.Length < count)
                return (ushort)Modbus.ModBusErrors.IllegalArgument;
            int addr = startRef - 1;
            byte[] pdu = new byte[6 + 2 * count];
            pdu[0] = 0x10;
            pdu[1] = (byte)(addr >> 8); pdu[2] = (byte)addr;
            pdu[3] = (byte)(count >> 8); pdu[4] = (byte)count;
            pdu[5] = (byte)(2 * count);
            for (int i = 0; i < count; i++)
            {
                pdu[6 + 2 * i] = (byte)(regs[i] >> 8);
                pdu[7 + 2 * i] = (byte)regs[i];
            }
            byte[] reply;
            ushort rc = Transact((byte)slave, pdu, 5, out reply);
            if (rc != 0) return rc;
            for (int i = 1; i < 5; i++)
                if (reply[i] != pdu[i]) return (ushort)Modbus.ModBusErrors.InvalidReply;
            return 0;
        }

        /// <summary>
        /// Sends one request PDU and reads its reply PDU (function code first). replyLength is the
        /// length of a normal reply PDU. On a lost link, a bad frame or a timeout the link is closed,
        /// so that the next request starts on a fresh one.
        /// </summary>
        private ushort Transact(byte slave, byte[] pdu, int replyLength, out byte[] reply)
        {
            reply = null;
            lock (_sync)
            {
                ushort rc = Open();
                if (rc != 0) return rc;

                try
                {
                    long wait = _lastReplyMs + PollDelay - _clock.ElapsedMilliseconds;
                    if (PollDelay > 0 && wait > 0) Thread.Sleep((int)wait);
                    rc = _rtu ? TransactRtu(slave, pdu, replyLength, out reply)
                              : TransactTcp(slave, pdu, replyLength, out reply);
                }
                catch (Exception)
                {
                    rc = (ushort)Modbus.ModBusErrors.LinkError;
                }
                _lastReplyMs = _clock.ElapsedMilliseconds;

                if (rc == 0 && (reply[0] & 0x80) != 0)
                {
                    rc = (ushort)(Modbus.ModBusErrors.ExceptionBase + reply[1]);
                    reply = null;
                }
                else if (rc != 0)
                {
                    // TCP starts over on a new connection; a serial port stays open unless it
                    // failed, and stale bytes are dropped before the next request.
                    reply = null;
                    if (!_rtu || rc == (ushort)Modbus.ModBusErrors.LinkError) Close();
                }
                return rc;
            }
        }

        private ushort TransactTcp(byte slave, byte[] pdu, int replyLength, out byte[] reply)
        {
            reply = null;
            ushort tid = ++_transactionId;
            byte[] adu = new byte[7 + pdu.Length];
            adu[0] = (byte)(tid >> 8); adu[1] = (byte)tid;
            adu[4] = (byte)((pdu.Length + 1) >> 8); adu[5] = (byte)(pdu.Length + 1);
            adu[6] = slave;
            Buffer.BlockCopy(pdu, 0, adu, 7, pdu.Length);

            long deadline = _clock.ElapsedMilliseconds + TimeoutMs;
            _socket.Send(adu);

            byte[] header = new byte[7];
            while (true)
            {
                ushort rc = ReceiveTcp(header, 7, deadline);
                if (rc != 0) return rc;
                int len = header[4] << 8 | header[5];
                if (header[2] != 0 || header[3] != 0 || len < 2 || len > 254)
                    return (ushort)Modbus.ModBusErrors.InvalidFrame;
                byte[] body = new byte[len - 1];
                rc = ReceiveTcp(body, body.Length, deadline);
                if (rc != 0) return rc;
                if ((header[0] << 8 | header[1]) != tid) continue;   // a late reply to an earlier request
                if (header[6] != slave || (body[0] & 0x7F) != pdu[0])
                    return (ushort)Modbus.ModBusErrors.InvalidReply;
                if ((body[0] & 0x80) != 0 ? body.Length != 2 : body.Length != replyLength)
                    return (ushort)Modbus.ModBusErrors.InvalidFrame;
                reply = body;
                return 0;
            }
        }

        private ushort ReceiveTcp(byte[] buf, int count, long deadline)
        {
            int got = 0;
            while (got < count)
            {
                long left = deadline - _clock.ElapsedMilliseconds;
                if (left <= 0 || !_socket.Poll((int)Math.Min(left * 1000, int.MaxValue), SelectMode.SelectRead))
                    return (ushort)Modbus.ModBusErrors.ReplyTimeout;
                int n = _socket.Receive(buf, got, count - got, SocketFlags.None);
                if (n <= 0) return (ushort)Modbus.ModBusErrors.LinkError;   // closed by the peer
                got += n;
            }
            return 0;
        }

        private ushort TransactRtu(byte slave, byte[] pdu, int replyLength, out byte[] reply)
        {
            reply = null;
            byte[] adu = new byte[pdu.Length + 3];
            adu[0] = slave;
            Buffer.BlockCopy(pdu, 0, adu, 1, pdu.Length);
            ushort crc = Crc16(adu, adu.Length - 2);
            adu[adu.Length - 2] = (byte)crc; adu[adu.Length - 1] = (byte)(crc >> 8);

            _serial.DiscardInBuffer();
            long deadline = _clock.ElapsedMilliseconds + TimeoutMs;
            _serial.Write(adu, 0, adu.Length);

            // slave, function code, then the rest as the function code says; exact length, no more.
            byte[] frame = new byte[3 + replyLength + 2];
            ushort rc = ReceiveRtu(frame, 0, 2, deadline);
            if (rc != 0) return rc;
            int total;
            if ((frame[1] & 0x80) != 0) total = 5;
            else if (frame[1] == 0x03)
            {
                rc = ReceiveRtu(frame, 2, 1, deadline);
                if (rc != 0) return rc;
                total = 3 + frame[2] + 2;
                if (total > frame.Length) return (ushort)Modbus.ModBusErrors.InvalidFrame;
            }
            else total = 1 + replyLength + 2;
            int have = frame[1] == 0x03 ? 3 : 2;
            if (total > have)
            {
                rc = ReceiveRtu(frame, have, total - have, deadline);
                if (rc != 0) return rc;
            }
            ushort got = Crc16(frame, total - 2);
            if (frame[total - 2] != (byte)got || frame[total - 1] != (byte)(got >> 8))
                return (ushort)Modbus.ModBusErrors.ChecksumError;
            if (frame[0] != slave || (frame[1] & 0x7F) != pdu[0])
                return (ushort)Modbus.ModBusErrors.InvalidReply;
            if ((frame[1] & 0x80) == 0 && total != 1 + replyLength + 2)
                return (ushort)Modbus.ModBusErrors.InvalidFrame;
            reply = new byte[total - 3];
            Buffer.BlockCopy(frame, 1, reply, 0, reply.Length);
            return 0;
        }

        private ushort ReceiveRtu(byte[] buf, int offset, int count, long deadline)
        {
            while (count > 0)
            {
                long left = deadline - _clock.ElapsedMilliseconds;
                if (left <= 0) return (ushort)Modbus.ModBusErrors.ReplyTimeout;
                _serial.ReadTimeout = (int)left;
                int n;
                try
                {
                    n = _serial.Read(buf, offset, count);
                }
                catch (TimeoutException)
                {
                    return (ushort)Modbus.ModBusErrors.ReplyTimeout;
                }
                if (n <= 0) return (ushort)Modbus.ModBusErrors.LinkError;
                offset += n;
                count -= n;
            }
            return 0;
        }

        /// <summary>Modbus CRC-16 (polynomial 0xA001 reflected, initial 0xFFFF); sent low byte first.</summary>
        private static ushort Crc16(byte[] data, int length)
        {
            ushort crc = 0xFFFF;
            for (int i = 0; i < length; i++)
            {
                crc ^= data[i];
                for (int b = 0; b < 8; b++)
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
            }
            return crc;
        }

        #endregion
    }
}
