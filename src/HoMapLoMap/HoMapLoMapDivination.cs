/*
 * Computes a birth-chart divination from a user's birth data. MakeDivination resolves the time
 * zone and passes control to ComputeHeavenlyAndEarthlyNumbers, which converts the birth time to
 * true local solar time, finds the astrological year and builds four stem-and-branch pillars for
 * year, month, day and hour. The twelve numbers these pillars yield are split by parity into a
 * heavenly (odd) and an earthly (even) sum, and each sum is mapped to a trigram. The two trigrams,
 * reordered by sex and year polarity, pick a pre-heaven hexagram, from which the later-heaven
 * hexagram and two yearly-cycle collections follow. Results are stored in private fields and read
 * back through the get-only properties.
 */
namespace HoMapLoMap {
using IntelliProtectorService.attributes;
public class HoMapLoMapDivination: HoMapLoMapBase {
    /// <summary>
    /// Birth time after the time zone, equation-of-time and longitude corrections; like the other
    /// fields it keeps its default until ComputeHeavenlyAndEarthlyNumbers reaches its assignment
    /// block.
    /// </summary>
    private System.DateTime m_TrueLocalTimeOfBirth;
    /// <summary>
    /// Year whose winter-solstice window contains the true local birth time; near the solstice it
    /// can differ by one from the calendar year.
    /// </summary>
    private int m_AstrologicalYear;
    private ChineseMonth m_ChineseMonth;
    /// <summary>
    /// Sum of the odd pillar numbers; the checks before assignment keep it at most 50.
    /// </summary>
    private int m_HeavenlyNumber;
    /// <summary>
    /// Sum of the even pillar numbers; the checks before assignment keep it even and at most 60.
    /// </summary>
    private int m_EarthlyNumber;
    private PillarOfWisdom m_YearlyPillar;
    private PillarOfWisdom m_MonthlyPillar;
    private PillarOfWisdom m_DailyPillar;
    private PillarOfWisdom m_HourlyPillar;
    /// <summary>
    /// Upper, middle or lower subcycle of the 60-year span that holds the astrological year; it
    /// decides the heavenly trigram for the sums that have no fixed one.
    /// </summary>
    private YearlySubcycle m_AstrologicalYearSubcycle;
    private Trigram m_HeavenlyTrigram;
    private Trigram m_EarthlyTrigram;
    private Hexagram m_PreHeavenHexagram;
    private Hexagram m_LaterHeavenHexagram;
    /// <summary>
    /// Filled first, because the later-heaven collection continues from its last entry.
    /// </summary>
    private YearlyCyclesCollection m_PreHeavenYearlyCycles;
    private YearlyCyclesCollection m_LaterHeavenYearlyCycles;

    /// <summary>
    /// Leaves every field at its default; the properties return computed values only after
    /// MakeDivination has filled them.
    /// </summary>
    public HoMapLoMapDivination() {
    }
    
    public System.DateTime TrueLocalTimeOfBirth {
        get { return m_TrueLocalTimeOfBirth; }
    }

    public int AstrologicalYear {
        get { return m_AstrologicalYear; }
    }

    public ChineseMonth ChineseMonth {
        get { return m_ChineseMonth; }
    }

    public int HeavenlyNumber {
        get { return m_HeavenlyNumber; }
    }

    public int EarthlyNumber {
        get { return m_EarthlyNumber; }
    }

    public PillarOfWisdom YearlyPillar {
        get { return m_YearlyPillar; }
    }

    public PillarOfWisdom MonthlyPillar {
        get { return m_MonthlyPillar; }
    }

    public PillarOfWisdom DailyPillar {
        get { return m_DailyPillar; }
    }

    public PillarOfWisdom HourlyPillar {
        get { return m_HourlyPillar; }
    }

    public YearlySubcycle AstrologicalYearSubcycle {
        get { return m_AstrologicalYearSubcycle; }
    }

    public Hexagram PreHeavenHexagram {
        get { return m_PreHeavenHexagram; }
    }

    public Hexagram LaterHeavenHexagram {
        get { return m_LaterHeavenHexagram; }
    }

    public YearlyCyclesCollection PreHeavenYearlyCycles {
        get { return m_PreHeavenYearlyCycles; }
    }

    public YearlyCyclesCollection LaterHeavenYearlyCycles {
        get { return m_LaterHeavenYearlyCycles; }
    }

    [Encrypt]
    public void MakeDivination(UserData userData) {
        // Birth times outside the range the time zone library supports are rejected without an
        // error: the method returns and the fields keep whatever they held before.
        if (userData.TimeOfBirth > TZ4Net.OlsonTimeZone.MaxTime ||
            userData.TimeOfBirth < TZ4Net.OlsonTimeZone.MinTime) {
            return;
        }
        
        int heavenlyNumber = 0;
        int earthlyNumber = 0;

        TZ4Net.OlsonTimeZone timeZone;
        // The stored zone name is read either as a Windows zone name or as an Olson (tz database)
        // name, depending on how the user data tags it.
        if (userData.TimeZoneType == UserData.TimezoneNameType.Win32) {
            timeZone = TZ4Net.OlsonTimeZone.GetInstanceFromWin32Name(userData.TimeZoneName);
        }
        else {
            timeZone = TZ4Net.OlsonTimeZone.GetInstanceFromOlsonName(userData.TimeZoneName);
        }
        
        // The callee computes both numbers and also stores every result in the fields, so the two
        // locals here only serve as the ref arguments.
        ComputeHeavenlyAndEarthlyNumbers(userData, timeZone, ref heavenlyNumber, ref earthlyNumber);
    }

