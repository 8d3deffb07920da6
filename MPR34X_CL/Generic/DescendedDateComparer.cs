using System;
using System.Collections.Generic;

namespace MPR34X_CL.Generic
{
    /// <summary>
    /// Orders dates newest first, so a record list keyed by END_TIME holds the newest record at
    /// index 0 and the oldest at the end (FindDiscreteGroups relies on this).
    /// </summary>
    public class DescendedDateComparer : IComparer<DateTime>
    {
        public int Compare(DateTime x, DateTime y)
        {
            return y.CompareTo(x);
        }
    }
}
