// Stand-in meter program (stands in for an MPR or a GALTETOR electricity meter; not a meter's
// firmware). Command line:
//   dotnet run --project stubs/Meter -- --family MPR|GALTETOR [--port 5020] [--serial]
//       [--count 96] [--period 15] [--end 2026-12-01T00:00] [--serial-number N] [--software-version 1.5.0]
// Prints the TCP endpoint (and the pty path with --serial); serves until stdin closes or Ctrl+C.
using System;
using System.Globalization;
using System.Threading;

namespace MeterStandIn
{
    /// <summary>
    /// Parses the command line into MeterOptions; any parsing error, including a flag given without
    /// its value, prints the message and the usage and returns 2. It then runs the meter until a
    /// ManualResetEventSlim is set, either by Ctrl+C or by the thread that reads stdin. Ctrl+C is
    /// cancelled, so the using block still disposes the meter before returning 0.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            var options = new MeterOptions();
            int port = 5020;
            bool serial = false, familySet = false;
            try
            {
                for (int i = 0; i < args.Length; i++)
                {
                    switch (args[i])
                    {
                        case "--family":
                            options.Family = (Family)Enum.Parse(typeof(Family), args[++i], true);
                            familySet = true;
                            break;
                        case "--port": port = int.Parse(args[++i]); break;
                        case "--serial": serial = true; break;
                        case "--count": options.Count = int.Parse(args[++i]); break;
                        case "--period": options.PeriodMinutes = int.Parse(args[++i]); break;
                        case "--end":
                            options.End = DateTime.ParseExact(args[++i], new[] { "yyyy-MM-dd'T'HH:mm", "yyyy-MM-dd'T'HH:mm:ss", "yyyy-MM-dd" },
                                                              CultureInfo.InvariantCulture, DateTimeStyles.None);
                            break;
                        case "--serial-number": options.SerialNumber = uint.Parse(args[++i]); break;
                        case "--software-version": options.SoftwareVersion = args[++i]; break;
                        default: throw new ArgumentException("unknown argument " + args[i]);
                    }
                }
                if (!familySet)
                    throw new ArgumentException("--family MPR|GALTETOR is required");
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                Console.Error.WriteLine("usage: Meter --family MPR|GALTETOR [--port 5020] [--serial] [--count 96] [--period 15] " +
                                        "[--end 2026-12-01T00:00] [--serial-number N] [--software-version x.y.z]");
                return 2;
            }

            using (var meter = new Meter(options))
            {
                int tcpPort = meter.StartTcp(port);
                Console.WriteLine($"Stand-in meter {options.Family}, serial number {options.SerialNumber}: {options.Count} records " +
                                  $"every {options.PeriodMinutes} min, newest ends {options.End:yyyy-MM-dd HH:mm} (local)");
                Console.WriteLine($"TCP 127.0.0.1:{tcpPort}");
                if (serial)
                    Console.WriteLine($"Serial {meter.StartSerial()}");
                Console.Out.Flush();

                var done = new ManualResetEventSlim();
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; done.Set(); };
                new Thread(() =>
                {
                    try { while (Console.In.ReadLine() != null) { } } catch (Exception) { }
                    done.Set();
                }) { IsBackground = true }.Start();
                done.Wait();
            }
            return 0;
        }
    }
}