    [Encrypt]
    private void ComputeHeavenlyAndEarthlyNumbers(UserData userData, TZ4Net.OlsonTimeZone timeZone, ref int heavenlyNumber, ref int earthlyNumber) {
        // Every later step works from this corrected time, so the year, month, day and hour
        // pillars use the date and hour of true local time, not the clock time entered.
        System.DateTime trueLocalTimeOfBirth = ConvertToTrueLocalTime(userData, timeZone, userData.NotConsiderDST);
        
        int astrologicalYear = GetAstrologicalYear(trueLocalTimeOfBirth, userData);
            
        int yearCycleNumber = 0;
        int dailyCycleNumber = 0;
        // Year and day positions in the 60-cycle at the start of the astrological year; the
        // hemisphere picks the reference year and the starting offsets.
        CalculateYearlyAndDailyCycleNumbers(astrologicalYear, userData, ref yearCycleNumber, ref dailyCycleNumber);
            
        // The year position fixes the year's stem and branch; its three characteristics are the
        // first entries of the values array below.
        SexagenaryCycle yearSexagenary = new SexagenaryCycle(yearCycleNumber);
        ChineseMonth chineseMonth = new ChineseMonth(trueLocalTimeOfBirth, userData);
        // The month stem depends on the year stem, so the year's sexagenary cycle has to exist
        // before the month stem is requested.
        char monthCelestialStem = chineseMonth.GetChineseMonthCelestialStem(yearSexagenary.CelestialStem);
        char monthHoraryBranch = chineseMonth.GetChineseMonthHoraryBranch();
        int monthCelestialStemNumber = GetCelestialStemNumber(monthCelestialStem);
        int monthHoraryBranchFirstNumber = 0;
        int monthHoraryBranchSecondNumber = 0;
        GetHoraryBranchNumbers(monthHoraryBranch, ref monthHoraryBranchFirstNumber, ref monthHoraryBranchSecondNumber);
            
        int dailyCycleValue = CalculateDailyCycleValue(trueLocalTimeOfBirth);
        // Day position is the position at the start of the year plus the day offset within the
        // calendar year. These lie in 1–60 and 0–60, so a single subtraction of 60 keeps the
        // result in 1–60. Example: start 45 plus offset 20 gives 65, hence day cycle 5.
        int hourlyCycleNumber = dailyCycleNumber + dailyCycleValue;
        SexagenaryCycle daySexagenary = new SexagenaryCycle(
            hourlyCycleNumber > 60? hourlyCycleNumber - 60: hourlyCycleNumber);
        char hourlyCelestialStem = '\0';
        char hourlyHoraryBranch = '\0';
        // The hour stem is derived from the day stem and the two-hour band that the true local
        // time falls in.
        GetHourlyCelestialStemAndHoraryBranch(trueLocalTimeOfBirth, daySexagenary.CelestialStem,
                                              ref hourlyCelestialStem, ref hourlyHoraryBranch);
        int hourlyCelestialStemNumber = GetCelestialStemNumber(hourlyCelestialStem);
        int hourlyHoraryBranchFirstNumber = 0;
        int hourlyHoraryBranchSecondNumber = 0;
        GetHoraryBranchNumbers(hourlyHoraryBranch, ref hourlyHoraryBranchFirstNumber, ref hourlyHoraryBranchSecondNumber);
            
        // Twelve numbers, three per pillar: one for the stem and two for the branch. Every branch
        // pair has one odd and one even member, so each pillar branch adds to both sums and
        // neither sum can end up zero.
        int[] values = new int[] 
            {
                yearSexagenary.CelestialStemCharacteristic,
                yearSexagenary.HoraryBranchFirstCharacteristic,
                yearSexagenary.HoraryBranchSecondCharacteristic,
                monthCelestialStemNumber,
                monthHoraryBranchFirstNumber,
                monthHoraryBranchSecondNumber,
                daySexagenary.CelestialStemCharacteristic,
                daySexagenary.HoraryBranchFirstCharacteristic,
                daySexagenary.HoraryBranchSecondCharacteristic,
                hourlyCelestialStemNumber,
                hourlyHoraryBranchFirstNumber,
                hourlyHoraryBranchSecondNumber
            };

        heavenlyNumber = 0;
        earthlyNumber = 0;
        for (int index = 0; index < values.GetLength(0); index++) {
            /* checking values array for even and odd numbers and summing them up
             * by heavenly and earthly numbers
             */
            if (values[index] % 2 == 0) {
                earthlyNumber = earthlyNumber + values[index];
            }
            else {
                heavenlyNumber = heavenlyNumber + values[index];
            }
        }
        
        // The heavenly sum later indexes a 50-entry table, and the earthly sum must be an even
        // value the earthly mapping accepts. A throw here happens before any field is assigned.
        if (heavenlyNumber > 50) {
            throw new System.ArithmeticException("Heavenly Number calculation is NOT correct!");
        }
        if (earthlyNumber > 60 || earthlyNumber % 2 > 0) {
            throw new System.ArithmeticException("Earthly Number calculation is NOT correct!");
        }

        /*all initializations after calculaitons in order to avoid WRONG or MIX initializations*/
        m_TrueLocalTimeOfBirth = trueLocalTimeOfBirth;
        m_AstrologicalYear = astrologicalYear;
        m_ChineseMonth = chineseMonth;
        m_HeavenlyNumber = heavenlyNumber;
        m_EarthlyNumber = earthlyNumber;
        // Year and day pillars are built from sexagenary cycle objects, while month and hour
        // pillars are built directly from the looked-up numbers.
        m_YearlyPillar = new PillarOfWisdom(yearSexagenary);
        m_MonthlyPillar = new PillarOfWisdom(monthCelestialStemNumber, 
                                             monthHoraryBranchFirstNumber, monthHoraryBranchSecondNumber);
        m_DailyPillar = new PillarOfWisdom(daySexagenary);
        m_HourlyPillar = new PillarOfWisdom(hourlyCelestialStemNumber,
                                            hourlyHoraryBranchFirstNumber, hourlyHoraryBranchSecondNumber);
        // The subcycle has to be set before the heavenly trigram is computed, because that step
        // reads it for the sums 5, 15, 25, 30, 40 and 50.
        m_AstrologicalYearSubcycle = GetAstrologicalYearSubcycle(astrologicalYear, userData);
        Trigram heavenlyTrigram = GetHeavenlyTrigram(heavenlyNumber, 
                                                     astrologicalYear, m_AstrologicalYearSubcycle,
                                                     userData);
        m_HeavenlyTrigram = heavenlyTrigram;
        Trigram earthlyTrigram = GetEarthlyTrigram(earthlyNumber);
        m_EarthlyTrigram = earthlyTrigram;
        // The hexagram number comes from the two trigrams after the reordering done in
        // GetHexagramNumber.
        m_PreHeavenHexagram = new Hexagram(
            GetHexagramNumber(heavenlyTrigram, earthlyTrigram, astrologicalYear, userData));
        // The control line depends on the hexagram's line mask, the hour branch, the half of the
        // year the birth falls in, and the user's sex.
        m_PreHeavenHexagram.ControlLineNumber = 
            m_PreHeavenHexagram
                .DetermineControlLine(m_PreHeavenHexagram.HexagramBinaryMask, hourlyHoraryBranch,
                                      DetermineHalfOfAnYear(astrologicalYear, userData, trueLocalTimeOfBirth),
                                      userData.Sex);
        // This check runs after the pillar, trigram and pre-heaven hexagram fields have been
        // assigned. When it throws, those fields already hold this call's values, while the
        // later-heaven hexagram and both yearly-cycle collections keep their earlier ones.
        if (m_PreHeavenHexagram.HexagramNumber == 30 || m_PreHeavenHexagram.HexagramNumber == 58) {
            throw new System.Exception("Hexagram 30 and 58 do not exist as pre-heaven hexagram!");
        }
        // The later-heaven hexagram is derived from the pre-heaven one through its mask and
        // control line, with the month polarity as the extra input.
        m_LaterHeavenHexagram = 
            m_PreHeavenHexagram.GetLaterHeavenHexagram(
                m_PreHeavenHexagram.HexagramBinaryMask, m_PreHeavenHexagram.ControlLineNumber,
                chineseMonth.ChineseMonthPolarity);
        
        /* in here we need first to initiate PreHeavenYearlyCycles and based on them
         * to initialize LaterHeavenYearlyCycles - all is based on the current,
         * obtained out of date of birth astrological age*/
        m_PreHeavenYearlyCycles = new YearlyCyclesCollection(userData, this);
        // The later-heaven cycles start one astrological year and one age step after the last
        // pre-heaven entry. Indexing that last element assumes the pre-heaven collection has at
        // least one entry.
        m_LaterHeavenYearlyCycles = new YearlyCyclesCollection(userData, this,
                                                               m_PreHeavenYearlyCycles[m_PreHeavenYearlyCycles.Count-1].m_AstrologicalYear + 1,
                                                               m_PreHeavenYearlyCycles[m_PreHeavenYearlyCycles.Count-1].m_AstrologicalAge + 1);
    }
    
