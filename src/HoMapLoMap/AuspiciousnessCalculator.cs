/*
 * Rates one hexagram, held by the calculator, for fortune. The constructor stores the hexagram,
 * and the properties and methods that follow read its trigrams, control line number or lines.
 * DeterminePrimevalFortune turns a year's stem and branch characters into two trigram pairs,
 * scores each pair against the hexagram with DetermineTrigramAuspiciousness, and merges the two
 * scores with CalculateResultAuspiciousness. DetermineSeasonAuspiciousness splits two numbers into
 * yin and yang percentages with CalculateYinYangProportion, then tests one share against a band
 * picked by the season name. The shown members only read the stored hexagram, so calls can come in
 * any order.
 */
using System.Security;
using IntelliProtectorService.attributes;

namespace HoMapLoMap
{
    /// <summary>
    /// Each instance works on the one hexagram it was built with, so a new calculator is needed for
    /// each hexagram.
    /// </summary>
    public class AuspiciousnessCalculator : HoMapLoMapBase
    {
        /// <summary>
        /// Set once in the constructor and only read afterwards. Every member except
        /// CalculateResultAuspiciousness, CalculateYinYangProportion and OnePercentCorrection
        /// dereferences it.
        /// </summary>
        Hexagram m_Hexagram;
        //==================================================================
        [Encrypt]
        public AuspiciousnessCalculator(Hexagram hexagram)
        {
            // The reference is stored without a null check, so a null hexagram only fails later,
            // when a member first dereferences it.
            m_Hexagram = hexagram;
        }
        //==================================================================
        /// <summary>
        /// Indicates whether the upper and lower trigrams of a given hexagram
        /// consists of the same binary trigram 
        /// </summary>
        public bool Doubling { get { return (m_Hexagram.UpperTrigram == m_Hexagram.LowerTrigram); } }
        //==================================================================
        [Encrypt]
        public bool HelpFromOthers
        {
            // True unless both the control line and its partner in the other trigram are broken.
            get
            {
                // A new collection is built on each read, so the result always reflects the
                // hexagram's current lines.
                HexagramLinesCollection hexagramLinesCollection = new HexagramLinesCollection(m_Hexagram);
                // The collection is indexed with the same numbering as m_LineNumber and
                // ControlLineNumber.
                HexagramLine controlLine = hexagramLinesCollection[m_Hexagram.ControlLineNumber];
                HexagramLine oppositeLine;

                if (controlLine.m_LineNumber > 3)
                    oppositeLine = hexagramLinesCollection[controlLine.m_LineNumber - 3];
                else
                    oppositeLine = hexagramLinesCollection[controlLine.m_LineNumber + 3];

                // The result is false only when both lines are broken. One unbroken line in the
                // pair is enough.
                return ((!controlLine.m_IsBroken) || (!oppositeLine.m_IsBroken));
            }
        }
        //==================================================================
        [Encrypt]
        public bool LeadershipOfOthers
        {
            // True only when the control line is the single line of its kind. Every other line
            // must differ from it in m_IsBroken.
            get
            {
                // The collection is rebuilt here, just as it is in HelpFromOthers.
                HexagramLinesCollection hexagramLinesCollection = new HexagramLinesCollection(m_Hexagram);
                // For example, an unbroken control line with the five other lines broken gives
                // true. A second unbroken line anywhere gives false.
                HexagramLine controlLine = hexagramLinesCollection[m_Hexagram.ControlLineNumber];
                foreach (HexagramLine hexagramLine in hexagramLinesCollection)
                {
                    // Skipping the control line itself stops it from matching itself and always
                    // returning false.
                    if (hexagramLine.m_LineNumber != controlLine.m_LineNumber)
                    {
                        if (hexagramLine.m_IsBroken == controlLine.m_IsBroken)
                            return false;
                    }
                }
                // The result is reached only after every other line has been checked and none
                // matches the control line.
                return true;
            }
        }
        //==================================================================
        [Encrypt]
        public Auspiciousness DeterminePrimevalFortune(char yearlyCelestialStem, char yearlyHoraryBranch)
        {
            // Only the position of the character in this array matters. Its index selects the
            // entries in the two ten-entry upper tables.
            char[] hs = { 'A', 'B', 'C', 'D', 'E', 'F', 'G', 'H', 'I', 'J' };
            // The index of the branch character selects the entries in the two twelve-entry lower
            // tables.
            char[] ebs = { 'a', 'b', 'c', 'd', 'e', 'f', 'g', 'h', 'i', 'j', 'k', 'l' };
            // These entries are paired by index with upperTrigramRules. At each index the two
            // tables hold different trigrams, so the favorable and unfavorable targets never
            // coincide.
            BinaryTrigram[] possibleFortuneUpperTrigrams = 
                            {
                                BinaryTrigram.Chien, BinaryTrigram.Kun, BinaryTrigram.Ken, BinaryTrigram.Tui, BinaryTrigram.Kan,
                                BinaryTrigram.Li, BinaryTrigram.Chen, BinaryTrigram.Sun, BinaryTrigram.Chien, BinaryTrigram.Kun
                            };
            BinaryTrigram[] upperTrigramRules = 
                            {
                                BinaryTrigram.Kun, BinaryTrigram.Chien, BinaryTrigram.Tui, BinaryTrigram.Ken, BinaryTrigram.Li,
                                BinaryTrigram.Kan, BinaryTrigram.Sun, BinaryTrigram.Chen, BinaryTrigram.Kun, BinaryTrigram.Chien
                            };
            // These entries are paired by index with lowerTrigramRules. As in the upper tables,
            // the two entries at the same index always differ.
            BinaryTrigram[] possibleFortuneLowerTrigrams = 
                            {
                                BinaryTrigram.Kan, BinaryTrigram.Ken, BinaryTrigram.Ken, BinaryTrigram.Chen, BinaryTrigram.Sun,
                                BinaryTrigram.Sun, BinaryTrigram.Li, BinaryTrigram.Kun, BinaryTrigram.Kun, BinaryTrigram.Tui,
                                BinaryTrigram.Chien, BinaryTrigram.Chien
                            };
            BinaryTrigram[] lowerTrigramRules = 
                            {
                                BinaryTrigram.Li, BinaryTrigram.Tui, BinaryTrigram.Tui, BinaryTrigram.Sun, BinaryTrigram.Chen,
                                BinaryTrigram.Chen, BinaryTrigram.Kan, BinaryTrigram.Chien, BinaryTrigram.Chien, BinaryTrigram.Ken,
                                BinaryTrigram.Kun, BinaryTrigram.Kun
                            };

            // The lookups are linear scans. A character missing from its array runs the index past
            // the end, and the scan throws IndexOutOfRangeException.
            int hi = 0, ebi = 0;
            while (yearlyCelestialStem != hs[hi])
                hi++;
            while (yearlyHoraryBranch != ebs[ebi])
                ebi++;

            // For example, the stem at index 2 and the branch at index 3 give the pair Ken/Tui for
            // the upper trigram and the pair Chen/Sun for the lower trigram.
            BinaryTrigram fortuneUpperBinaryTrigram = possibleFortuneUpperTrigrams[hi];
            BinaryTrigram upperTrigramRule = upperTrigramRules[hi];
            BinaryTrigram fortuneLowerBinaryTrigram = possibleFortuneLowerTrigrams[ebi];
            BinaryTrigram lowerTrigramRule = lowerTrigramRules[ebi];

            // Each pair is tested against both trigrams of the hexagram, not only the trigram with
            // the same name.
            Auspiciousness upperTrigramPrimevalFortune = DetermineTrigramAuspiciousness(fortuneUpperBinaryTrigram, upperTrigramRule);
            Auspiciousness lowerTrigramPrimevalFortune = DetermineTrigramAuspiciousness(fortuneLowerBinaryTrigram, lowerTrigramRule);
            // The two scores are then combined with the symmetric merge rules that follow.
            return CalculateResultAuspiciousness(upperTrigramPrimevalFortune, lowerTrigramPrimevalFortune);
        }
        //==================================================================
        [Encrypt]
        public Auspiciousness CalculateResultAuspiciousness(Auspiciousness firstAuspiciousness, Auspiciousness secondAuspiciousness)
        {
            // If the first value matches none of the tested members, the result stays Neutral.
            Auspiciousness resultAuspiciousness = Auspiciousness.Neutral;

            // Neutral leaves the other value unchanged. Two scores with the same sign strengthen
            // each other, and two scores with opposite signs move toward Neutral.
            if (firstAuspiciousness == Auspiciousness.Neutral)
                resultAuspiciousness = secondAuspiciousness;
            else if (secondAuspiciousness == Auspiciousness.Neutral)
                resultAuspiciousness = firstAuspiciousness;
            else if (firstAuspiciousness == Auspiciousness.Favorable)
            {
                // A plain score cancels an opposite plain score to Neutral, and a Very score of
                // the opposite sign drops one step past it.
                if (secondAuspiciousness == Auspiciousness.Unfavorable)
                    resultAuspiciousness = Auspiciousness.Neutral;
                else if (secondAuspiciousness == Auspiciousness.VeryUnfavorable)
                    resultAuspiciousness = Auspiciousness.Unfavorable;
                else
                    resultAuspiciousness = Auspiciousness.VeryFavorable; //'Favorable' x 'Favorable'
            }
            else if (firstAuspiciousness == Auspiciousness.VeryFavorable)
            {
                // VeryFavorable with Unfavorable drops one step to Favorable. VeryFavorable with
                // VeryUnfavorable cancels to Neutral.
                if (secondAuspiciousness == Auspiciousness.Unfavorable)
                    resultAuspiciousness = Auspiciousness.Favorable;
                else if (secondAuspiciousness == Auspiciousness.VeryUnfavorable)
                    resultAuspiciousness = Auspiciousness.Neutral;
                else
                    resultAuspiciousness = Auspiciousness.VeryFavorable; //'Very Favorable' x 'Very Favorable'
            }
            else if (firstAuspiciousness == Auspiciousness.Unfavorable)
            {
                if (secondAuspiciousness == Auspiciousness.Favorable)
                    resultAuspiciousness = Auspiciousness.Neutral;
                else if (secondAuspiciousness == Auspiciousness.VeryFavorable)
                    resultAuspiciousness = Auspiciousness.Favorable;
                else
                    resultAuspiciousness = Auspiciousness.VeryUnfavorable; //'Unfavorable' x 'Unfavorable'
            }
            else if (firstAuspiciousness == Auspiciousness.VeryUnfavorable)
            {
                if (secondAuspiciousness == Auspiciousness.VeryFavorable)
                    resultAuspiciousness = Auspiciousness.Neutral;
                else if (secondAuspiciousness == Auspiciousness.Favorable)
                    resultAuspiciousness = Auspiciousness.Unfavorable;
                else
                    resultAuspiciousness = Auspiciousness.VeryUnfavorable; //'Very Unfavorable' x 'Very Unfavorable'
            }

            return resultAuspiciousness;
        }
        //==================================================================
        [Encrypt]
        private Auspiciousness DetermineTrigramAuspiciousness(BinaryTrigram favorableTrigram, BinaryTrigram unfavorableTrigram)
        {
            // Neutral is kept when neither trigram of the hexagram matches either target.
            Auspiciousness result = Auspiciousness.Neutral;
            if (m_Hexagram.UpperTrigram == favorableTrigram)
            {
                // A match in the upper trigram sets the starting value, and the lower trigram then
                // adjusts it.
                result = Auspiciousness.Favorable;
                // Both trigrams favorable gives VeryFavorable. One favorable and one unfavorable
                // cancel to Neutral.
                if (m_Hexagram.LowerTrigram == favorableTrigram)
                    result = Auspiciousness.VeryFavorable;
                else if (m_Hexagram.LowerTrigram == unfavorableTrigram)
                    result = Auspiciousness.Neutral;
            }
            else if (m_Hexagram.UpperTrigram == unfavorableTrigram)
            {
                result = Auspiciousness.Unfavorable;
                if (m_Hexagram.LowerTrigram == unfavorableTrigram)
                    result = Auspiciousness.VeryUnfavorable;
                else if (m_Hexagram.LowerTrigram == favorableTrigram)
                    result = Auspiciousness.Neutral;
            }
            else
            {
                // Only the lower trigram matches here, so the result is a single step, Favorable
                // or Unfavorable.
                if (m_Hexagram.LowerTrigram == favorableTrigram)
                    result = Auspiciousness.Favorable;
                else if (m_Hexagram.LowerTrigram == unfavorableTrigram)
                    result = Auspiciousness.Unfavorable;
            }
            return result;
        }
        //==================================================================
        [Encrypt]
        public Auspiciousness DetermineSeasonAuspiciousness(int heavenlyNumber, int earthlyNumber, string seasonOfBirth)
        {
            // The percentages start at zero only because ref arguments must be assigned before the
            // call. CalculateYinYangProportion overwrites both.
            int yinPartPercentage = 0, yangPartPercentage = 0;
            CalculateYinYangProportion(heavenlyNumber, earthlyNumber, ref yinPartPercentage, ref yangPartPercentage);

            Auspiciousness fortuneAuspiciousness = Auspiciousness.Neutral;
            // Names are compared exactly and case-sensitively. The result is only ever Favorable
            // or Neutral.
            if ((seasonOfBirth == "Heavy Snow") || (seasonOfBirth == "Winter Solstice"))
            {
                // The first six branches test the yang share and the next six test the yin share.
                // Most bands are 16 points wide, for example 48 to 63 for "Spring Begins". With
                // "Rain Water" and a yang share of 50, the result is Favorable.
                if ((yangPartPercentage >= 16) && (yangPartPercentage < 32))
                    fortuneAuspiciousness = Auspiciousness.Favorable;
            }
            else if ((seasonOfBirth == "Little Cold") || (seasonOfBirth == "Severe Cold"))
            {
                if ((yangPartPercentage >= 32) && (yangPartPercentage < 48))
                    fortuneAuspiciousness = Auspiciousness.Favorable;
            }
            else if ((seasonOfBirth == "Spring Begins") || (seasonOfBirth == "Rain Water"))
            {
                if ((yangPartPercentage >= 48) && (yangPartPercentage < 64))
                    fortuneAuspiciousness = Auspiciousness.Favorable;
            }
            else if ((seasonOfBirth == "Excited Insects") || (seasonOfBirth == "Vernal Equinox"))
            {
                if ((yangPartPercentage >= 64) && (yangPartPercentage < 80))
                    fortuneAuspiciousness = Auspiciousness.Favorable;
            }
            else if ((seasonOfBirth == "Clear and Bright") || (seasonOfBirth == "Grain Rains"))
            {
                // This band is capped at 90, while the next branch accepts any yang share of 80 or
                // more.
                if ((yangPartPercentage >= 80) && (yangPartPercentage < 90))
                    fortuneAuspiciousness = Auspiciousness.Favorable;
            }
            else if ((seasonOfBirth == "Summer Begins") || (seasonOfBirth == "Grain Fills"))
            {
                if (yangPartPercentage >= 80)
                    fortuneAuspiciousness = Auspiciousness.Favorable;
            }
            else if ((seasonOfBirth == "Grain in Ear") || (seasonOfBirth == "Summer Solstice"))
            {
                if ((yinPartPercentage >= 16) && (yinPartPercentage < 32))
                    fortuneAuspiciousness = Auspiciousness.Favorable;
            }
            else if ((seasonOfBirth == "Slight Heat") || (seasonOfBirth == "Great Heat"))
            {
                if ((yinPartPercentage >= 32) && (yinPartPercentage < 48))
                    fortuneAuspiciousness = Auspiciousness.Favorable;
            }
            else if ((seasonOfBirth == "Autumn Begins") || (seasonOfBirth == "Limit of Heat"))
            {
                if ((yinPartPercentage >= 48) && (yinPartPercentage < 64))
                    fortuneAuspiciousness = Auspiciousness.Favorable;
            }
            else if ((seasonOfBirth == "White Dew") || (seasonOfBirth == "Autumnal Equinox"))
            {
                if ((yinPartPercentage >= 64) && (yinPartPercentage < 80))
                    fortuneAuspiciousness = Auspiciousness.Favorable;
            }
            else if ((seasonOfBirth == "Cold Dew") || (seasonOfBirth == "Hoar Frost Descends"))
            {
                if ((yinPartPercentage >= 80) && (yinPartPercentage < 90))
                    fortuneAuspiciousness = Auspiciousness.Favorable;
            }
            else
            {
                // Any name not listed above reaches this branch, including null and misspelled
                // names.
                if (yinPartPercentage >= 80)
                    fortuneAuspiciousness = Auspiciousness.Favorable;

            }
            return fortuneAuspiciousness;
        }
        
