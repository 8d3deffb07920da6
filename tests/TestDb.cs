using System;
using System.IO;
using SQLiteDB;
using Xunit;

// Every test shares one database location (the ProgramFiles(x86) variable), so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LogReader.Tests
{
    /// <summary>A database file of the test's own, made from the shipped schema; optionally brought to v1.1.</summary>
    public sealed class TestDb : IDisposable
    {
        public readonly string Folder;

        public TestDb(bool update = true)
        {
            Folder = Path.Combine(Path.GetTempPath(), "lr-" + Guid.NewGuid().ToString("N")) + "/";
            Directory.CreateDirectory(Folder);
            Environment.SetEnvironmentVariable("ProgramFiles(x86)", Folder);
            new SQLiteDatabase().ExecuteNonQuery(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Schema.sql")));
            if (update)
                new Updater().CheckUpdate();
        }

        public void Dispose()
        {
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }
    }
}