    [Encrypt]
    private HalfYear DetermineHalfOfAnYear(int astrologicalYear, UserData userData, System.DateTime trueLocalTimeOfBirth) {
        // Births at or after the summer solstice of the astrological year fall in the second half.
        // Earlier births fall in the first half, including those in the weeks after the preceding
        // winter solstice.
        ChineseCalendar chineseCalendar = new ChineseCalendar(userData);
        System.DateTime summerSolstice = chineseCalendar.GetSummerSolstice(astrologicalYear);
        if (trueLocalTimeOfBirth >= summerSolstice) {
            return HalfYear.AfterSummerBeforeWinterSolstice;
        }
        return HalfYear.AfterWinterBeforeSummerSolstice;
    }

    [Encrypt]
    private void GetAstrologicalYearForCalendarYear(int year, UserData userData,
                                                    ref System.DateTime astrologicalYearBegin, 
                                                    ref System.DateTime astrologicalYearEnd) {
        ChineseCalendar chineseCalendar = new ChineseCalendar(userData);
        // In the north, astrological year N runs from the winter solstice of N−1 to that of N, so
        // a late-December birth after the solstice already belongs to N+1. In the south the window
        // is one year later, from the solstice of N to that of N+1.
        if (userData.LatitudeHemisphere == UserData.Latitude.Nothern) {
            astrologicalYearBegin = chineseCalendar.GetWinterSolstice(year - 1);
            astrologicalYearEnd = chineseCalendar.GetWinterSolstice(year);
        }
        else {
            astrologicalYearBegin = chineseCalendar.GetWinterSolstice(year);
            astrologicalYearEnd = chineseCalendar.GetWinterSolstice(year + 1);
        }
    }

