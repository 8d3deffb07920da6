// Stand-in for the serial line (RS-485) of an MPR or a GALTETOR meter: a pseudo-terminal pair the
// stand-in meter opens itself (libc posix_openpt) and answers on with Modbus RTU frames. Clients
// open the slave path as their serial port (ModbusFT: MODBUSFT_COM<N>=<path>).
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace MeterStandIn
{
    internal sealed class PtyPort : IDisposable
    {
        #region [libc]
        private const int O_RDWR = 2, O_NOCTTY = 0x100, TCSANOW = 0, TCIFLUSH = 0;
        private const short POLLIN = 1;

        [StructLayout(LayoutKind.Sequential)]
        private struct PollFd { public int fd; public short events; public short revents; }

        [DllImport("libc", SetLastError = true)] private static extern int posix_openpt(int flags);
        [DllImport("libc", SetLastError = true)] private static extern int grantpt(int fd);
        [DllImport("libc", SetLastError = true)] private static extern int unlockpt(int fd);
        [DllImport("libc", SetLastError = true)] private static extern int ptsname_r(int fd, byte[] buf, UIntPtr len);
        [DllImport("libc", SetLastError = true)] private static extern int open([MarshalAs(UnmanagedType.LPStr)] string path, int flags);
        [DllImport("libc", SetLastError = true)] private static extern int close(int fd);
        [DllImport("libc", SetLastError = true)] private static extern IntPtr read(int fd, byte[] buf, UIntPtr count);
        [DllImport("libc", SetLastError = true)] private static extern IntPtr write(int fd, byte[] buf, UIntPtr count);
        [DllImport("libc", SetLastError = true)] private static extern int poll([In, Out] PollFd[] fds, UIntPtr nfds, int timeout);
        [DllImport("libc", SetLastError = true)] private static extern int tcgetattr(int fd, byte[] termios);
        [DllImport("libc", SetLastError = true)] private static extern int tcsetattr(int fd, int actions, byte[] termios);
        [DllImport("libc", SetLastError = true)] private static extern int tcflush(int fd, int queue);
        [DllImport("libc")] private static extern void cfmakeraw(byte[] termios);
        #endregion

        #region [Fields]
        private readonly Func<byte[], byte[]> _process;
        private int _master = -1, _slave = -1;
        private volatile bool _stopped;
        private Thread _thread;
        #endregion

        internal PtyPort(Func<byte[], byte[]> process)
        {
            _process = process;
        }

        /// <summary>Opens the pair, puts the slave in raw mode and starts serving. Returns the slave's path.</summary>
        internal string Start()
        {
            _master = posix_openpt(O_RDWR | O_NOCTTY);
            if (_master < 0 || grantpt(_master) != 0 || unlockpt(_master) != 0)
                throw new InvalidOperationException("posix_openpt failed, errno " + Marshal.GetLastWin32Error());
            var name = new byte[256];
            if (ptsname_r(_master, name, (UIntPtr)name.Length) != 0)
                throw new InvalidOperationException("ptsname_r failed, errno " + Marshal.GetLastWin32Error());
            string path = System.Text.Encoding.ASCII.GetString(name, 0, Array.IndexOf(name, (byte)0));

            // The meter keeps the slave open too: the master then never reads EIO between clients, and
            // raw mode (no echo, no line editing) stays set for clients that leave the line as it is.
            _slave = open(path, O_RDWR | O_NOCTTY);
            if (_slave < 0)
                throw new InvalidOperationException("open " + path + " failed, errno " + Marshal.GetLastWin32Error());
            var termios = new byte[256];
            if (tcgetattr(_slave, termios) == 0)
            {
                cfmakeraw(termios);
                tcsetattr(_slave, TCSANOW, termios);
            }

            _thread = new Thread(Serve) { IsBackground = true, Name = "Meter RTU" };
            _thread.Start();
            return path;
        }

        public void Dispose()
        {
            _stopped = true;
            _thread?.Join(2000);
            if (_slave >= 0) close(_slave);
            if (_master >= 0) close(_master);
            _slave = _master = -1;
        }

        #region [RTU]
        /// <summary>
        /// Reads frames by exact length: FC03 request 8 bytes, FC16 7 + 2n + 2. A bad CRC, a stalled
        /// frame or another function drops what is pending.
        /// </summary>
        private void Serve()
        {
            var frame = new byte[260];
            while (!_stopped)
            {
                if (!ReadBytes(frame, 0, 2, 200))
                    continue;
                int length;
                if (frame[1] == 3)
                    length = 8;
                else if (frame[1] == 16)
                {
                    if (!ReadBytes(frame, 2, 5, 500)) { Drain(); continue; }
                    length = 7 + frame[6] + 2;
                    if (length > frame.Length) { Drain(); continue; }
                }
                else
                {
                    Drain();
                    continue;
                }
                int have = frame[1] == 3 ? 2 : 7;
                if (!ReadBytes(frame, have, length - have, 500) || Crc(frame, length - 2) != (frame[length - 2] | frame[length - 1] << 8))
                {
                    Drain();
                    continue;
                }

                var pdu = new byte[length - 3];
                Array.Copy(frame, 1, pdu, 0, pdu.Length);
                byte[] resp = _process(pdu);
                var reply = new byte[resp.Length + 3];
                reply[0] = frame[0];
                resp.CopyTo(reply, 1);
                int crc = Crc(reply, reply.Length - 2);
                reply[reply.Length - 2] = (byte)crc;
                reply[reply.Length - 1] = (byte)(crc >> 8);
                // An answer a former client left unread would come before this one: drop it.
                tcflush(_slave, TCIFLUSH);
                write(_master, reply, (UIntPtr)reply.Length);
            }
        }

        /// <summary>Fills buf[offset..offset+count); false when nothing more came within the timeout.</summary>
        private bool ReadBytes(byte[] buf, int offset, int count, int timeoutMs)
        {
            var fds = new PollFd[1];
            var one = new byte[count];
            while (count > 0 && !_stopped)
            {
                fds[0] = new PollFd { fd = _master, events = POLLIN };
                int r = poll(fds, (UIntPtr)1, timeoutMs);
                if (r <= 0)
                    return false;
                long n = (long)read(_master, one, (UIntPtr)count);
                if (n <= 0)
                {
                    Thread.Sleep(50);
                    return false;
                }
                Array.Copy(one, 0, buf, offset, n);
                offset += (int)n;
                count -= (int)n;
            }
            return count == 0;
        }

        private void Drain()
        {
            var junk = new byte[256];
            while (!_stopped && ReadBytes(junk, 0, 1, 50)) { }
        }

        private static int Crc(byte[] data, int length)
        {
            int crc = 0xFFFF;
            for (int i = 0; i < length; i++)
            {
                crc ^= data[i];
                for (int b = 0; b < 8; b++)
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xA001 : crc >> 1;
            }
            return crc;
        }
        #endregion
    }
}
