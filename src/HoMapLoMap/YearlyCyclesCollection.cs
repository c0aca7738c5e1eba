using System;
using System.Collections;
using IntelliProtectorService.attributes;

namespace HoMapLoMap
{
    public class YearlyCyclesCollection : HoMapLoMapBase, IEnumerable
    {
        public YearlyCyclesCollection() { }

        /// <summary>
        /// Uses the pre-heaven hexagram as natal and the later-heaven one as second, starting at
        /// astrological age 1 in the divination's year.
        /// </summary>
        [Encrypt]
        public YearlyCyclesCollection(UserData userData, HoMapLoMapDivination divinationResults)
        {
            m_UserData = userData;
            m_NatalHexagram = divinationResults.PreHeavenHexagram;
            m_SecondNatalHexagram = divinationResults.LaterHeavenHexagram;
            m_ChineseMonthOfBirth = divinationResults.ChineseMonth.ChineseMonthNumber;
            m_InitialAstrologicalYear = divinationResults.AstrologicalYear;
            m_InitialAstrologicalAge = 1;

            ProduceYearlyCycles();
        }
        /// <summary>
        /// Swaps the roles: the later-heaven hexagram becomes natal, so its control line and line
        /// types drive the cycles, and the pre-heaven one becomes second, used only for
        /// auspiciousness. The caller sets the starting year and age.
        /// </summary>
        [Encrypt]
        public YearlyCyclesCollection(UserData userData, HoMapLoMapDivination divinationResults, int initialAstrologicalYear, int initialAstrologicalAge)
        {
            m_UserData = userData;
            m_NatalHexagram = divinationResults.LaterHeavenHexagram;
            m_SecondNatalHexagram = divinationResults.PreHeavenHexagram; ;
            m_ChineseMonthOfBirth = divinationResults.ChineseMonth.ChineseMonthNumber;
            m_InitialAstrologicalYear = initialAstrologicalYear;
            m_InitialAstrologicalAge = initialAstrologicalAge;

            ProduceYearlyCycles();
        }
        [Encrypt]
        public IEnumerator GetEnumerator()
        {
            return m_YearlyCycles.GetEnumerator();
        }

        public YearlyCycle this [int index]
        {
            get
            {
                if (index < 0 || index >= m_YearlyCycles.Count)
                {
                    throw new System.ArgumentException("Yearly cycle index is out of bounds!");
                }

                return (YearlyCycle)m_YearlyCycles[index];
            }
        }

        public int Count
        {
            get
            {
                return m_YearlyCycles.Count;
            }
        }

        public int GetHexagramQuantity(int hexagramNumber)
        {
            // Numbers outside 1 to 64 throw ArgumentException rather than index the tally array.
            if (hexagramNumber > 64 || hexagramNumber < 1)
            {
                throw new ArgumentException("Invalid hexagram number passed in YearlyCyclesCollection::GetHexagramQuantity");
            }
            return m_HexagramQuantity[hexagramNumber - 1];
        }
        #region Private Members
        [Encrypt]
        private void ProduceYearlyCycles()
        {
            ///////////////////////////////////////////////////
            // Track the Lunar age and year
            int nextAstrologicalAge = m_InitialAstrologicalAge;
            int nextAstrologicalYear = m_InitialAstrologicalYear;

            m_YearlyCycles = new ArrayList();

            // First lines up
            for (int i = m_NatalHexagram.ControlLineNumber; i <= 6; i++)
            {
                m_YearlyCycles.AddRange(ProduceYearlyCyclesForHexagramLine(i, nextAstrologicalAge, nextAstrologicalYear));
                nextAstrologicalAge = ((YearlyCycle)m_YearlyCycles[m_YearlyCycles.Count - 1]).m_AstrologicalAge + 1;
                nextAstrologicalYear = ((YearlyCycle)m_YearlyCycles[m_YearlyCycles.Count - 1]).m_AstrologicalYear + 1;
            }

            // Last few lines at the beginning
            if (m_NatalHexagram.ControlLineNumber > 1)
            {
                for (int i = 1; i < m_NatalHexagram.ControlLineNumber; i++)
                {
                    m_YearlyCycles.AddRange(ProduceYearlyCyclesForHexagramLine(i, nextAstrologicalAge, nextAstrologicalYear));
                    nextAstrologicalAge = ((YearlyCycle)m_YearlyCycles[m_YearlyCycles.Count - 1]).m_AstrologicalAge + 1;
                    nextAstrologicalYear = ((YearlyCycle)m_YearlyCycles[m_YearlyCycles.Count - 1]).m_AstrologicalYear + 1;
                }
            }


            // Calculate for each hexagram the quantity
            m_HexagramQuantity = new int[64];
            // Tallies how many cycles carry each hexagram, indexed by HexagramNumber minus 1, so
            // every HexagramNumber must lie between 1 and 64.
            for (int i = 0; i < 64; i++)
            {
                m_HexagramQuantity[i] = 0;
            }

            foreach (YearlyCycle yearlyCycle in m_YearlyCycles)
            {
                m_HexagramQuantity[yearlyCycle.m_YearlyCycleHexagram.HexagramNumber - 1]++; ;
            }
        }