    [Encrypt]
    private int IsDateTimeInRange(System.DateTime rangeBegin, System.DateTime rangeEnd, System.DateTime valueToCheck) {
        // Returns 0 when the value lies inside the closed range, 1 when it is later than the end
        // and −1 when it is earlier; both ends count as inside.
        int res = 0;
        if (valueToCheck >= rangeBegin && valueToCheck <= rangeEnd) {
            res = 0;
        }
        else if (valueToCheck > rangeEnd) {
            res = 1;
        }
        else {
            res = -1;
        }
        return res;
    }

    [Encrypt]
    private int GetAstrologicalYear(System.DateTime trueLocalTimeOfBirth, UserData userData) {
        int astrologicalYear = 0;
        System.DateTime winterSolsticeBegin = new System.DateTime();
        System.DateTime winterSolsticeEnd = new System.DateTime();
        // Northern example: a birth on 25 December 2000, after that year's solstice, lies past the
        // window from the 1999 solstice to the 2000 solstice, so the result is 2001. A birth
        // exactly at the end solstice stays in the current year because the range is inclusive.
        GetAstrologicalYearForCalendarYear(trueLocalTimeOfBirth.Year, userData,
                                           ref winterSolsticeBegin, ref winterSolsticeEnd);
        int res = IsDateTimeInRange(
            winterSolsticeBegin, winterSolsticeEnd, trueLocalTimeOfBirth);
        if (res == 0) {
            astrologicalYear = trueLocalTimeOfBirth.Year;
        }
        else if (res > 0) {
            astrologicalYear = trueLocalTimeOfBirth.Year + 1;
        }
        else {
            astrologicalYear = trueLocalTimeOfBirth.Year - 1;
        }
        return astrologicalYear;
    }

    [Encrypt]
    public static double CalculateEquationOfTime(System.DateTime dateTime) {
        //Equation of time
        // https://en.wikipedia.org/wiki/Equation_of_time
        // 4th of january - the minimal year day

        System.DateTime minYearDayDate = new System.DateTime(dateTime.Year, 1, 4);
        double d = 0;
        // d counts days since 4 January. Dates before 4 January count from 4 January of the
        // previous year, using a year of 365.242 days. Example: 2 January gives d = 365.242 − 4 +
        // 2 = 363.242, and 4 January itself leaves d at 0.
        if ((dateTime.DayOfYear - minYearDayDate.DayOfYear) < 0) {
            minYearDayDate = new System.DateTime(dateTime.Year - 1, 1, 4);
            d = 365.242 - minYearDayDate.DayOfYear + dateTime.DayOfYear;
        }
        else if ((dateTime.DayOfYear - minYearDayDate.DayOfYear) > 0) {
            d = dateTime.DayOfYear - minYearDayDate.DayOfYear;
        }
        
        // B is the elapsed part of the year in radians. The two sine terms give a correction in
        // minutes, which AdjustToEquationOfTime adds to the time.
        double B = 2 * System.Math.PI * d / 365.242;
        return (-7.655 * System.Math.Sin(B)) + (9.873 * System.Math.Sin(2 * B + 3.588));
    }
    
    [Encrypt]
    public static System.DateTime AdjustToEquationOfTime(System.DateTime dateTime) {
        // Fractional minutes are truncated toward zero, so a correction of −6.8 becomes −6
        // minutes, and no seconds are added.
        return dateTime.AddMinutes(System.Math.Truncate(CalculateEquationOfTime(dateTime)));
    }
    
