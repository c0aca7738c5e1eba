using System;
using System.Collections;
using IntelliProtectorService.attributes;

namespace HoMapLoMap {
    public class HexagramLinesCollection:HoMapLoMapBase, IEnumerable {
        private byte m_HexagramBinaryMask;
        private int m_ControlLineNumber;
        private int m_PreviousFinalSubcycle;

        [Encrypt]
        public HexagramLinesCollection(Hexagram hexagram) {
            m_HexagramBinaryMask = hexagram.HexagramBinaryMask;
            try {
                m_ControlLineNumber = hexagram.ControlLineNumber;
            }
            catch(Exception) {
                m_ControlLineNumber = 0;
            }
            m_PreviousFinalSubcycle = 0;
        }

        [Encrypt]
        public HexagramLinesCollection(Hexagram hexagram, int previousFinalSubcycle) {
            m_HexagramBinaryMask = hexagram.HexagramBinaryMask;
            try {
                m_ControlLineNumber = hexagram.ControlLineNumber;
            }
            catch(Exception) {
                m_ControlLineNumber = 0;
            }
            m_PreviousFinalSubcycle = previousFinalSubcycle;
        }

        [Encrypt]
        public HexagramLinesCollection(byte hexagramBinaryMask, int controlLineNumber) {
            m_HexagramBinaryMask = hexagramBinaryMask;
            m_ControlLineNumber = controlLineNumber;
            m_PreviousFinalSubcycle = 0;
        }

        [Encrypt]
        public HexagramLinesCollection(byte hexagramBinaryMask, int controlLineNumber, int previousFinalSubcycle) {
            m_HexagramBinaryMask = hexagramBinaryMask;
            m_ControlLineNumber = controlLineNumber;
            m_PreviousFinalSubcycle = previousFinalSubcycle;
        }

        /// <summary>
        /// Builds all six lines into a new list first, so the enumerator walks a snapshot of struct
        /// copies.
        /// </summary>
        [Encrypt]
        public IEnumerator GetEnumerator() {
            ArrayList list = new ArrayList();

            for ( int i = 1; i <= 6; i++ ) {
                list.Add(GetHexagramLine(i));
            }

            return list.GetEnumerator();
        }

        /// <summary>
        /// Lines from lower (1) to upper (6).
        /// </summary>
        public HexagramLine this[int hexagramLineNumber] {
            get {
                return GetHexagramLine(hexagramLineNumber);
            }
        }

        [Encrypt]
        private HexagramLine GetHexagramLine(int hexagramLineNumber) {
            // A clear bit n-1 means line n is broken. The subcycle walk restarts from the control
            // line on every call instead of reusing earlier lines.
            if ( ( hexagramLineNumber < 1 ) || ( hexagramLineNumber > 6 ) ) {
                throw new ArgumentException("Invalid hexagram line number.");
            }

            HexagramLine hline = new HexagramLine();

            hline.m_LineNumber = hexagramLineNumber;
            hline.m_IsControl = ( hexagramLineNumber == m_ControlLineNumber );
            hline.m_IsBroken = ( ( ( m_HexagramBinaryMask >> ( hexagramLineNumber - 1 ) ) & 1 ) == 0 );

            int mask = Convert.ToInt32(m_HexagramBinaryMask);
            hline.m_InitialSubcycle = m_PreviousFinalSubcycle;
            hline.m_FinalSubcycle = m_PreviousFinalSubcycle;

            // With no control line (0) the walk starts at line 1.
            if ( m_ControlLineNumber <= hexagramLineNumber ) {
                CalculateSubcycles(mask, Math.Max(m_ControlLineNumber, 1), hexagramLineNumber,
                    ref hline.m_InitialSubcycle, ref hline.m_FinalSubcycle);
            }
            else {
                CalculateSubcycles(mask, m_ControlLineNumber, 6,
                    ref hline.m_InitialSubcycle, ref hline.m_FinalSubcycle);
                CalculateSubcycles(mask, 1, hexagramLineNumber,
                    ref hline.m_InitialSubcycle, ref hline.m_FinalSubcycle);
            }

            return hline;
        }

        /// <summary>
        /// Advances both refs one line at a time, each range starting right after the previous
        /// final, so only the last line's range is left in them. If from is greater than to, the
        /// refs are left unchanged.
        /// </summary>
        [Encrypt]
        private void CalculateSubcycles(int hexagramMask, int fromHexagramLine, int toHexagramLine,
            ref int initialSubcycle, ref int finalSubcycle) {
            while ( fromHexagramLine <= toHexagramLine ) {
                if ( ( ( hexagramMask >> ( fromHexagramLine - 1 ) ) & 1 ) == 0 ) {
                    initialSubcycle = finalSubcycle + 1;
                    finalSubcycle = initialSubcycle + 5;
                }
                else {
                    initialSubcycle = finalSubcycle + 1;
                    finalSubcycle = initialSubcycle + 8;
                }

                ++fromHexagramLine;
            }
        }

        [Encrypt]
        public override string ToString() {
            string st = null;
            int i = 1;

            st = this[1].ToString();

            for ( i = 2; i <= 6; i++ ) {
                st += this[i].ToString();
            }

            return st;
        }

        /// <summary>
        /// Same order using CasualLineNumeral, so the same example gives "968898".
        /// </summary>
        [Encrypt]
        public string GetLineNumerals() {
            string st = null;
            int i = 1;

            st = this[1].CasualLineNumeral.ToString();

            for ( i = 2; i <= 6; i++ ) {
                st += this[i].CasualLineNumeral.ToString();
            }

            return st;
        }
    }
}
