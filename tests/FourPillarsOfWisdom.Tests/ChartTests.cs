using System;
using HoMapLoMap;
using Xunit;

namespace FourPillarsOfWisdom.Tests
{
    /// <summary>
    /// The chart of a birth, as PillarsUseCases makes it for every view.
    /// </summary>
    public class ChartTests
    {
        private static HoMapLoMapDivination Chart(DateTime birth, string timeZone, int degrees, int minutes, UserData.Longitude longitude, UserData.Latitude latitude, bool notConsiderDST = false)
        {
            UserData userData = new UserData();
            userData.NotConsiderDST = notConsiderDST;
            userData.TimeOfBirth = birth;
            userData.TimeZoneName = timeZone;
            userData.TimeZoneType = UserData.TimezoneNameType.Olson;
            userData.LongitudeDegrees = degrees;
            userData.LongitudeMinutes = minutes;
            userData.LongitudeHemisphere = longitude;
            userData.LatitudeHemisphere = latitude;
            userData.Sex = HoMapLoMapBase.Gender.Male;
            HoMapLoMapDivination divination = new HoMapLoMapDivination();
            divination.MakeDivination(userData);
            return divination;
        }

        [Fact]
        public void NorthernBirthGivesTheWholeChart()
        {
            // London, 20 May 1983 11:15 BST: 10:15 UTC, +3 minutes equation of time, +1 for 0°07' W.
            HoMapLoMapDivination chart = Chart(new DateTime(1983, 5, 20, 11, 15, 0), "Europe/London", 0, 7, UserData.Longitude.Western, UserData.Latitude.Nothern);

            Assert.Equal(new DateTime(1983, 5, 20, 10, 19, 0), chart.TrueLocalTimeOfBirth);
            Assert.Equal(1983, chart.AstrologicalYear);
            Assert.Equal(7, chart.ChineseMonth.ChineseSeasonNumber);
            Assert.Equal("Summer Begins", chart.ChineseMonth.ChineseSeasonName);
            Assert.Equal(4, chart.ChineseMonth.ChineseMonthNumber);
            Assert.Equal("2 1 6", chart.YearlyPillar.ToString());
            Assert.Equal("7 2 7", chart.MonthlyPillar.ToString());
            Assert.Equal("1 4 9", chart.DailyPillar.ToString());
            Assert.Equal("7 2 7", chart.HourlyPillar.ToString());
            Assert.Equal(39, chart.HeavenlyNumber);
            Assert.Equal(16, chart.EarthlyNumber);
            Assert.Equal(HoMapLoMapBase.YearlySubcycle.MiddleSubcycle, chart.AstrologicalYearSubcycle);
            Assert.Equal(44, chart.PreHeavenHexagram.HexagramNumber);
            Assert.Equal(1, chart.PreHeavenHexagram.ControlLineNumber);
            Assert.Equal(1, chart.LaterHeavenHexagram.HexagramNumber);
            Assert.Equal(4, chart.LaterHeavenHexagram.ControlLineNumber);
            Assert.Equal(1983, chart.PreHeavenYearlyCycles[0].m_AstrologicalYear);
            Assert.Equal(1, chart.PreHeavenYearlyCycles[0].m_AstrologicalAge);
            Assert.Equal(51, chart.PreHeavenYearlyCycles.Count);
            Assert.Equal(2034, chart.LaterHeavenYearlyCycles[0].m_AstrologicalYear);
            Assert.Equal(52, chart.LaterHeavenYearlyCycles[0].m_AstrologicalAge);
            Assert.Equal(54, chart.LaterHeavenYearlyCycles.Count);

            // The last earth segment runs on from line 3 of the 21-day one with line 4.
            UserData male = new UserData();
            male.Sex = HoMapLoMapBase.Gender.Male;
            DailyCyclesCollection days = new DailyCyclesCollection(chart.PreHeavenYearlyCycles[0], chart.AstrologicalYear, male);
            Assert.Equal(3, days[46][days[46].Count - 1].m_DailyCycleHexagramLineNumber);
            Assert.Equal(4, days[59][0].m_DailyCycleHexagramLineNumber);
            Assert.Equal(days[46].m_DailyCycleHexagram.HexagramNumber, days[59].m_DailyCycleHexagram.HexagramNumber);

            // Without a control line the subcycles are counted from line 1.
            HexagramLine firstLine = new HexagramLinesCollection(new Hexagram(1))[1];
            Assert.Equal(1, firstLine.m_InitialSubcycle);
            Assert.Equal(9, firstLine.m_FinalSubcycle);
        }