        /// <summary>
        /// Each call rebuilds the line list and starts its flips from the natal mask again, so a
        /// line's years do not inherit the previous line's changes. A broken line yields 6 years
        /// and a solid one 9; three of each give 45 years in all.
        /// </summary>
        [Encrypt]
        private ArrayList ProduceYearlyCyclesForHexagramLine(int natalHexagramLineNumber, int initialAstrologicalAge, int initialAstrologicalYear)
        {
            HexagramLinesCollection hexagramLines = new HexagramLinesCollection(m_NatalHexagram.HexagramBinaryMask, m_NatalHexagram.ControlLineNumber);
            HexagramLine hexagramLine = hexagramLines[natalHexagramLineNumber];

            ArrayList yearlyCycles = new ArrayList();
            int numberOfYearlyCycles = hexagramLine.m_IsBroken ? 6 : 9;
            int tempHexagramLineNumber = natalHexagramLineNumber;
            byte tempHexagramBinaryMask = m_NatalHexagram.HexagramBinaryMask;

            for (int i = 0; i < numberOfYearlyCycles; i++)
            {
                YearlyCycle yearlyCycle = new YearlyCycle();
                yearlyCycle.m_AstrologicalAge = initialAstrologicalAge + i;
                yearlyCycle.m_AstrologicalYear = initialAstrologicalYear + i;
                yearlyCycle.m_PositiveYear = IsPositiveYear(yearlyCycle.m_AstrologicalYear);
                GetAstrologicalYearBeginEnd(yearlyCycle.m_AstrologicalYear, m_UserData, ref yearlyCycle.m_AstrologicalYearBegin, ref yearlyCycle.m_AstrologicalYearEnd);

                // Line numbers wrap from 6 back to 1 before use, so a run of flips continues round
                // the hexagram.
                if (tempHexagramLineNumber > 6)
                {
                    tempHexagramLineNumber = 1;
                }

                if (hexagramLine.m_IsBroken)
                {
                    tempHexagramBinaryMask = InvertHexagramLine(tempHexagramBinaryMask, tempHexagramLineNumber);
                    yearlyCycle.m_YearlyCycleHexagram = new Hexagram(tempHexagramBinaryMask, tempHexagramLineNumber);

                    // Runs before the cycle is added to the list, so the stored entry carries the
                    // rating.
                    SetYearlyCycleAuspiciousness(ref yearlyCycle);
                    yearlyCycles.Add(yearlyCycle);

                    tempHexagramLineNumber++;
                }
                else
                {
                    // First solid year: the mask is flipped at this line only in a year that is
                    // not positive; the control line stays here and the counter does not advance.
                    if (i == 0)
                    {
                        if (!IsPositiveYear(yearlyCycle.m_AstrologicalYear))
                        {
                            tempHexagramBinaryMask = InvertHexagramLine(tempHexagramBinaryMask, tempHexagramLineNumber);
                        }
                        yearlyCycle.m_YearlyCycleHexagram = new Hexagram(tempHexagramBinaryMask, tempHexagramLineNumber);
                        
                        SetYearlyCycleAuspiciousness(ref yearlyCycle);
                        yearlyCycles.Add(yearlyCycle);
                    }
                    else if (i == 1 || i == 2)
                    {
                        yearlyCycle.m_YearlyCycleHexagram = InvertHexagramControlLineToItsCounterpart(new Hexagram(tempHexagramBinaryMask, tempHexagramLineNumber));
                        SetYearlyCycleAuspiciousness(ref yearlyCycle);
                        yearlyCycles.Add(yearlyCycle);
                        tempHexagramBinaryMask = yearlyCycle.m_YearlyCycleHexagram.HexagramBinaryMask;
                        tempHexagramLineNumber = yearlyCycle.m_YearlyCycleHexagram.ControlLineNumber;
                        if (i == 2)
                        {
                            tempHexagramLineNumber++;
                        }
                    }
                    else
                    {
                        tempHexagramBinaryMask = InvertHexagramLine(tempHexagramBinaryMask, tempHexagramLineNumber);
                        yearlyCycle.m_YearlyCycleHexagram = new Hexagram(tempHexagramBinaryMask, tempHexagramLineNumber);
                        SetYearlyCycleAuspiciousness(ref yearlyCycle);
                        yearlyCycles.Add(yearlyCycle);
                        tempHexagramLineNumber++;
                    }
                }
            }

            return yearlyCycles;
        }