    [Encrypt]
    public static System.DateTime ConvertToTrueLocalTime(UserData userData, TZ4Net.OlsonTimeZone srcTimeZone, bool notConsiderDST) {
        // The birth time is taken to UTC through the source zone first, so the equation of time is
        // evaluated on the UTC date.
        System.DateTime uniTimeOfBirth = srcTimeZone.ToUniversalTime(userData.TimeOfBirth);
        
        /* converting time of birth to True Local Time - based on Equation of Time */
        uniTimeOfBirth = AdjustToEquationOfTime(uniTimeOfBirth);
        
        /* additional adjusting of time of birth according to longitude and daylight saving time */
        int[] eastWestPrimeMeridians = new int[] { 0, 15, 30, 45, 60, 75, 90, 105, 120, 135, 150, 165, 180 };
        int[] westEastPrimeMeridians = new int[] { 0, 15, 30, 45, 60, 75, 90, 105, 120, 135, 150, 165 };
        int[] currentPrimeMeridians =
            (userData.LongitudeHemisphere == UserData.Longitude.Eastern
             ? eastWestPrimeMeridians : westEastPrimeMeridians);
        
        // Each 15 degrees of longitude is one hour. This index picks the meridian at or below the
        // longitude, and the remainder decides whether to round up to the next meridian.
        int primeMeridiatePosition = userData.LongitudeDegrees / 15;
        int tmpLongitudeDegrees = userData.LongitudeDegrees % 15;
        int tmpLongitudeMinutes = userData.LongitudeMinutes;
        // Longitudes more than 7°30' past a meridian are measured back from the next meridian.
        // Example: 23°10' E starts at meridian 15 with 8 degrees over, moves to meridian 30 and
        // becomes 6°50' short of it (7 degrees, less one because 50 minutes remain).
        if (tmpLongitudeDegrees != 0) {
            tmpLongitudeDegrees = userData.LongitudeDegrees - currentPrimeMeridians[primeMeridiatePosition];
            // No rounding up happens from the last meridian in the list, which keeps the index
            // inside the array.
            if (primeMeridiatePosition < (currentPrimeMeridians.GetLength(0) - 1)) {
                if (tmpLongitudeDegrees > 7) {
                    primeMeridiatePosition++;
                    tmpLongitudeDegrees = System.Math.Abs(userData.LongitudeDegrees - currentPrimeMeridians[primeMeridiatePosition]);
                    tmpLongitudeMinutes = System.Math.Abs(60 - userData.LongitudeMinutes);
                    if (tmpLongitudeMinutes > 0) {
                        tmpLongitudeDegrees--;
                    }
                }
                else if (tmpLongitudeDegrees == 7 && userData.LongitudeMinutes >= 30) {
                    primeMeridiatePosition++;
                    tmpLongitudeDegrees = System.Math.Abs(userData.LongitudeDegrees - currentPrimeMeridians[primeMeridiatePosition]);
                    tmpLongitudeMinutes = System.Math.Abs(60 - userData.LongitudeMinutes);
                    if (tmpLongitudeMinutes > 0) {
                        tmpLongitudeDegrees--;
                    }
                }
            }
        }

        // When daylight saving is to be ignored and the zone was in DST at birth, UTC is
        // recomputed with only the zone's standard offset, so the daylight shift stays in the
        // result. The equation of time is then applied again to this new value.
        if (notConsiderDST) {
            if (srcTimeZone.IsDaylightSavingTime(userData.TimeOfBirth)) {
                // very important to adjust only the prime meridiate - the position in the
                // Global Time Zone - It could NOT depend on the DST adjustments!
                uniTimeOfBirth = AdjustToEquationOfTime(userData.TimeOfBirth.AddMilliseconds(srcTimeZone.RawUtcOffset.TotalMilliseconds * -1));
            }
        }

        /* additional adjusting by hours according to Longitude */
        System.DateTime tmpTime = userData.LongitudeHemisphere == UserData.Longitude.Eastern ?
            uniTimeOfBirth.AddHours(primeMeridiatePosition) : uniTimeOfBirth.AddHours(primeMeridiatePosition * -1);
        System.DateTime absoluteRightTime;
        
        /* additional adjusting by minutes according to Longitude rotating */    
        int minutesAdjustingBasedOnLongitude = tmpLongitudeDegrees * 4 + (tmpLongitudeMinutes / 15);
        // The sign depends on whether the longitude is past or short of the chosen meridian, and
        // the two hemispheres mirror each other.
        if (userData.LongitudeHemisphere == UserData.Longitude.Eastern) {
            if ((userData.LongitudeDegrees - currentPrimeMeridians[primeMeridiatePosition]) >= 0) {
                absoluteRightTime = tmpTime.AddMinutes(minutesAdjustingBasedOnLongitude);
            }
            else {
                absoluteRightTime = tmpTime.AddMinutes(minutesAdjustingBasedOnLongitude * -1);
            }
        }
        else {
            if ((userData.LongitudeDegrees - currentPrimeMeridians[primeMeridiatePosition]) >= 0) {
                absoluteRightTime = tmpTime.AddMinutes(minutesAdjustingBasedOnLongitude * -1);
            }
            else {
                absoluteRightTime = tmpTime.AddMinutes(minutesAdjustingBasedOnLongitude);
            }
        }

        // A final fixed correction chosen by longitude band: 1 minute for eastern longitudes up to
        // 75 degrees and western ones below 15, 2 minutes for western 15–104, and 3 minutes for
        // western 105 and beyond. Eastern longitudes above 75 degrees get none.
        System.DateTime trueLocalTimeOfBirth = absoluteRightTime;
        if (userData.LongitudeHemisphere == UserData.Longitude.Eastern) {
            if (userData.LongitudeDegrees <= 75) {
                trueLocalTimeOfBirth = absoluteRightTime.AddMinutes(1);
            }
        }
        else {
            if (userData.LongitudeDegrees < 15) {
                trueLocalTimeOfBirth = absoluteRightTime.AddMinutes(1);
            }
            else if (userData.LongitudeDegrees >= 15 && userData.LongitudeDegrees < 105) {
                trueLocalTimeOfBirth = absoluteRightTime.AddMinutes(2);
            }
            else {
                trueLocalTimeOfBirth = absoluteRightTime.AddMinutes(3);
            }
        }

        return trueLocalTimeOfBirth;
    }

    [Encrypt]
    private void CalculateYearlyAndDailyCycleNumbers(int year, UserData userData, ref int yearlyCycleNumber, ref int dailyCycleNumber) {
        if (userData.LatitudeHemisphere == UserData.Latitude.Southern) {
            CalculateYearlyAndDailyCycleNumbersForSouthernHemisphere(year, ref yearlyCycleNumber, ref dailyCycleNumber);
        }
        else {
            CalculateYearlyAndDailyCycleNumbersForNothernHemisphere(year, ref yearlyCycleNumber, ref dailyCycleNumber);
        }
    }

