/*
 * Declares one operation that returns the report options a log reader offers.
 */
using System.Collections.Generic;
using LogReaderNET.Generic;

namespace LogReaderNET.Interfaces
{
    public interface ILogReader
    {
        List<ReportCheckBox> GetReportTypes();
	}
}
