/*
 * Holds up to six DailyCycleDate entries in the order they were added, plus the hexagram and
 * auspiciousness the creating code assigns to the group. Callers fill it through Add and read it
 * back by enumeration or the indexer. Begin and End give the dates of the first and last entries.
 */
using System.Collections;
using IntelliProtectorService.attributes;

namespace HoMapLoMap
{
    public class DailyCycle : IEnumerable
	{
        [Encrypt]
        public DailyCycle()
        {
            m_DailyCycleDates = new ArrayList();
        }
        [Encrypt]
        public IEnumerator GetEnumerator()
        {
            return m_DailyCycleDates.GetEnumerator();
        }
        public int Count
        {
            get
            {
                return m_DailyCycleDates.Count;
            }
        }
        [Encrypt]
        public void Add(DailyCycleDate dailyCycleDate)
        {
            // Refuses a seventh entry by throwing ArgumentException, so a cycle never holds more
            // than six dates; any generator filling it must close the cycle before that point.
            if(m_DailyCycleDates.Count == 6)
            {
                throw new System.ArgumentException("Maximum number of daily cycle dates exceeded");
            }
            m_DailyCycleDates.Add(dailyCycleDate);
        }

        public DailyCycleDate this [int index]
        {
            get
            {
                if(index < 0 || index >= m_DailyCycleDates.Count)
                {
                    throw new System.ArgumentException("Daily cycle date index is out of bounds");
                }
                return (DailyCycleDate)m_DailyCycleDates[index];
            }
        }

        /// <summary>
        /// Begin and End read the first and last entries as added, so they are the earliest and
        /// latest dates only when entries arrive in date order, as the daily-cycle generator adds
        /// them; on an empty cycle both throw.
        /// </summary>
        public System.DateTime Begin  
        { 
            get 
            {
                if(this.Count == 0)
                {
                    throw new System.Exception("There are no dates in daily cycle");
                }
                return ((DailyCycleDate)(m_DailyCycleDates[0])).m_DailyCycleDateTime;
            }
        }

        public System.DateTime End
        {
            get
            {
                if (this.Count == 0)
                {
                    throw new System.Exception("There are no dates in daily cycle");
                }
                return ((DailyCycleDate)(m_DailyCycleDates[this.Count - 1])).m_DailyCycleDateTime;
            }
        }


        /// <summary>
        /// These are public fields that the creator assigns directly; the constructor leaves them
        /// at their defaults.
        /// </summary>
        public Hexagram m_DailyCycleHexagram;
        public HoMapLoMapBase.Auspiciousness m_DailyCycleAuspiciousness;
        private System.Collections.ArrayList m_DailyCycleDates;

	}
}