    [Encrypt]
    private void CalculateYearlyAndDailyCycleNumbersForNothernHemisphere(int year, ref int yearlyCycleNumber, ref int dailyCycleNumber) {
        // Counting starts at 1864 with year position 1 and day position 2. Each elapsed year moves
        // the year position by one and the day position by 5 or 6, because 365 and 366 days leave
        // remainders 5 and 6 modulo 60. Example: for 1866 the loop runs for 1864 and 1865, giving
        // year position 3. For years up to 1864 the starting values are returned unchanged.
        yearlyCycleNumber = 1;
        dailyCycleNumber = 2;
        for (int currentAstrologicalYear = 1864; currentAstrologicalYear < year; currentAstrologicalYear++) {
            yearlyCycleNumber++;
            if (IsLeapYear(currentAstrologicalYear)) {
                dailyCycleNumber = dailyCycleNumber + 6;
            }
            else {
                dailyCycleNumber = dailyCycleNumber + 5;
            }
            
            // Wrap-around keeps both positions in 1–60; one subtraction is enough because each
            // step adds at most 6.
            if (yearlyCycleNumber > 60) {
                yearlyCycleNumber = yearlyCycleNumber - 60;
            }
            
            if (dailyCycleNumber > 60) {
                dailyCycleNumber = dailyCycleNumber - 60;
            }
        }
    }

    [Encrypt]
    private void CalculateYearlyAndDailyCycleNumbersForSouthernHemisphere(int year, ref int yearlyCycleNumber, ref int dailyCycleNumber) {
        // Southern counterpart with the same stepping, but counting starts at 1869 with day
        // position 23.
        yearlyCycleNumber = 1;
        dailyCycleNumber = 23;
        for (int currentAstrologicalYear = 1869; currentAstrologicalYear < year; currentAstrologicalYear++) {
            yearlyCycleNumber++;
            if (IsLeapYear(currentAstrologicalYear)) {
                dailyCycleNumber = dailyCycleNumber + 6;
            }
            else {
                dailyCycleNumber = dailyCycleNumber + 5;
            }
            
            if (yearlyCycleNumber > 60) {
                yearlyCycleNumber = yearlyCycleNumber - 60;
            }
            
            if (dailyCycleNumber > 60) {
                dailyCycleNumber = dailyCycleNumber - 60;
            }
        }
    }

    [Encrypt]
    private int GetCelestialStemNumber(char celestialStem) {
        // Stem letters A–J map to fixed numbers by position, for example 'C' gives 8. Any other
        // character, including the '\0' placeholder, throws NotSupportedException.
        char[] chineseCelestialStemNumbering = new char[] {
            'A', 'B' , 'C', 'D', 'E', 
            'F', 'G', 'H', 'I', 'J'
        };
        //Grass, Tree, Fire, Earth, Earth (Mountain), Metal, Metal (Stock), Metal (Gold), Water, Water
        int[] chineseCelestialStemAssignedNumbers = new int[] {
            6, 2, 8, 7, 1, 9, 3, 4, 6, 2
        };
        
        int stemIndex = -1;
        
        for (int i = 0; i < chineseCelestialStemNumbering.GetLength(0); i++) {
            if (celestialStem == chineseCelestialStemNumbering[i]) {
                stemIndex = i;
                break;
            }
        }

        if (stemIndex == -1) {
            throw new System.NotSupportedException();
        }
        
        return chineseCelestialStemAssignedNumbers[stemIndex];
    }

    [Encrypt]
    private void GetHoraryBranchNumbers(char horaryBranch, ref int firstNumber, ref int secondNumber) {
        char[] chineseHoraryBranchNumbering = new char[] {
            'a', 'b', 'c', 'd', 'e', 'f',
            'g', 'h', 'i', 'j', 'k', 'l'
        };
        // Each branch a–l has two numbers, and the second is always five more than the first, so
        // one is odd and one even. Example: 'b' yields 5 and 10.
        int[,] assignedHoraryBranchNumbers = new int[,] {
            {1, 6}, {5, 10}, {3, 8}, {3, 8}, {5, 10}, {2, 7},
            {2, 7}, {5, 10}, {4, 9}, {4, 9}, {5, 10}, {1, 6}
        };
        
        int branchIndex = -1;
        
        for (int i = 0; i < chineseHoraryBranchNumbering.GetLength(0); i++) {
            if (horaryBranch == chineseHoraryBranchNumbering[i]) {
                branchIndex = i;
                break;
            }
        }

        if (branchIndex == -1) {
            throw new System.NotSupportedException();
        }
        
        firstNumber = assignedHoraryBranchNumbers[branchIndex, 0];
        secondNumber = assignedHoraryBranchNumbers[branchIndex, 1];
    }

    [Encrypt]
    private int CalculateDailyCycleValue(System.DateTime trueLocalTimeOfBirth) {
        // Starts at −1, adds the days of every preceding month and then the day of the month,
        // wrapping above 60 after each addition, so the result lies in 0–60. Example: 5 March 2001
        // gives −1 + 31 = 30, then + 28 = 58, then + 5 = 63, which wraps to 3. DaysInMonth uses
        // the Gregorian year, so February has 29 days in leap years.
        int res = -1;
        for (int month = 1; month < trueLocalTimeOfBirth.Month; month++) {
            res = res + System.DateTime.DaysInMonth(trueLocalTimeOfBirth.Year, month);
            if (res > 60) {
                res = res - 60;
            }
        }
        res = res + trueLocalTimeOfBirth.Day;
        if (res > 60) {
            res = res - 60;
        }
        return res;
    }

