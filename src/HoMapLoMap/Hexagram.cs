using System;
using IntelliProtectorService.attributes;

namespace HoMapLoMap {
    public class Hexagram : HoMapLoMapBase {
        /// <summary>
        /// 1-based position in the GetAllHexagramsBinaryMasks table; every constructor sets it
        /// together with m_HexagramBinaryMask so the two always agree.
        /// </summary>
        private int m_HexagramNumber;
        /// <summary>
        /// Six-bit line pattern: bit n-1 holds line n, and a set bit counts as a yang line.
        /// </summary>
        private byte m_HexagramBinaryMask;
        private int m_ControlLineNumber;

        /// <summary>
        /// Rejects numbers outside 1–64 before the table lookup, which reads entry number - 1; for
        /// example, 3 reads entry 2 and gets mask 17.
        /// </summary>
        [Encrypt]
        public Hexagram(int number) {
            if ( ( number < 1 ) || ( number > 64 ) ) {
                throw new ArgumentException("Invalid hexagram number");
            }
            m_HexagramNumber = number;
            m_HexagramBinaryMask = GetHexagramBinaryMask(number);
            m_ControlLineNumber = 0;
        }

        /// <summary>
        /// Same range check as the one-argument form, but controlLineNumber is stored without a
        /// check, so passing 0 leaves the control line unset.
        /// </summary>
        [Encrypt]
        public Hexagram(int number, int controlLineNumber) {
            if ( ( number < 1 ) || ( number > 64 ) ) {
                throw new ArgumentException("Invalid hexagram number");
            }
            m_HexagramNumber = number;
            m_HexagramBinaryMask = GetHexagramBinaryMask(number);
            m_ControlLineNumber = controlLineNumber;
        }

        /// <summary>
        /// The mask is looked up in the table, where each value 0–63 appears exactly once, so any
        /// byte above 63 throws ArgumentException.
        /// </summary>
        [Encrypt]
        public Hexagram(byte binaryMask) {
            m_HexagramBinaryMask = binaryMask;
            m_HexagramNumber = GetHexagramNumber(binaryMask);
            m_ControlLineNumber = 0;
        }

        /// <summary>
        /// The derived-hexagram members use this form and pass their control line straight through,
        /// including 0.
        /// </summary>
        [Encrypt]
        public Hexagram(byte binaryMask, int controlLineNumber) {
            m_HexagramBinaryMask = binaryMask;
            m_HexagramNumber = GetHexagramNumber(binaryMask);
            m_ControlLineNumber = controlLineNumber;
        }

        public int HexagramNumber {
            get {
                return m_HexagramNumber;
            }
        }

        public byte HexagramBinaryMask {
            get {
                return m_HexagramBinaryMask;
            }
        }

        /// <summary>
        /// Reading while the line is unset (0) throws; writing accepts only 1–6.
        /// </summary>
        [Encrypt]
        public int ControlLineNumber {
            get {
                if ( m_ControlLineNumber == 0 ) {
                    throw new Exception("You must set the control line first!");
                }
                return m_ControlLineNumber;
            }
            set {
                if ( ( value <= 0 ) || ( value > 6 ) ) {
                    throw new ArgumentException("Invalid control line number!");
                }
                m_ControlLineNumber = value;
            }
        }

        [Encrypt]
        public BinaryTrigram UpperTrigram {
            get {
                return ( (BinaryTrigram)( Convert.ToUInt32(m_HexagramBinaryMask) >> 3 ) );
            }
        }

        [Encrypt]
        public BinaryTrigram LowerTrigram {
            get {
                return ( (BinaryTrigram)( Convert.ToUInt32(m_HexagramBinaryMask) & 7 ) );
            }
        }

