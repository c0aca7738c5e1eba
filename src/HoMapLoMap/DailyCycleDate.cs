using System;

namespace HoMapLoMap
{
    /// <summary>
    /// One day of a daily cycle and the hexagram line it is tied to.
    /// </summary>
    public struct DailyCycleDate
    {
        public DateTime m_DailyCycleDateTime;
        public int m_DailyCycleHexagramLineNumber;
    }
}
