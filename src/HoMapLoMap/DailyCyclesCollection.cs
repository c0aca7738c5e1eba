/*
 * Splits one astrological year, given as a YearlyCycle, into daily cycles: runs of consecutive
 * days, each day tied to one line of the run's hexagram. The constructor stores its inputs and
 * builds the whole list at once through ProduceDailyCycles. That method chains eight segments of
 * 72, 18, 72, 20, 72, 21, 72 and 18 days, each starting the day after the previous one ends and
 * each seeded with a hexagram derived from the yearly one. Inside a segment, a new hexagram is
 * derived every time the line counter completes a hexagram. Two segments resume the line count of
 * an earlier earth segment instead of starting afresh.
 */
using System.Collections;
using IntelliProtectorService.attributes;

namespace HoMapLoMap
{
	public class DailyCyclesCollection: HoMapLoMapBase, IEnumerable
	{
        [Encrypt]
        public DailyCyclesCollection(YearlyCycle yearlyCycle, int astrologicalYearOfBirth, UserData userData)
        {
            m_YearlyCycle = yearlyCycle;
            m_AstrologicalYearOfBirth = astrologicalYearOfBirth;
            m_UserData = userData;
            m_DailyCycles = ProduceDailyCycles();
        }

        [Encrypt]
        public IEnumerator GetEnumerator()
        {
            return m_DailyCycles.GetEnumerator();
        }
        public int Count
        {
            get
            {
                return m_DailyCycles.Count;
            }
        }
        public DailyCycle this [int index]
        {
            get
            {
                // Any index outside 0 to Count-1 throws ArgumentException, and on an empty list
                // every index does.
                if (this.Count == 0 || index < 0 || index >= this.Count)
                {
                    throw new System.ArgumentException("Daily cycle index is out of bounds");
                }
                return (DailyCycle)m_DailyCycles[index];
            }
        }

        /// <summary>
        /// Each member's value is its length in days, cast to int as the loop bound of the segment
        /// generators.
        /// </summary>
        private enum DailyCycleTypes
        {
            Earth18Days = 18,
            Earth20Days = 20,
            Earth21Days = 21,
            Standart72Days = 72
        }

        #region Private Members

        /// <summary>
        /// Starts the segment on the day after the final date of lastDailyCycle, so segments join
        /// with no gap or overlap; lastDailyCycle must not be empty or its indexer throws.
        /// </summary>
        [Encrypt]
        private System.Collections.ArrayList ProduceDailyCyclesForOneElement(Hexagram elementHexagram, DailyCycle lastDailyCycle, DailyCycleTypes totalCycleDays)
        {
            DailyCycleDate lastCycleDate = (DailyCycleDate)lastDailyCycle[lastDailyCycle.Count - 1];
            System.DateTime initialDate = lastCycleDate.m_DailyCycleDateTime.AddDays(1);

            return ProduceDailyCyclesForOneElement(elementHexagram, initialDate, totalCycleDays);
        }

        [Encrypt]
        private System.Collections.ArrayList ProduceDailyCyclesForOneElement(Hexagram elementHexagram, System.DateTime initialDate, DailyCycleTypes totalCycleDays)
        {
            System.Collections.ArrayList dailyCycles = new System.Collections.ArrayList();

            DailyCycle dailyCycle = new DailyCycle();
            dailyCycle.m_DailyCycleHexagram = elementHexagram;

            int hexagramLineCounter = 1;
            System.DateTime initialDay = initialDate;

            for (int i = 1; i <= (int)totalCycleDays; i++)
            {
                DailyCycleDate dailyCycleDate = new DailyCycleDate();
                dailyCycleDate.m_DailyCycleDateTime = initialDay;
                dailyCycleDate.m_DailyCycleHexagramLineNumber = hexagramLineCounter;
                dailyCycle.Add(dailyCycleDate);
                initialDay = initialDay.AddDays(1);
                // The test on i closes a short final cycle so that the segment's last days are
                // stored. A line count above six would trip DailyCycle's limit.
                if (hexagramLineCounter == NUMBER_OF_LINES_PER_HEXAGRAM || i == (int)totalCycleDays)
                {
                    dailyCycles.Add(dailyCycle);
                    MakeNewDailyCycle(ref dailyCycle, ref hexagramLineCounter);
                }
                else
                {
                    hexagramLineCounter++;
                }

            }

            return dailyCycles;
        }