        [Encrypt]
        public int DetermineControlLine(byte hexagramBinaryMask,
            char hourlyHoraryBranch,
            HalfYear halfYearOfBirth,
            Gender sex) {
            // Throws for any letter outside a–l, so the '\0' placeholders in the tables can never
            // match in the search below.
            Hours hours = IsYinYangHours(hourlyHoraryBranch);
            int yangs = GetNumberOfYangLines(hexagramBinaryMask);
            string[] mask = null;

            // Zero and six yang lines ignore the hour group and order the table by half-year and
            // sex instead.
            switch ( yangs ) {
                case 0:
                    mask = ZeroYangLines(halfYearOfBirth, sex);
                    break;
                case 1:
                    if ( hours == Hours.Yang ) {
                        mask = OneLineYangHours(hexagramBinaryMask);
                    }
                    else {
                        mask = OneLineYinHours(hexagramBinaryMask);
                    }
                    break;
                case 2:
                    if ( hours == Hours.Yang ) {
                        mask = TwoLinesYangHours(hexagramBinaryMask);
                    }
                    else {
                        mask = TwoLinesYinHours(hexagramBinaryMask);
                    }
                    break;
                case 3:
                    if ( hours == Hours.Yang ) {
                        mask = ThreeLinesYangHours(hexagramBinaryMask);
                    }
                    else {
                        mask = ThreeLinesYinHours(hexagramBinaryMask);
                    }
                    break;
                case 4:
                    if ( hours == Hours.Yang ) {
                        mask = FourLinesYangHours(hexagramBinaryMask);
                    }
                    else {
                        mask = FourLinesYinHours(hexagramBinaryMask);
                    }
                    break;
                case 5:
                    if ( hours == Hours.Yang ) {
                        mask = FiveLinesYangHours(hexagramBinaryMask);
                    }
                    else {
                        mask = FiveLinesYinHours(hexagramBinaryMask);
                    }
                    break;
                case 6:
                    mask = SixYangLines(halfYearOfBirth, sex);
                    break;
                default:
                    throw new NotSupportedException();
            }

            // Counts the entries passed before the first match; adding 1 turns that count into a
            // line number.
            int index = 0;
            foreach ( string st in mask ) {
                if ( st.IndexOf(hourlyHoraryBranch) >= 0 ) {
                    break;
                }
                index++;
            }

            return index + 1;
        }

        /// <summary>
        /// Entry n-1 holds the mask of hexagram n, and a fresh array is built on each call.
        /// </summary>
        [Encrypt]
        private byte[] GetAllHexagramsBinaryMasks() {
            byte[] masks = {
                63, 0, 17, 34, 23, 58, 2, 16, 55, 59,
                7, 56, 61, 47, 4, 8, 25, 38, 3, 48,
                41, 37, 32, 1, 57, 39, 33, 30, 18, 45,
                28, 14, 60, 15, 40, 5, 53, 43, 20, 10,
                35, 49, 31, 62, 24, 6, 26, 22, 29, 46,
                9, 36, 52, 11, 13, 44, 54, 27, 50, 19,
                51, 12, 21, 42
            };
            return masks;
        }

        /// <summary>
        /// No range check here; the number constructors validate 1–64 before calling.
        /// </summary>
        [Encrypt]
        private byte GetHexagramBinaryMask(int hexagramNumber) {
            return GetAllHexagramsBinaryMasks()[hexagramNumber - 1];
        }

        /// <summary>
        /// Linear search of the 64 entries; the 1-based index of the match is the hexagram number.
        /// </summary>
        [Encrypt]
        private int GetHexagramNumber(byte hexagramBinaryMask) {
            byte[] array = GetAllHexagramsBinaryMasks();
            for ( int i = 0; i < array.GetLength(0); i++ ) {
                if ( array[i] == hexagramBinaryMask ) {
                    return ( i + 1 );
                }
            }
            throw new ArgumentException("Invalid hexagram binary mask.");
        }