    [Encrypt]
    private void GetHourlyCelestialStemAndHoraryBranch(System.DateTime trueLocalTimeOfBirth, char celestialStemSymbol,
                                                       ref char hourlyCelestialStem, ref char hourlyHoraryBranch) {
        char[] chineseHourlyHoraryBranchNumbering = new char[] {
            'a', 'b', 'c', 'd', 'e', 'f',
            'g', 'h', 'i', 'j', 'k', 'l', 'a'
        };
        // Rows are two-hour bands and columns are the five day-stem pairs. Down each column the
        // stem advances one letter per band, wrapping from J to A. The thirteenth row continues
        // that sequence for births from 23:00 on.
        char[,] chineseHourlyCelestialStemNumbering = new char[,] {
            {'A', 'C', 'E', 'G', 'I'}, // A, F - first branch
            {'B', 'D', 'F', 'H', 'J'}, // B, G - first branch
            {'C', 'E', 'G', 'I', 'A'}, // C, H - first branch
            {'D', 'F', 'H', 'J', 'B'}, // D, I - first branch
            {'E', 'G', 'I', 'A', 'C'}, // E, J - first branch
            {'F', 'H', 'J', 'B', 'D'}, // A, F - first branch
            {'G', 'I', 'A', 'C', 'E'}, // B, G - first branch
            {'H', 'J', 'B', 'D', 'F'}, // C, H - first branch
            {'I', 'A', 'C', 'E', 'G'}, // D, I - first branch
            {'J', 'B', 'D', 'F', 'H'}, // E, J - first branch
            {'A', 'C', 'E', 'G', 'I'}, // A, F - first branch
            {'B', 'D', 'F', 'H', 'J'}, // B, G - first branch
            {'C', 'E', 'G', 'I', 'A'} // C, H - first branch
        };
        
        int firstBranchCelestialStem = 0;
        // Stems five apart share a column, so the day stem's pair (A/F, B/G and so on) alone
        // selects the column.
        if (celestialStemSymbol == 'A' || celestialStemSymbol == 'F') { firstBranchCelestialStem = 0; }
        else if (celestialStemSymbol == 'B' || celestialStemSymbol == 'G') { firstBranchCelestialStem = 1; }
        else if (celestialStemSymbol == 'C' || celestialStemSymbol == 'H') { firstBranchCelestialStem = 2; }
        else if (celestialStemSymbol == 'D' || celestialStemSymbol == 'I') { firstBranchCelestialStem = 3; }
        else if (celestialStemSymbol == 'E' || celestialStemSymbol == 'J') { firstBranchCelestialStem = 4; }
        else { throw new System.NotSupportedException(); }
        
        int i = 0;
        int branchIndex = -1;
        System.TimeSpan startTime = new System.TimeSpan(1, 0, 0);  // 01:00 (01:01 - 02:00)
        System.TimeSpan endTime = new System.TimeSpan(23, 0, 0);   // 23:00 (23:01 - 24:00)

        // Bands are found by their upper bound: before 01:00 is band 0 (branch a), 01:00 up to
        // 03:00 is band 1, and so on up to band 11, which ends at 23:00. A time exactly on a bound
        // goes to the later band. Example: 14:30 with day stem G falls in band 7, giving branch
        // 'h' and stem 'J'.
        while (startTime <= endTime) {
            if (trueLocalTimeOfBirth.TimeOfDay < startTime) {
                branchIndex = i;
                break;
            }
            else {
                startTime = startTime.Add(new System.TimeSpan(2, 0, 0));
                i++;
            }
        }
        
        // Times from 23:00 on pass every bound and take the last entry, which is branch 'a' again
        // with the stem from row 12.
        if (branchIndex == -1) {
            branchIndex = chineseHourlyHoraryBranchNumbering.GetLength(0) - 1;
        }

        hourlyCelestialStem = chineseHourlyCelestialStemNumbering[branchIndex, firstBranchCelestialStem];
        hourlyHoraryBranch = chineseHourlyHoraryBranchNumbering[branchIndex];
    }

    [Encrypt]
    private YearlySubcycle GetAstrologicalYearSubcycle(int astrologicalYear, UserData userData) {
        YearlySubcycle res;
        // The 60-year subcycles begin at the same years as the cycle counters: 1864 in the north
        // and 1869 in the south. Astrological years outside the 180 covered years throw
        // NotSupportedException, which also limits the years a divination can handle.
        if (userData.LatitudeHemisphere == UserData.Latitude.Southern) {
            if (astrologicalYear < 1869) {
                throw new System.NotSupportedException();
            }
            else if (astrologicalYear <= 1928) {
                res = YearlySubcycle.MiddleSubcycle;
            }
            else if (astrologicalYear <= 1988) {
                res = YearlySubcycle.LowerSubcycle;
            }
            else if (astrologicalYear <= 2048) {
                res = YearlySubcycle.UpperSubcycle;
            }
            else {
                throw new System.NotSupportedException();
            }
        }
        else {
            if (astrologicalYear < 1864) {
                throw new System.NotSupportedException();
            }
            else if (astrologicalYear <= 1923) {
                res = YearlySubcycle.UpperSubcycle;
            }
            else if (astrologicalYear <= 1983) {
                res = YearlySubcycle.MiddleSubcycle;
            }
            else if (astrologicalYear <= 2043) {
                res = YearlySubcycle.LowerSubcycle;
            }
            else {
                throw new System.NotSupportedException();
            }
        }
        return res;
    }
    
