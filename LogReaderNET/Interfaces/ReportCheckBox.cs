/*
 * Carries one report option as public fields: a resource key, an arbitrary tag object and three
 * boolean flags.
 */
using SQLiteDB;

namespace LogReaderNET.Interfaces
{
    public class ReportCheckBox
    {
        public string ResourceKey;
        public object Tag;
        public bool IsEnabled;
        public bool IsChecked;
        public bool IsHitTestVisible;

        public ReportCheckBox()
        {
        }
    }
}
