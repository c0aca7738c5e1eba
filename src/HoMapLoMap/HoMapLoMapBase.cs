/*
 * Shared base for the hexagram classes. It holds enums for polarity, sex, half-year,
 * auspiciousness, hour group and two trigram numberings, plus fixed limits. It also provides small
 * helpers for year parity, leap years, flipping one line of a six-bit mask, and a per-hexagram
 * month table.
 */
using System;
using IntelliProtectorService.attributes;

namespace HoMapLoMap {
    [Encrypt]
    public class HoMapLoMapBase {
        public enum Polarity {
            Negative = 0,
            Positive = 1
        }

        public enum Gender {
            Female = 0,
            Male = 1
        }

        public enum HalfYear {
            AfterWinterBeforeSummerSolstice = 0,
            AfterSummerBeforeWinterSolstice = 1
        }

        public enum Auspiciousness {
            Favorable = 0,
            Unfavorable = 1,
            Neutral = 2,
            VeryFavorable = 3,
            VeryUnfavorable = 4
        }

        public enum Hours {
            Yin = 0,
            Yang = 1
        }

        /// <summary>
        /// Numbers the trigrams 1–8 with Unknown as 0; these values differ from BinaryTrigram's, so
        /// a cast between the two enums does not keep the trigram.
        /// </summary>
        public enum Trigram {
            Unknown = 0,
            Chien = 1,
            Chen = 2,
            Kan = 3,
            Ken = 4,
            Kun = 5,
            Sun = 6,
            Li = 7,
            Tui = 8
        }

        /// <summary>
        /// Each value is a trigram's three-bit line pattern with bit 0 as its lowest line, as
        /// Hexagram.UpperTrigram and LowerTrigram cast it; Unknown (-1) cannot result from such a
        /// cast.
        /// </summary>
        public enum BinaryTrigram {
            Unknown = -1,
            Chien = 7,
            Chen = 1,
            Kan = 2,
            Ken = 4,
            Kun = 0,
            Sun = 6,
            Li = 5,
            Tui = 3
        }

        public enum YearlySubcycle {
            LowerSubcycle = 0,
            MiddleSubcycle = 1,
            UpperSubcycle = 2
        }

        public const int m_DailyCycleLength = 6;
        public const int NUMBER_OF_LINES_PER_HEXAGRAM = m_DailyCycleLength;
        public const int m_MinimumHsiaCalendarYear = 1931;
        public const int m_MaximumHsiaCalendarYear = 2030;


        /// <summary>
        /// True for even years such as 1984, false for odd ones.
        /// </summary>
        [Encrypt]
        public bool IsPositiveYear(int year) {
            if ( ( year % 2 ) == 0 ) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Gregorian rule: 1900 is not a leap year, while 1996 and 2000 are.
        /// </summary>
        [Encrypt]
        public bool IsLeapYear(int year) {
            if ( ( ( ( year % 4 ) == 0 ) && ( ( year % 100 ) != 0 ) ) || ( ( year % 400 ) == 0 ) ) {
                return true;
            }
            return false;
        }

        [Encrypt]
        protected byte InvertHexagramLine(byte hexagramBinaryMask,
            int lineNumber) {
            uint mask = Convert.ToUInt32(hexagramBinaryMask);
            uint lineMask = ( (uint)1 ) << ( lineNumber - 1 );

            if ( ( ( mask >> ( lineNumber - 1 ) ) & 1 ) == 0 ) {
                mask |= lineMask;
            }
            else {
                mask &= ( ~lineMask ) & 0x3f;
            }

            return Convert.ToByte(mask);
        }

        // ONLY IN RESPECT TO THE SERIES OF 64 HEXAGRAM AND THE FIXED ARRAY OF 64 LINES.
        [Encrypt]
        protected int[] GetMostAuspiciousMonthsOfBirth(int hexagramNumber) {
            // Indexed by hexagram number - 1, so numbers outside 1–64 throw
            // IndexOutOfRangeException. Entry 30 is the only one holding three months ({4, 5, 6});
            // every other entry holds one, and the table is rebuilt on each call.
            int[][] mostAuspiciousMonthsOfBirth = {
                new int[] { 4 }, new int[] { 10 }, new int[] { 6 }, new int[] { 8 }, new int[] { 8 }, new int[] { 2 },
                new int[] { 7 }, new int[] { 7 }, new int[] { 11 }, new int[] { 3 }, new int[] { 1 }, new int[] { 7 },
                new int[] { 1 }, new int[] { 1 }, new int[] { 9 }, new int[] { 5 }, new int[] { 7 }, new int[] { 1 },
                new int[] { 12 }, new int[] { 8 }, new int[] { 9 }, new int[] { 11 }, new int[] { 9 }, new int[] { 11 },
                new int[] { 2 }, new int[] { 12 }, new int[] { 8 }, new int[] { 2 }, new int[] { 10 }, new int[] { 4, 5, 6 },
                new int[] { 1 }, new int[] { 1 }, new int[] { 6 }, new int[] { 2 }, new int[] { 2 }, new int[] { 8 },
                new int[] { 6 }, new int[] { 2 }, new int[] { 8 }, new int[] { 12 }, new int[] { 7 }, new int[] { 7 },
                new int[] { 3 }, new int[] { 5 }, new int[] { 6 }, new int[] { 8 }, new int[] { 5 }, new int[] { 3 },
                new int[] { 2 }, new int[] { 12 }, new int[] { 10 }, new int[] { 4 }, new int[] { 1 }, new int[] { 7 },
                new int[] { 9 }, new int[] { 5 }, new int[] { 4 }, new int[] { 10 }, new int[] { 3 }, new int[] { 11 },
                new int[] { 8 }, new int[] { 2 }, new int[] { 1 }, new int[] { 7 }
            };
            return mostAuspiciousMonthsOfBirth[hexagramNumber - 1];
        }


    }
}
