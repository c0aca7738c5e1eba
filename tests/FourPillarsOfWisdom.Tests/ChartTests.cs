using System;
using HoMapLoMap;
using Xunit;
using Xunit.Abstractions;

namespace FourPillarsOfWisdom.Tests
{
    public class ChartTests
    {
        private readonly ITestOutputHelper m_Output;
        public ChartTests(ITestOutputHelper output) { m_Output = output; }

        internal static UserData Birth(DateTime time, string zone, int degrees, int minutes, UserData.Longitude longitude, UserData.Latitude latitude, HoMapLoMapBase.Gender sex)
        {
            UserData userData = new UserData();
            userData.TimeOfBirth = time;
            userData.TimeZoneName = zone;
            userData.TimeZoneType = UserData.TimezoneNameType.Olson;
            userData.LongitudeDegrees = degrees;
            userData.LongitudeMinutes = minutes;
            userData.LongitudeHemisphere = longitude;
            userData.LatitudeHemisphere = latitude;
            userData.Sex = sex;
            return userData;
        }

        [Theory]
        [InlineData(1983, 5, 20, 11, 15, "Europe/London", 0, 7, 0, 0)]
        [InlineData(1990, 1, 3, 8, 0, "Australia/Sydney", 151, 12, 1, 1)]
        [InlineData(2000, 12, 25, 12, 0, "Asia/Shanghai", 121, 28, 1, 0)]
        [InlineData(1920, 7, 1, 12, 0, "America/New_York", 74, 0, 0, 0)]
        public void Dump(int y, int mo, int d, int h, int mi, string zone, int deg, int min, int lon, int lat)
        {
            HoMapLoMapDivination div = new HoMapLoMapDivination();
            div.MakeDivination(Birth(new DateTime(y, mo, d, h, mi, 0), zone, deg, min, (UserData.Longitude)lon, (UserData.Latitude)lat, HoMapLoMapBase.Gender.Male));
            m_Output.WriteLine("TLT {0} AY {1} month {2} season {3} {4} H {5} E {6} Y {7} M {8} D {9} Hr {10} sub {11} pre {12}/{13} later {14}/{15} preCycles {16}..{17} laterCycles {18}..{19}",
                div.TrueLocalTimeOfBirth, div.AstrologicalYear, div.ChineseMonth.ChineseMonthNumber, div.ChineseMonth.ChineseSeasonNumber, div.ChineseMonth.ChineseSeasonName,
                div.HeavenlyNumber, div.EarthlyNumber, div.YearlyPillar, div.MonthlyPillar, div.DailyPillar, div.HourlyPillar, div.AstrologicalYearSubcycle,
                div.PreHeavenHexagram.HexagramNumber, div.PreHeavenHexagram.ControlLineNumber, div.LaterHeavenHexagram.HexagramNumber, div.LaterHeavenHexagram.ControlLineNumber,
                div.PreHeavenYearlyCycles[0].m_AstrologicalYear, div.PreHeavenYearlyCycles[div.PreHeavenYearlyCycles.Count-1].m_AstrologicalYear,
                div.LaterHeavenYearlyCycles[0].m_AstrologicalYear, div.LaterHeavenYearlyCycles[div.LaterHeavenYearlyCycles.Count-1].m_AstrologicalYear);
        }
    }
}
