using System;

namespace HoMapLoMap
{
    /// <summary>
    /// One astrological year of a life chart and the hexagram that rules it.
    /// </summary>
    public struct YearlyCycle
    {
        public int m_AstrologicalAge;
        public int m_AstrologicalYear;
        public bool m_PositiveYear;
        public DateTime m_AstrologicalYearBegin;
        public DateTime m_AstrologicalYearEnd;
        public Hexagram m_YearlyCycleHexagram;
        public HoMapLoMapBase.Auspiciousness m_YearlyCycleAuspiciousness;
    }
}