        [Fact]
        public void DaylightSavingTimeLeftOutKeepsTheEquationOfTime()
        {
            // 11:15 taken as GMT, +3 minutes equation of time, +1 for 0°07' W.
            HoMapLoMapDivination chart = Chart(new DateTime(1983, 5, 20, 11, 15, 0), "Europe/London", 0, 7, UserData.Longitude.Western, UserData.Latitude.Nothern, true);

            Assert.Equal(new DateTime(1983, 5, 20, 11, 19, 0), chart.TrueLocalTimeOfBirth);
        }

        [Fact]
        public void SouthernBirthBeforeSpringBeginsUsesThePreviousYearsTable()
        {
            // Sydney, 3 January 1990 08:00 AEDT: 07:01 true local time. The southern year begins at
            // the June solstice, and the term in force is the December solstice of 1989 (slot 22),
            // which the southern names call "Summer Solstice".
            HoMapLoMapDivination chart = Chart(new DateTime(1990, 1, 3, 8, 0, 0), "Australia/Sydney", 151, 12, UserData.Longitude.Eastern, UserData.Latitude.Southern);

            Assert.Equal(new DateTime(1990, 1, 3, 7, 1, 0), chart.TrueLocalTimeOfBirth);
            Assert.Equal(1989, chart.AstrologicalYear);
            Assert.Equal(22, chart.ChineseMonth.ChineseSeasonNumber);
            Assert.Equal(1989, chart.ChineseMonth.ChineseSeasonYear);
            Assert.Equal("Summer Solstice", chart.ChineseMonth.ChineseSeasonName);
            Assert.Equal(5, chart.ChineseMonth.ChineseMonthNumber);
        }

        [Fact]
        public void BirthAfterTheWinterSolsticeBelongsToTheNextAstrologicalYear()
        {
            // The 2000 winter solstice is on 21 December 13:37 UTC.
            HoMapLoMapDivination chart = Chart(new DateTime(2000, 12, 25, 12, 0, 0), "Asia/Shanghai", 121, 28, UserData.Longitude.Eastern, UserData.Latitude.Nothern);

            Assert.Equal(2001, chart.AstrologicalYear);
            Assert.Equal("Winter Solstice", chart.ChineseMonth.ChineseSeasonName);
            Assert.Equal(HoMapLoMapBase.YearlySubcycle.LowerSubcycle, chart.AstrologicalYearSubcycle);
        }

        [Fact]
        public void BirthOutsideTheTableBorrowsTheTermsOfAYearInside()
        {
            // 1920 is a leap year and borrows 1932's terms, restamped onto 1920.
            HoMapLoMapDivination chart = Chart(new DateTime(1920, 7, 1, 12, 0, 0), "America/New_York", 74, 0, UserData.Longitude.Western, UserData.Latitude.Nothern);

            Assert.Equal(1920, chart.AstrologicalYear);
            Assert.Equal(10, chart.ChineseMonth.ChineseSeasonNumber);
            Assert.Equal(HoMapLoMapBase.YearlySubcycle.UpperSubcycle, chart.AstrologicalYearSubcycle);
            Assert.Equal(1920, chart.PreHeavenYearlyCycles[0].m_AstrologicalYearBegin.Year + 1);
        }

        [Fact]
        public void BirthOutsideTheTimeZoneDataMakesNoChart()
        {
            HoMapLoMapDivination chart = Chart(new DateTime(1850, 6, 1, 12, 0, 0), "Europe/London", 0, 7, UserData.Longitude.Western, UserData.Latitude.Nothern);

            Assert.Equal(0, chart.AstrologicalYear);
            Assert.Null(chart.PreHeavenHexagram);
        }
    }
}
