/*
 * Checks the command line, runs a schema script against the SQLite database and an update check,
 * then builds a DeviceFactory.Device over TCP, over serial, or by name alone. It prints what the
 * meter reports about itself and estimates the record count for each enabled log type between
 * START and END. It then starts a log read and polls GetLogStatus every half second until every
 * log reports Stopped. Finally it prints each log's record count with the first and last record.
 * Exit code 0 means success, 1 means no meter answered, and 2 means bad usage.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using LogReaderNET;
using SQLiteDB;

// The host application's part: prepares the database, registers or opens a meter through DeviceFactory.Device,
// prints what the meter tells of itself, downloads its enabled logs for a range and prints what came back.
//   tcp    NAME NAD HOST PORT                            START END
//   serial NAME NAD COM BAUD DATABITS STOPBITS PARITY    START END
//   open   NAME                                          START END
internal static class Program
{
    private static int Main(string[] args)
    {
        // The mode word selects the exact argument count required. An unknown or missing mode
        // yields 0 through GetValueOrDefault, so the usage check rejects it; for example, "open X
        // a b" gives 4.
        int argc = new Dictionary<string, int> { { "tcp", 7 }, { "serial", 10 }, { "open", 4 } }.GetValueOrDefault(args.FirstOrDefault() ?? "");
        if (argc == 0 || args.Length != argc)
        {
            Console.Error.WriteLine("usage: tcp NAME NAD HOST PORT START END | serial NAME NAD COM BAUD DATABITS STOPBITS PARITY START END | open NAME START END");
            return 2;
        }
        // START and END are always the last two arguments, so argc - 2 and argc - 1 locate them in
        // every mode. Parsing uses the invariant culture and throws on text it cannot read.
        DateTime start = DateTime.Parse(args[argc - 2], CultureInfo.InvariantCulture);
        DateTime end = DateTime.Parse(args[argc - 1], CultureInfo.InvariantCulture);

        new SQLiteDatabase().ExecuteNonQuery(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Schema.sql")));
        new Updater().CheckUpdate();

        using (var device = args[0] == "tcp"
                   ? new DeviceFactory.Device(args[1], ushort.Parse(args[2]), args[3], ushort.Parse(args[4]))
                   : args[0] == "serial"
                       ? new DeviceFactory.Device(args[1], ushort.Parse(args[2]), ushort.Parse(args[3]), uint.Parse(args[4]),
                           ushort.Parse(args[5]), ushort.Parse(args[6]), ushort.Parse(args[7]))
                       : new DeviceFactory.Device(args[1]))
        {
            // A device with no info or an empty DeviceId counts as no meter answering.
            if (device.DeviceInfo == null || string.IsNullOrEmpty(device.DeviceInfo.DeviceId))
            {
                Console.Error.WriteLine("No meter answered as " + args[1]);
                return 1;
            }
            var model = device.DeviceInfo.Model;
            Console.WriteLine("Device: " + device.DeviceEntity);
            Console.WriteLine("DeviceInfo: " + device.DeviceInfo);
            Console.WriteLine("Model: " + model.BaseModel + " / " + model.ParentModel + " / " + model.Model);
            Console.WriteLine("NetworkSettings: " + device.NetworkSettings);
            device.RecordSettings.ForEach(q => Console.WriteLine("RecordSetting: " + q));
            device.GetReportTypes().ForEach(q => Console.WriteLine("ReportType: " + q.ResourceKey + " " + q.Tag + " enabled=" + q.IsEnabled));

            // Only enabled record settings are used, and this one list drives the estimates, the
            // read and the printout.
            var logTypes = device.RecordSettings.Where(q => q.IsEnable).Select(q => q.LogType).ToList();
            foreach (var logType in logTypes)
                Console.WriteLine("ApproximateRecords " + logType + ": " + device.ApproximateRecords(logType, start, end));

            device.ReadLog(logTypes, start, end);
            // Status is fetched again on each pass. An empty status dictionary makes Any false, so
            // the loop ends at once.
            for (var status = device.GetLogStatus(); status.Values.Any(q => q != Enums.LogStatus.Stopped); status = device.GetLogStatus())
            {
                Console.WriteLine("Status: " + string.Join(", ", status.Select(q => q.Key + "=" + q.Value)));
                Thread.Sleep(500);
            }

            foreach (var logType in logTypes)
            {
                var records = device.GetRecords(logType);
                Console.WriteLine(logType + ": " + records.Count + " records");
                // First and Last throw on an empty sequence, so they run only when records exist.
                if (records.Count > 0)
                {
                    Console.WriteLine("  first: " + records.First());
                    Console.WriteLine("  last:  " + records.Last());
                }
            }
        }
        return 0;
    }
}