        /// <summary>
        /// Counts set bits in the low six positions only, e.g. 17 gives 2; bits 6 and 7 are shifted
        /// past unread.
        /// </summary>
        [Encrypt]
        private int GetNumberOfYangLines(byte hexagramBinaryMask) {
            int i = 0, n = Convert.ToInt32(hexagramBinaryMask);

            for ( int j = 0; j < 6; j++ ) {
                if ( ( n & 1 ) == 1 ) {
                    i++;
                }
                n >>= 1;
            }
            return i;
        }

        /// <summary>
        /// Letters a–f count as yang hours and g–l as yin hours; anything else throws
        /// ArgumentException.
        /// </summary>
        [Encrypt]
        private Hours IsYinYangHours(char hourlyHoraryBranch) {
            string yangHours = "abcdef";
            string yinHours = "ghi" + "jkl";

            if ( yangHours.IndexOf(hourlyHoraryBranch) >= 0 ) {
                return Hours.Yang;
            }
            if ( yinHours.IndexOf(hourlyHoraryBranch) == -1 ) {
                throw new ArgumentException("Invalid hourly horary brach");
            }
            return Hours.Yin;
        }

        /// <summary>
        /// Expects exactly one set bit: that line gets "ab", and the five broken lines take c, d,
        /// e, f and '\0' from the bottom up. This uses up the array exactly, and the yang count
        /// checked in DetermineControlLine keeps the index in range.
        /// </summary>
        [Encrypt]
        private string[] OneLineYangHours(byte hexagramBinaryMask) {
            char[] yangBranches = { 'c', 'd', 'e', 'f', '\0' };
            string[] result = new string[6];
            int indexYangBranches = 0, mask = Convert.ToInt32(hexagramBinaryMask);

            for ( int i = 0; i < 6; i++ ) {
                if ( ( mask & 1 ) == 1 ) {
                    result[i] = "ab";
                }
                else {
                    result[i] = yangBranches[indexYangBranches++].ToString();
                }
                mask >>= 1;
            }

            return result;
        }

        /// <summary>
        /// Same layout for yin hours: the set line gets "l", and the five broken lines take g to k
        /// in order.
        /// </summary>
        [Encrypt]
        private string[] OneLineYinHours(byte hexagramBinaryMask) {
            char[] yinBranches = { 'g', 'h', 'i', 'j', 'k' };
            string[] result = new string[6];
            int indexYinBranches = 0, mask = Convert.ToInt32(hexagramBinaryMask);

            for ( int i = 0; i < 6; i++ ) {
                if ( ( mask & 1 ) == 1 ) {
                    result[i] = "l";
                }
                else {
                    result[i] = yinBranches[indexYinBranches++].ToString();
                }
                mask >>= 1;
            }

            return result;
        }

        /// <summary>
        /// Set bits take "ac" then "bd" from the lowest line up, and the four broken lines take e,
        /// f and two '\0' placeholders. The array sizes match the two-yang count that selects this
        /// table.
        /// </summary>
        [Encrypt]
        private string[] TwoLinesYangHours(byte hexagramBinaryMask) {
            string[] result = new string[6];
            string[] yangBranches = { "e", "f", "\0", "\0" };
            string[] yinBranches = { "ac", "bd" };
            int iyang = 0, yin = 0, mask = Convert.ToInt32(hexagramBinaryMask);

            for ( int i = 0; i < 6; i++ ) {
                if ( ( mask & 1 ) == 1 ) {
                    result[i] = yinBranches[yin++];
                }
                else {
                    result[i] = yangBranches[iyang++];
                }
                mask >>= 1;
            }

            return result;
        }

        /// <summary>
        /// Set lines take k then l; broken lines take g, h, i and j in order.
        /// </summary>
        [Encrypt]
        private string[] TwoLinesYinHours(byte hexagramBinaryMask) {
            string[] result = new string[6];
            string[] yangBranches = { "g", "h", "i", "j" };
            string[] yinBranches = { "k", "l" };
            int iyang = 0, yin = 0, mask = Convert.ToInt32(hexagramBinaryMask);

            for ( int i = 0; i < 6; i++ ) {
                if ( ( mask & 1 ) == 1 ) {
                    result[i] = yinBranches[yin++];
                }
                else {
                    result[i] = yangBranches[iyang++];
                }
                mask >>= 1;
            }

            return result;
        }