        /// <summary>
        /// Starts at Neutral and applies the first matching test in a fixed order: opposite of
        /// either natal, then reverse of either, then either natal itself, then opposite-reverse of
        /// either. Unfavorable therefore wins whenever a mask matches several tests. The reverse
        /// and opposite-reverse tests are skipped for a natal hexagram whose reverse equals itself.
        /// </summary>
        [Encrypt]
        private void SetYearlyCycleAuspiciousness(ref YearlyCycle yearlyCycle)
        {
            yearlyCycle.m_YearlyCycleAuspiciousness = Auspiciousness.Neutral;

            if(yearlyCycle.m_YearlyCycleHexagram.HexagramBinaryMask == this.m_NatalHexagram.OppositeHexagram.HexagramBinaryMask
                || yearlyCycle.m_YearlyCycleHexagram.HexagramBinaryMask == this.m_SecondNatalHexagram.OppositeHexagram.HexagramBinaryMask)
            {
                yearlyCycle.m_YearlyCycleAuspiciousness = Auspiciousness.Unfavorable;
            }
            else if (this.m_NatalHexagram.ReverseHexagram.HexagramBinaryMask != this.m_NatalHexagram.HexagramBinaryMask 
                && yearlyCycle.m_YearlyCycleHexagram.HexagramBinaryMask == this.m_NatalHexagram.ReverseHexagram.HexagramBinaryMask)
            {
                yearlyCycle.m_YearlyCycleAuspiciousness = Auspiciousness.Unfavorable;
            }
            else if (this.m_SecondNatalHexagram.ReverseHexagram.HexagramBinaryMask != this.m_SecondNatalHexagram.HexagramBinaryMask
                && yearlyCycle.m_YearlyCycleHexagram.HexagramBinaryMask == this.m_SecondNatalHexagram.ReverseHexagram.HexagramBinaryMask)
            {
                yearlyCycle.m_YearlyCycleAuspiciousness = Auspiciousness.Unfavorable;
            }
            else if (yearlyCycle.m_YearlyCycleHexagram.HexagramBinaryMask == this.m_NatalHexagram.HexagramBinaryMask 
                || yearlyCycle.m_YearlyCycleHexagram.HexagramBinaryMask == this.m_SecondNatalHexagram.HexagramBinaryMask)
            {
                yearlyCycle.m_YearlyCycleAuspiciousness = Auspiciousness.Favorable;
            }
            else if (this.m_NatalHexagram.ReverseHexagram.HexagramBinaryMask != this.m_NatalHexagram.HexagramBinaryMask 
                && yearlyCycle.m_YearlyCycleHexagram.HexagramBinaryMask == this.m_NatalHexagram.OppositeReverseHexagram.HexagramBinaryMask)
            {
                yearlyCycle.m_YearlyCycleAuspiciousness = Auspiciousness.Favorable;
            }
            else if (this.m_SecondNatalHexagram.ReverseHexagram.HexagramBinaryMask != this.m_SecondNatalHexagram.HexagramBinaryMask
                && yearlyCycle.m_YearlyCycleHexagram.HexagramBinaryMask == this.m_SecondNatalHexagram.OppositeReverseHexagram.HexagramBinaryMask)
            {
                yearlyCycle.m_YearlyCycleAuspiciousness = Auspiciousness.Favorable;
            }

            return;

        }