        /// <summary>
        /// Resumes an earlier earth segment after a 72-day segment has intervened. Dates start the
        /// day after lastDailyCycle ends, while the hexagram and the line count carry on from
        /// dailyCycleToContinue. The remaining lines of that hexagram are therefore finished first,
        /// in a new DailyCycle object.
        /// </summary>
        [Encrypt]
        private System.Collections.ArrayList ContinueDailyCyclesForOneElement(DailyCycle dailyCycleToContinue, DailyCycle lastDailyCycle, DailyCycleTypes totalCycleDays)
        {
            System.Collections.ArrayList dailyCycles = new System.Collections.ArrayList();
            DailyCycle dailyCycle;
            int hexagramLineCounter;
            System.DateTime initialDay;

            DailyCycleDate lastCycleDate = (DailyCycleDate)lastDailyCycle[lastDailyCycle.Count - 1];
            System.DateTime dailyCycleContinueDate = lastCycleDate.m_DailyCycleDateTime.AddDays(1);

            dailyCycle = new DailyCycle();
            dailyCycle.m_DailyCycleHexagram = dailyCycleToContinue.m_DailyCycleHexagram;

            // The first new date takes the line after the continued cycle's last date.
            hexagramLineCounter = dailyCycleToContinue[dailyCycleToContinue.Count - 1].m_DailyCycleHexagramLineNumber + 1;

            initialDay = dailyCycleContinueDate;

            if (hexagramLineCounter > NUMBER_OF_LINES_PER_HEXAGRAM)
            {
                MakeNewDailyCycle(ref dailyCycle, ref hexagramLineCounter);
            }

            for (int i = 1; i <= (int)totalCycleDays; i++)
            {
                DailyCycleDate dailyCycleDate = new DailyCycleDate();
                dailyCycleDate.m_DailyCycleDateTime = initialDay;
                dailyCycleDate.m_DailyCycleHexagramLineNumber = hexagramLineCounter;
                dailyCycle.Add(dailyCycleDate);
                initialDay = initialDay.AddDays(1);

                if (hexagramLineCounter == NUMBER_OF_LINES_PER_HEXAGRAM || i == (int)totalCycleDays)
                {
                    dailyCycles.Add(dailyCycle);
                    MakeNewDailyCycle(ref dailyCycle, ref hexagramLineCounter);
                }
                else
                {
                    hexagramLineCounter++;
                }

            }

            return dailyCycles;
        }

        /// <summary>
        /// Replaces the caller's cycle with an empty one. Its hexagram comes from
        /// InvertHexagramLine on the current mask at the current control line, and its control line
        /// moves up by one, wrapping to 1 after NUMBER_OF_LINES_PER_HEXAGRAM. The line counter
        /// resets to 1, and both values are passed by ref so the calling loop continues with them.
        /// </summary>
        [Encrypt]
        private void MakeNewDailyCycle(ref DailyCycle dailyCycle, ref int hexagramLineCounter)
        {
            int nextHexagramControlLineNumber = dailyCycle.m_DailyCycleHexagram.ControlLineNumber + 1;
            if (nextHexagramControlLineNumber > NUMBER_OF_LINES_PER_HEXAGRAM)
            {
                nextHexagramControlLineNumber = 1;
            }
            Hexagram newHexagram = new Hexagram(
                InvertHexagramLine(dailyCycle.m_DailyCycleHexagram.HexagramBinaryMask, dailyCycle.m_DailyCycleHexagram.ControlLineNumber),
                nextHexagramControlLineNumber);
            dailyCycle = new DailyCycle();
            dailyCycle.m_DailyCycleHexagram = newHexagram;
            hexagramLineCounter = 1;
        }
       