        /// <summary>
        /// Only the three set lines get letters (ad, be, cf from the bottom); broken lines get
        /// '\0', so they can never match.
        /// </summary>
        [Encrypt]
        private string[] ThreeLinesYangHours(byte hexagramBinaryMask) {
            string[] result = new string[6];
            string[] yinBranches = { "ad", "be", "cf" };
            int yin = 0, mask = Convert.ToInt32(hexagramBinaryMask);

            for ( int i = 0; i < 6; i++ ) {
                if ( ( mask & 1 ) == 1 ) {
                    result[i] = yinBranches[yin++];
                }
                else {
                    result[i] = "\0";
                }
                mask >>= 1;
            }

            return result;
        }

        /// <summary>
        /// The reverse of the yang-hour table: the three broken lines get gj, hk and il, and the
        /// set lines get '\0'.
        /// </summary>
        [Encrypt]
        private string[] ThreeLinesYinHours(byte hexagramBinaryMask) {
            string[] result = new string[6];
            string[] yangBranches = { "gj", "hk", "il" };
            int yang = 0, mask = Convert.ToInt32(hexagramBinaryMask);

            for ( int i = 0; i < 6; i++ ) {
                if ( ( mask & 1 ) == 1 ) {
                    result[i] = "\0";
                }
                else {
                    result[i] = yangBranches[yang++];
                }
                mask >>= 1;
            }

            return result;
        }

        /// <summary>
        /// Set lines take a, b, c and d in turn, and the two broken lines take e then f.
        /// </summary>
        [Encrypt]
        private string[] FourLinesYangHours(byte hexagramBinaryMask) {
            string[] result = new string[6];
            string[] yinBranches = { "e", "f" };
            string[] yangBranches = { "a", "b", "c", "d" };
            int iyang = 0, yin = 0, mask = Convert.ToInt32(hexagramBinaryMask);

            for ( int i = 0; i < 6; i++ ) {
                if ( ( mask & 1 ) == 1 ) {
                    result[i] = yangBranches[iyang++];
                }
                else {
                    result[i] = yinBranches[yin++];
                }
                mask >>= 1;
            }

            return result;
        }

        /// <summary>
        /// Set lines take k, l and two '\0' placeholders; the two broken lines take "gi" then "hj".
        /// </summary>
        [Encrypt]
        private string[] FourLinesYinHours(byte hexagramBinaryMask) {
            string[] result = new string[6];
            string[] yangBranches = { "gi", "hj" };
            string[] yinBranches = { "k", "l", "\0", "\0" };
            int iyang = 0, yin = 0, mask = Convert.ToInt32(hexagramBinaryMask);

            for ( int i = 0; i < 6; i++ ) {
                if ( ( mask & 1 ) == 1 ) {
                    result[i] = yinBranches[yin++];
                }
                else {
                    result[i] = yangBranches[iyang++];
                }
                mask >>= 1;
            }

            return result;
        }

        /// <summary>
        /// The five set lines take a to e from the bottom, and the single broken line gets "f".
        /// </summary>
        [Encrypt]
        private string[] FiveLinesYangHours(byte hexagramBinaryMask) {
            string[] result = new string[6];
            string[] yinBranches = { "a", "b", "c", "d", "e" };
            int iyin = 0, mask = Convert.ToInt32(hexagramBinaryMask);

            for ( int i = 0; i < 6; i++ ) {
                if ( ( mask & 1 ) == 1 ) {
                    result[i] = yinBranches[iyin++];
                }
                else {
                    result[i] = "f";
                }
                mask >>= 1;
            }

            return result;
        }