        //==================================================================
        [Encrypt]
        public void CalculateYinYangProportion(int heavenlyNumber, int earthlyNumber, ref int yinPartPercentage,
                                               ref int yangPartPercentage)
        {
            // Both divisions are integer divisions and truncate toward zero. An earthly number of
            // 25 gives 2500/60 = 41.
            yinPartPercentage = (earthlyNumber*100)/60;
            yangPartPercentage = (heavenlyNumber*100)/50;

            int sumPercentage = yinPartPercentage + yangPartPercentage;
            // When the raw shares already sum to 100, they are returned unadjusted.
            if (sumPercentage == 100)
                return;
            if (sumPercentage < 100)
            {
                // Half of the shortfall goes to each share. For earthly 25 and heavenly 21, the
                // shares are yin 41 and yang 42, summing to 83; adding 8 to each gives 49 and 50,
                // which sum to 99.
                int plusPercentages = (100 - sumPercentage)/2;
                yinPartPercentage = yinPartPercentage + plusPercentages;
                yangPartPercentage = yangPartPercentage + plusPercentages;
                // Halving an odd gap loses one point, so the sum can still be off by one. This
                // call settles it, and in the example above yin becomes 50.
                OnePercentCorrection(ref yinPartPercentage, ref yangPartPercentage);
            }
            else if (sumPercentage > 100)
            {
                // Half of the excess is taken from each share. For earthly 43 and heavenly 40, the
                // shares are 71 and 80, summing to 151; taking 25 from each gives 46 and 55, which
                // sum to 101, and the correction lowers yang to 54.
                int minusPercentages = (sumPercentage - 100)/2;
                yinPartPercentage = yinPartPercentage - minusPercentages;
                yangPartPercentage = yangPartPercentage - minusPercentages;
                OnePercentCorrection(ref yinPartPercentage, ref yangPartPercentage);
            }
        }
        //==================================================================
        [Encrypt]
        private static void OnePercentCorrection(ref int yinPartPercentage, ref int yangPartPercentage)
        {
            // This method changes at most one point. It is enough only because callers leave the
            // sum within one of 100.
            if (yinPartPercentage + yangPartPercentage > 100)
            {
                // On a tie, the point is taken from yin.
                if (yinPartPercentage >= yangPartPercentage)
                    yinPartPercentage = yinPartPercentage - 1;
                else
                    yangPartPercentage = yangPartPercentage - 1;
            }
            if (yinPartPercentage + yangPartPercentage < 100)
            {
                // On a tie, the point is added to yin. Otherwise the smaller share gets the point.
                if (yinPartPercentage <= yangPartPercentage)
                    yinPartPercentage = yinPartPercentage + 1;
                else
                    yangPartPercentage = yangPartPercentage + 1;
            }
        }
    }
}
