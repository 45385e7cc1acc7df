// Stand-in for the unavailable IntervalTreeLib library, written from this repo's callers.

namespace IntervalTreeLib
{
    /// <summary>
    /// How a point query treats the ends of the intervals.
    /// </summary>
    public enum StubMode
    {
        /// <summary>
        /// The interval in force at the point: those with Start &lt;= p &lt; End, else the latest
        /// one starting at or before p, else the earliest one. Never empty unless the tree is.
        /// </summary>
        Est,
        /// <summary>
        /// Every interval touching the point, both ends included: Start &lt;= p &lt;= End.
        /// </summary>
        All,
        /// <summary>
        /// Intervals running at the point, from their start up to but not including their end:
        /// Start &lt;= p &lt; End. Zero-length intervals never match.
        /// </summary>
        StartEnd,
        /// <summary>
        /// As StartEnd, and zero-length intervals lying on the point are included too.
        /// </summary>
        IncludeAll
    }
}