        /// <summary>
        /// The five set lines take i, j, k, l and '\0', and the broken line gets "gh".
        /// </summary>
        [Encrypt]
        private string[] FiveLinesYinHours(byte hexagramBinaryMask) {
            string[] result = new string[6];
            string[] yangBranches = { "i", "j", "k", "l", "\0" };
            int iyang = 0, mask = Convert.ToInt32(hexagramBinaryMask);

            for ( int i = 0; i < 6; i++ ) {
                if ( ( mask & 1 ) == 1 ) {
                    result[i] = yangBranches[iyang++];
                }
                else {
                    result[i] = "gh";
                }
                mask >>= 1;
            }

            return result;
        }

        [Encrypt]
        private string[] SixYangLines(HalfYear halfYearOfBirth, Gender sex) {
            if ( sex == Gender.Male ) {
                return new string[] { "ad", "be", "cf", "gj", "hk", "il" };
            }

            string[] result = null;

            if ( ( halfYearOfBirth ) == HalfYear.AfterWinterBeforeSummerSolstice ) {
                result = new string[] { "il", "hk", "gj", "cf", "be", "ad" };
            }
            else {
                result = new string[] { "ad", "be", "cf", "gj", "hk", "il" };
            }

            return result;
        }

        /// <summary>
        /// Mirrors SixYangLines with the sexes swapped: females always get the ascending order, and
        /// males get it only for AfterWinterBeforeSummerSolstice, reversed otherwise.
        /// </summary>
        [Encrypt]
        private string[] ZeroYangLines(HalfYear halfYearOfBirth, Gender sex) {
            if ( sex == Gender.Female ) {
                return new string[] { "ad", "be", "cf", "gj", "hk", "il" };
            }

            string[] result = null;

            if ( ( halfYearOfBirth ) == HalfYear.AfterWinterBeforeSummerSolstice ) {
                result = new string[] { "ad", "be", "cf", "gj", "hk", "il" };
            }
            else {
                result = new string[] { "il", "hk", "gj", "cf", "be", "ad" };
            }

            return result;
        }

        // ***CHANGING LINES***
        [Encrypt]
        private byte InvertControlLine(byte hexagramBinaryMask,
                                       int controlLineNumber) {
            uint mask = Convert.ToUInt32(hexagramBinaryMask);
            uint lineMask = ( (uint)1 ) << ( controlLineNumber - 1 );

            if ( ( ( mask >> ( controlLineNumber - 1 ) ) & 1 ) == 0 ) {
                mask |= lineMask;
            }
            else {
                mask &= ( ~lineMask ) & 0x3f;
            }

            return Convert.ToByte(mask);
        }

        // ***LATER HEAVEN***
        [Encrypt]
        public Hexagram GetLaterHeavenHexagram(byte hexagramBinaryMask,
                        int controlLineNumber,
                        Polarity monthOfBirthPolarity) {
            int hexagramNumber = GetHexagramNumber(hexagramBinaryMask);

            if ( ( hexagramNumber == 29 ) || ( hexagramNumber == 3 ) || ( hexagramNumber == 39 ) ) {
                if ( ( controlLineNumber == 5 ) && ( monthOfBirthPolarity == Polarity.Negative ) ) {
                    return new Hexagram(InvertControlLine(hexagramBinaryMask, controlLineNumber), controlLineNumber);
                }
                if ( ( controlLineNumber == 6 ) && ( monthOfBirthPolarity == Polarity.Positive ) ) {
                    return new Hexagram(InvertControlLine(hexagramBinaryMask, controlLineNumber), controlLineNumber);
                }
            }

            uint hmask = Convert.ToUInt32(hexagramBinaryMask), upper = hmask & 7, lower = ( hmask & 56 ) >> 3, mask = 0;

            mask = ( upper << 3 ) | lower;
            if ( controlLineNumber > 3 ) {
                controlLineNumber = controlLineNumber - 3;
            }
            else {
                controlLineNumber = controlLineNumber + 3;
            }
            InvertControlLine(Convert.ToByte(mask), controlLineNumber);

            return new Hexagram(InvertControlLine(Convert.ToByte(mask), controlLineNumber), controlLineNumber);
        }