    [Encrypt]
    private Trigram GetHeavenlyTrigram(int heavenlyNumber, int astrologicalYear, YearlySubcycle astrologicalYearSubcycle, UserData userData) {
        // numbers from 1 to 50
        Trigram[] heavenlyTrigramsByHeavenlyNumber = new Trigram[] {
            Trigram.Kan, Trigram.Kun, Trigram.Chen, Trigram.Sun, Trigram.Unknown, Trigram.Chien, Trigram.Tui, Trigram.Ken, Trigram.Li, Trigram.Kan,
            Trigram.Kan, Trigram.Kun, Trigram.Chen, Trigram.Sun, Trigram.Unknown, Trigram.Chien, Trigram.Tui, Trigram.Ken, Trigram.Li, Trigram.Kun,
            Trigram.Kan, Trigram.Kun, Trigram.Chen, Trigram.Sun, Trigram.Unknown, Trigram.Kan, Trigram.Kun, Trigram.Chen, Trigram.Sun, Trigram.Unknown,
            Trigram.Chien, Trigram.Tui, Trigram.Ken, Trigram.Li, Trigram.Kan, Trigram.Kan, Trigram.Kun, Trigram.Chen, Trigram.Sun, Trigram.Unknown,
            Trigram.Chien, Trigram.Tui, Trigram.Ken, Trigram.Li, Trigram.Kun, Trigram.Kan, Trigram.Kun, Trigram.Chen, Trigram.Sun, Trigram.Unknown
        };
        // The table is indexed by heavenlyNumber − 1 for sums 1–50. The entries for 5, 15, 25, 30,
        // 40 and 50 are Unknown and are resolved below from the subcycle, the sex and, in the
        // middle subcycle, the year polarity. Example: 25 for a male in the middle subcycle, in a
        // year IsPositiveYear accepts, gives Ken.
        Trigram res = heavenlyTrigramsByHeavenlyNumber[heavenlyNumber - 1];
        if (res == Trigram.Unknown) {
            if (astrologicalYearSubcycle == YearlySubcycle.UpperSubcycle) {
                // old age period of cycle of 60 years
                res = (userData.Sex == Gender.Male ? Trigram.Ken : Trigram.Kun);
            }
            else if (astrologicalYearSubcycle == YearlySubcycle.MiddleSubcycle) {
                if (userData.Sex == Gender.Male) {
                    res = IsPositiveYear(astrologicalYear) ? Trigram.Ken : Trigram.Kun;
                }
                else {
                    res = IsPositiveYear(astrologicalYear) ? Trigram.Kun : Trigram.Ken;
                }
            }
            else {
                // young period of cycle of 60 years
                res = (userData.Sex == Gender.Male ? Trigram.Li : Trigram.Tui);
            }
        }
        return res;
    }

    [Encrypt]
    private Trigram GetEarthlyTrigram(int earthlyNumber) {
        // Chosen by the last digit of the even sum, while multiples of ten go by their tens digit.
        // Examples: 34 gives Sun, 40 gives Kan, 50 gives Kun. Zero and odd values throw
        // NotSupportedException.
        Trigram res = Trigram.Unknown;
        if (earthlyNumber % 10 == 2) {
            res = Trigram.Kun;
        }
        else if (earthlyNumber % 10 == 4) {
            res = Trigram.Sun;
        }
        else if (earthlyNumber % 10 == 6) {
            res = Trigram.Chien;
        }
        else if (earthlyNumber % 10 == 8) {
            res = Trigram.Ken;
        }
        else if (earthlyNumber % 10 == 0) {
            if (earthlyNumber / 10 == 1 || earthlyNumber / 10 == 4) {
                res = Trigram.Kan;
            }
            else if (earthlyNumber / 10 == 2 || earthlyNumber / 10 == 5) {
                res = Trigram.Kun;
            }
            else if (earthlyNumber / 10 == 3 || earthlyNumber / 10 == 6) {
                res = Trigram.Chen;
            }
            else {
                throw new System.NotSupportedException();
            }
        }
        else {
            throw new System.NotSupportedException();
        }
        return res;
    }
    
    [Encrypt]
    private int GetHexagramNumber(Trigram heavenlyTrigram, Trigram earthlyTrigram,
                                  int astrologicalYear, UserData userData) {
        int[,] hexagramsMatrixOrder = new int[,] {
            {  1, 34,  5, 26, 11,  9, 14, 43 },
            { 25, 51,  3, 27, 24, 42, 21, 17 },
            {  6, 40, 29,  4,  7, 59, 64, 47 },
            { 33, 62, 39, 52, 15, 53, 56, 31 },
            { 12, 16,  8, 23,  2, 20, 35, 45 },
            { 44, 32, 48, 18, 46, 57, 50, 28 },
            { 13, 55, 63, 22, 36, 37, 30, 49 },
            { 10, 54, 60, 41, 19, 61, 38, 58 }
        };
        Trigram heavenlyTrigramScr = Trigram.Unknown;
        Trigram earthlyTrigramScr = Trigram.Unknown;
        
        // A male in a year IsPositiveYear accepts, or a female in one it rejects, keeps the
        // trigrams as given; the other two cases swap them. The earthly slot picks the matrix row
        // and the heavenly slot picks the column.
        if (userData.Sex == Gender.Male) {
            heavenlyTrigramScr = IsPositiveYear(astrologicalYear) ? heavenlyTrigram : earthlyTrigram;
            earthlyTrigramScr = IsPositiveYear(astrologicalYear) ? earthlyTrigram : heavenlyTrigram;
        }
        else {
            heavenlyTrigramScr = IsPositiveYear(astrologicalYear) ? earthlyTrigram : heavenlyTrigram;
            earthlyTrigramScr = IsPositiveYear(astrologicalYear) ? heavenlyTrigram : earthlyTrigram;
        }
        
        // The Trigram values of the eight trigrams must be 1–8 in the matrix order; a value
        // outside 1–8 indexes outside the 8×8 matrix and throws.
        return hexagramsMatrixOrder[(int)earthlyTrigramScr - 1, (int)heavenlyTrigramScr - 1];
    }
}
}
