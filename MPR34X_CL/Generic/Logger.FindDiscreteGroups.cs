/*
 * Finds the time spans inside the requested range that the stored records of a log type do not
 * cover, and pushes each one as a Spans onto the groups stack. It treats the stored list as newest
 * first, and an empty list pushes nothing.
 */
using LogReaderNET;
using static MPR34X_CL.Common.Enums;
using System;
using MPR34X_CL.Common;

namespace MPR34X_CL.Generic
{
    public partial class Logger : IDeviceLogger, IDisposable
    {
        private void FindDiscreteGroups(QueuedLog log)
        {
            int index = Results[log.LogType].Values.Count;

            if (index > 0)
            {
                if (log.StartDate != ((dynamic)Results[log.LogType].Values[index - 1]).START_TIME)
                {
                    if (log.StartDate < ((dynamic)Results[log.LogType].Values[index - 1]).START_TIME)
                            groups.Push(new Spans(log.StartDate, ((dynamic)Results[log.LogType].Values[index - 1]).START_TIME));
                }

                // The walk goes from the oldest pair to the newest. For example, records
                // [10:00-11:00, 08:00-09:00] with a request of 07:00-12:00 push 07:00-08:00, then
                // 09:00-10:00, then 11:00-12:00.
                for (int i = index - 1; i > 0; i--)
                {
                    dynamic current = Results[log.LogType].Values[i];
                    dynamic last = Results[log.LogType].Values[i - 1];

                    if (current.END_TIME != last.START_TIME)
                        groups.Push(new Spans(current.END_TIME, last.START_TIME));
                }

                if (log.EndDate != ((dynamic)Results[log.LogType].Values[0]).END_TIME)
                {
                    if (((dynamic)Results[log.LogType].Values[0]).END_TIME < log.EndDate)
                        groups.Push(new Spans(((dynamic)Results[log.LogType].Values[0]).END_TIME, log.EndDate));
                }
            }
        }
    }
}