        // ***OPPOSITE HEXAGRAM***
        [Encrypt]
        private Hexagram GetOppositeHexagram(byte hexagramBinaryMask,
                                             int controlLineNumber) {
            // Complements all six bits, e.g. 17 becomes 46; the control line number is kept as it
            // is.
            return new Hexagram(Convert.ToByte(( ~Convert.ToUInt32(hexagramBinaryMask) ) & 63), controlLineNumber);
        }

        // ***REVERSE HEXAGRAM***
        [Encrypt]
        private Hexagram GetReverseHexagram(byte hexagramBinaryMask,
                                            int controlLineNumber) {
            uint reverseMask = 0, hmask = Convert.ToUInt32(hexagramBinaryMask);
            int reverseControlLineNumber = 0;

            for ( int i = 0; i < 6; i++ ) {
                reverseMask <<= 1;

                if ( ( ( hmask >> i ) & 1 ) == 1 ) {
                    reverseMask |= 1;
                }

                if ( ( ( i + 1 ) == controlLineNumber ) ||
                     ( reverseControlLineNumber > 0 ) ) {
                    ++reverseControlLineNumber;
                }
            }
            return new Hexagram(Convert.ToByte(reverseMask), reverseControlLineNumber);
        }

        // ***OPPOSITE REVERSED HEXAGRAM***
        [Encrypt]
        private Hexagram GetOppositeReverseHexagram(byte hexagramBinaryMask,
                                                    int controlLineNumber) {
            // Reads ControlLineNumber from the reversed hexagram, so this throws when no control
            // line is set.
            Hexagram hClosePositions = GetReverseHexagram(hexagramBinaryMask, controlLineNumber);

            return GetOppositeHexagram(hClosePositions.HexagramBinaryMask, hClosePositions.ControlLineNumber);
        }

        // ***INNER HEXAGRAM***
        [Encrypt]
        private Hexagram GetInnerHexagram(byte hexagramBinaryMask,
                                          int controlLineNumber) {
            uint mask = Convert.ToUInt32(hexagramBinaryMask), bottom = ( mask >> 1 ) & 7;

            return new Hexagram(Convert.ToByte((((mask >> 2) & 7) << 3) | bottom), controlLineNumber);
        }

        [Encrypt]
        private Hexagram GetInnerOppositeHexagram(byte hexagramBinaryMask,
                                           int controlLineNumber) {
            // The complement of the inner hexagram, e.g. 17 → 32 → 31, with the original control
            // line passed through.
            Hexagram hInner = GetInnerHexagram(hexagramBinaryMask, controlLineNumber);

            return GetOppositeHexagram(hInner.HexagramBinaryMask, controlLineNumber);
        }

        /// <summary>
        /// These properties pass the field directly, so with no control line the result carries 0
        /// rather than throwing; only OppositeReverseHexagram goes through the throwing getter.
        /// </summary>
        public Hexagram OppositeHexagram {
            get {
                return GetOppositeHexagram(m_HexagramBinaryMask, m_ControlLineNumber);
            }
        }

        public Hexagram ReverseHexagram {
            get {
                return GetReverseHexagram(m_HexagramBinaryMask, m_ControlLineNumber);
            }
        }

        public Hexagram OppositeReverseHexagram {
            get {
                return GetOppositeReverseHexagram(m_HexagramBinaryMask, m_ControlLineNumber);
            }
        }

        public Hexagram InnerHexagram {
            get {
                return GetInnerHexagram(m_HexagramBinaryMask, m_ControlLineNumber);
            }
        }

        public Hexagram InnerOppositeHexagram {
            get {
                return GetInnerOppositeHexagram(m_HexagramBinaryMask, m_ControlLineNumber);
            }
        }
    }
}
