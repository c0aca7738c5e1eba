/*
 * Value type for one line of a hexagram: its position, whether it is broken, whether it is the
 * control line, and the span of subcycles it covers, which HexagramLinesCollection fills in.
 */
using IntelliProtectorService.attributes;

namespace HoMapLoMap {
    public struct HexagramLine {
        public int m_InitialSubcycle;
        public int m_FinalSubcycle;
        public int m_LineNumber;
        public bool m_IsBroken;
        public bool m_IsControl;

        /// <summary>
        /// Broken lines give 6 if they are the control line and 8 otherwise; unbroken lines give 9
        /// and 7.
        /// </summary>
        public int LineNumeral {
            get {
                int lineNumeral = 0;
                if ( m_IsBroken ) {
                    if ( m_IsControl ) {
                        lineNumeral = 6;
                    }
                    else {
                        lineNumeral = 8;
                    }
                }
                else {
                    if ( m_IsControl ) {
                        lineNumeral = 9;
                    }
                    else {
                        lineNumeral = 7;
                    }
                }
                return lineNumeral;
            }
        }

        /// <summary>
        /// Ignores the control flag: 6 for a broken line, 9 for an unbroken one.
        /// </summary>
        public int CasualLineNumeral {
            get {
                int lineNumeral = 0;
                if ( m_IsBroken ) {
                    lineNumeral = 6;
                }
                else {
                    lineNumeral = 9;
                }
                return lineNumeral;
            }
        }

        [Encrypt]
        public override string ToString() {
            return LineNumeral.ToString();
        }
    }
}