        [Encrypt]
        private Hexagram InvertHexagramControlLineToItsCounterpart(Hexagram hexagram)
        {
            // 1,2,3 <-> 4,5,6
            int invertedControlLine = hexagram.ControlLineNumber;

            if (hexagram.ControlLineNumber <= 3)
                invertedControlLine += 3;
            else
                invertedControlLine -= 3;

            return new Hexagram(InvertHexagramLine(hexagram.HexagramBinaryMask, invertedControlLine), invertedControlLine);
        }

        /// <summary>
        /// Linear scan returning the first cycle with this year, or null when the year lies outside
        /// the collection; years rise by one per cycle, so at most one matches.
        /// </summary>
        [Encrypt]
        public Hexagram GetHexagramForAstrologicalYear(int astrologicalYear)
        {
            foreach (YearlyCycle yearlyCycle in m_YearlyCycles)
            {
                if (astrologicalYear == yearlyCycle.m_AstrologicalYear)
                {
                    return yearlyCycle.m_YearlyCycleHexagram;
                }
            }

            return null;
        }

        /// <summary>
        /// The same scan by age, returning null when the age is outside the collection.
        /// </summary>
        [Encrypt]
        public Hexagram GetHexagramForAstrologicalAge(int astrologicalAge)
        {
            foreach (YearlyCycle yearlyCycle in m_YearlyCycles)
            {
                if (astrologicalAge == yearlyCycle.m_AstrologicalAge)
                {
                    return yearlyCycle.m_YearlyCycleHexagram;
                }
            }
            return null;
        }

        /// <summary>
        /// Builds a ChineseCalendar for the user and takes winter solstices in the current time
        /// zone. In the southern hemisphere, year N runs from the solstice of N to that of N+1;
        /// otherwise it runs from the solstice of N-1 to that of N. Both results come back through
        /// the ref arguments.
        /// </summary>
        [Encrypt]
        public static void GetAstrologicalYearBeginEnd(int astrologicalYear, UserData userData, ref DateTime astrologicalYearBegin, ref DateTime astrologicalYearEnd)
        {
            ChineseCalendar chineseCalendar = new ChineseCalendar(userData);

            if (userData.LatitudeHemisphere == UserData.Latitude.Southern)
            {
                astrologicalYearBegin = chineseCalendar.GetWinterSolsticeForYearCurrentTimezone(astrologicalYear);
                astrologicalYearEnd = chineseCalendar.GetWinterSolsticeForYearCurrentTimezone(astrologicalYear + 1);
            }
            else
            {
                astrologicalYearBegin = chineseCalendar.GetWinterSolsticeForYearCurrentTimezone(astrologicalYear - 1);
                astrologicalYearEnd = chineseCalendar.GetWinterSolsticeForYearCurrentTimezone(astrologicalYear);
            }
        }

        #endregion


        #region Member Variables
        private UserData m_UserData;
        private int m_ChineseMonthOfBirth;
        private int m_InitialAstrologicalYear;
        private int m_InitialAstrologicalAge;
        private Hexagram m_NatalHexagram;
        private Hexagram m_SecondNatalHexagram;
        /// <summary>
        /// Filled once by ProduceYearlyCycles in age order; the lookups and the tally all read from
        /// it.
        /// </summary>
        private ArrayList m_YearlyCycles;
        private int[] m_HexagramQuantity;
        #endregion
    }
}