        [Encrypt]
        private System.Collections.ArrayList ProduceDailyCycles()
        {
            System.Collections.ArrayList dailyCycles = new System.Collections.ArrayList();
            // The segment lengths 72+18+72+20+72+21+72+18 add up to 365 days. Every later segment
            // is anchored on the last cycle already in dailyCycles, so the order of these calls
            // fixes the dates.
            System.DateTime initialDate = DetermineInitialDate(m_YearlyCycle.m_AstrologicalYearBegin, m_UserData, m_AstrologicalYearOfBirth);

            // For each element, first go regular 72 days, and then a part of earth 20 (or 18) or 21 days
            System.Collections.ArrayList earthCycle72A = ProduceDailyCyclesForOneElement(m_YearlyCycle.m_YearlyCycleHexagram, initialDate, DailyCycleTypes.Standart72Days);
            dailyCycles.AddRange(earthCycle72A);

            System.Collections.ArrayList earthCycle18 = ProduceDailyCyclesForOneElement(m_YearlyCycle.m_YearlyCycleHexagram.InnerHexagram, (DailyCycle)dailyCycles[dailyCycles.Count - 1], DailyCycleTypes.Earth18Days);
            dailyCycles.AddRange(earthCycle18);

            System.Collections.ArrayList thunderCycle72 = ProduceDailyCyclesForOneElement(m_YearlyCycle.m_YearlyCycleHexagram.ReverseHexagram, (DailyCycle)dailyCycles[dailyCycles.Count - 1], DailyCycleTypes.Standart72Days);
            dailyCycles.AddRange(thunderCycle72);

            System.Collections.ArrayList earthCycle20A = ContinueDailyCyclesForOneElement((DailyCycle)earthCycle18[earthCycle18.Count - 1], (DailyCycle)dailyCycles[dailyCycles.Count - 1], DailyCycleTypes.Earth20Days);
            dailyCycles.AddRange(earthCycle20A);

            // Middle
            System.Collections.ArrayList earthCycle72B = ProduceDailyCyclesForOneElement(m_YearlyCycle.m_YearlyCycleHexagram.OppositeHexagram, (DailyCycle)dailyCycles[dailyCycles.Count - 1], DailyCycleTypes.Standart72Days);
            dailyCycles.AddRange(earthCycle72B);

            System.Collections.ArrayList earthCycle21 = ProduceDailyCyclesForOneElement(m_YearlyCycle.m_YearlyCycleHexagram.InnerOppositeHexagram, (DailyCycle)dailyCycles[dailyCycles.Count - 1], DailyCycleTypes.Earth21Days);
            dailyCycles.AddRange(earthCycle21);

            System.Collections.ArrayList thunderCycle72C = ProduceDailyCyclesForOneElement(m_YearlyCycle.m_YearlyCycleHexagram.OppositeReverseHexagram, (DailyCycle)dailyCycles[dailyCycles.Count - 1], DailyCycleTypes.Standart72Days);
            dailyCycles.AddRange(thunderCycle72C);

            // This continues the last hexagram of the 21-day earth segment for Earth18Days, the 18
            // days that complete the 365.
            System.Collections.ArrayList earthCycle21B = ContinueDailyCyclesForOneElement((DailyCycle)earthCycle21[earthCycle21.Count - 1], (DailyCycle)dailyCycles[dailyCycles.Count - 1], DailyCycleTypes.Earth18Days);
            dailyCycles.AddRange(earthCycle21B);

            return dailyCycles;
        }

        /// <summary>
        /// Starts from the solstice date and may move one day later, depending on the solstice hour
        /// (0 to 11 versus 12 and later), the user's sex and IsPositiveYear of the birth year; the
        /// two halves test opposite conditions. Example: a male born in a positive year stays on
        /// the solstice day when it falls at 10:00, but starts the next day when it falls at 14:00.
        /// A Sex value other than Male or Female never shifts the date.
        /// </summary>
        [Encrypt]
        private System.DateTime DetermineInitialDate(System.DateTime winterSoltice, UserData userData, int astrologicalYearOfBirth)
        {
            System.DateTime initialDate = winterSoltice;
            if (winterSoltice.Hour <= 11)
            {
                if ((userData.Sex == Gender.Male && !IsPositiveYear(astrologicalYearOfBirth)) ||
                    (userData.Sex == Gender.Female && IsPositiveYear(astrologicalYearOfBirth)))
                {
                    initialDate = initialDate.AddDays(1);
                }

            }
            else
            {
                if ((userData.Sex == Gender.Male && IsPositiveYear(astrologicalYearOfBirth)) ||
                    (userData.Sex == Gender.Female && !IsPositiveYear(astrologicalYearOfBirth)))
                {
                    initialDate = initialDate.AddDays(1);
                }
            }
            return initialDate;
        }
        #endregion

        #region Member Variables
        private YearlyCycle m_YearlyCycle;
        private int m_AstrologicalYearOfBirth;
        private UserData m_UserData;
        private System.Collections.ArrayList m_DailyCycles;
        #endregion 

    }
}
