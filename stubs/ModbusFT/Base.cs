// Stand-in for the missing outside library ModbusFT: ModbusFT.Base, the per-meter Modbus master
// object the GALTETOR driver calls. It connects on the first request, opens a new link by itself
// after any error, and runs one request at a time (the queue thread and the caller share it).
using System;

namespace ModbusFT
{
    public class Base : IDisposable
    {
        /// <summary>Reply timeout in ms (0 = 1000 ms); read at every request.</summary>
        public ushort Timeout;
        /// <summary>Silence in ms kept between a reply and the next request; read at every request.</summary>
        public ushort Delay;

        private readonly object _sync = new object();
        private readonly Master _master;
        private readonly ushort _nad;
        private readonly ushort _setupError;
        private bool _isDisposed;

        public Base(ushort nad, string hostIP, ushort tcpPort)
        {
            _nad = nad;
            _master = new Master(false);
            _setupError = _master.SetTcpPort(tcpPort);
            if (_setupError == 0) _setupError = _master.ConfigureTcp(hostIP);
        }

        /// <summary>comPort N: device path from MODBUSFT_COM&lt;N&gt;, else /dev/ttyS&lt;N-1&gt;; parity 0 none, 1 odd, 2 even.</summary>
        public Base(ushort nad, int comPort, uint baudRate, ushort dataBits, ushort stopBit, ushort parity)
        {
            _nad = nad;
            _master = new Master(true);
            _setupError = _master.ConfigureSerial("Com" + comPort, baudRate, dataBits, stopBit, parity);
        }

        public ushort ReadMultipleRegisters(ushort startRef, ushort[] buf, ushort cnt)
        {
            return ReadMultipleRegisters(startRef, buf, cnt, 0);
        }

        /// <summary>
        /// retryCount: further attempts to open the link when it is down. The request itself is
        /// sent once at most.
        /// </summary>
        public ushort ReadMultipleRegisters(ushort startRef, ushort[] buf, ushort cnt, int retryCount)
        {
            lock (_sync)
            {
                ushort rc = Prepare(retryCount);
                return rc != 0 ? rc : _master.ReadMultipleRegisters(_nad, startRef, buf, cnt);
            }
        }

        public ushort WriteMultipleRegisters(ushort startRef, ushort[] values, int cnt)
        {
            lock (_sync)
            {
                ushort rc = Prepare(0);
                return rc != 0 ? rc : _master.WriteMultipleRegisters(_nad, startRef, values, cnt);
            }
        }

        private ushort Prepare(int retryCount)
        {
            if (_isDisposed) return (ushort)Modbus.ModBusErrors.IllegalState;
            if (_setupError != 0) return _setupError;
            _master.Timeout = Timeout;
            _master.PollDelay = Delay;
            ushort rc = _master.Open();
            for (int i = 0; rc != 0 && i < retryCount; i++) rc = _master.Open();
            return rc;
        }

        public void Dispose()
        {
            lock (_sync)
            {
                _isDisposed = true;
                _master.Dispose();
            }
        }
    }
}
