/*
 * Looks up the 24 solar-term times for a year from an XML table embedded in the assembly and
 * returns them as a 24-element array, ordered by each season's number attribute. The times are
 * converted either into a given Olson time zone or, through
 * HoMapLoMapDivination.ConvertToTrueLocalTime, into the user's true local time. Years outside the
 * table's range are read from a substitute table year and then given back the requested year. The
 * single-season helpers find a name's position in ChineseSeasonNames, whose order depends on the
 * stored user's hemisphere, and use that position to index the yearly array.
 */
using System;
using System.Reflection;
using System.Xml;

using TZ4Net;
using FourPillarsOfWisdom;

namespace HoMapLoMap {
	public class ChineseCalendar : HoMapLoMapBase{
		#region class variables
		/// <summary>
		/// Supplies the hemisphere for ChineseSeasonNames and the caller data for the UserData
		/// overloads; it is dereferenced without a null check, so the constructor must receive a
		/// non-null value.
		/// </summary>
		private UserData m_UserData;
		#endregion

		[IntelliProtectorService.attributes.Encrypt]
		public ChineseCalendar(UserData userData) {
			m_UserData = userData;
		}

		/// <summary>
		/// The chinese season objects.
		/// </summary>
		public string[] ChineseSeasonNames{
			get {
				string[] northernNames = new string[24] {"Spring Begins", "Rain Water", "Excited Insects", "Vernal Equinox", "Clear and Bright", "Grain Rains", 
															"Summer Begins", "Grain Fills", "Grain in Ear", "Summer Solstice", "Slight Heat", "Great Heat",
															"Autumn Begins", "Limit of Heat", "White Dew", "Autumnal Equinox", "Cold Dew", "Hoar Frost Descends",
															"Winter Begins", "Little Snow", "Heavy Snow", "Winter Solstice", "Little Cold", "Severe Cold"};
				// The southern list is the northern one rotated by twelve entries, so the same
				// index names the term half a year away; for example index 0 is Spring Begins in
				// the north and Autumn Begins in the south.
				string[] southernNames = new string[24] {"Autumn Begins", "Limit of Heat", "White Dew", "Autumnal Equinox", "Cold Dew", "Hoar Frost Descends",
															"Winter Begins", "Little Snow", "Heavy Snow", "Winter Solstice", "Little Cold", "Severe Cold",
															"Spring Begins", "Rain Water", "Excited Insects", "Vernal Equinox", "Clear and Bright", "Grain Rains", 
															"Summer Begins", "Grain Fills", "Grain in Ear", "Summer Solstice", "Slight Heat", "Great Heat"};
				if (m_UserData.LatitudeHemisphere == UserData.Latitude.Southern) {
					return southernNames;
				} 
				else {
					return northernNames;
				}
			}
		}

		[IntelliProtectorService.attributes.Encrypt]
		public DateTime GetWinterSolsticeForYearGmtTimezone(int year) {
			// The GMT variants convert into OlsonTimeZone.DefaultUtcTimeZone and the
			// current-timezone variants into OlsonTimeZone.CurrentTimeZone; neither applies the
			// true-local-time conversion used by the UserData variants.
			return GetSeasonTimeForYear(year, "Winter Solstice", OlsonTimeZone.DefaultUtcTimeZone);
		}
		[IntelliProtectorService.attributes.Encrypt]
		public DateTime GetSummerSolsticeForYearGmtTimezone(int year) {
			return GetSeasonTimeForYear(year, "Summer Solstice", OlsonTimeZone.DefaultUtcTimeZone);
		}

		[IntelliProtectorService.attributes.Encrypt]
		public DateTime GetWinterSolsticeForYearCurrentTimezone(int year) {
			return GetSeasonTimeForYear(year, "Winter Solstice", OlsonTimeZone.CurrentTimeZone);
		}
		[IntelliProtectorService.attributes.Encrypt]
		public DateTime GetSummerSolsticeForYearCurrentTimezone(int year) {
			return GetSeasonTimeForYear(year, "Summer Solstice", OlsonTimeZone.CurrentTimeZone);
		}

		[IntelliProtectorService.attributes.Encrypt]
		public DateTime GetWinterSolstice(int year) {
			// Uses the stored UserData, so the result goes through the true-local-time conversion
			// in the UserData overload of GetHsiaCalendarForYear.
			return GetSeasonTimeForYear(year, "Winter Solstice", m_UserData);
		}
		[IntelliProtectorService.attributes.Encrypt]
		public DateTime GetSummerSolstice(int year) {
			return GetSeasonTimeForYear(year, "Summer Solstice", m_UserData);
		}

		[IntelliProtectorService.attributes.Encrypt]
		private DateTime GetSeasonTimeForYear(int year, string seasonName, UserData userData) {
			// The index is the name's position in the hemisphere-dependent list: Winter Solstice
			// is at 21 in the northern list and at 9 in the southern one. If no name matches, the
			// loop ends at 24 and indexing the 24-element array throws IndexOutOfRangeException.
			int seasonNumber = 0;
			for (int i=0; i < this.ChineseSeasonNames.GetLength(0); i++) {
				if (this.ChineseSeasonNames[i] == seasonName) {
					break;
				}
				seasonNumber++;
			}
			return this.GetHsiaCalendarForYear(year, userData)[seasonNumber];
		}

		[IntelliProtectorService.attributes.Encrypt]
		private DateTime GetSeasonTimeForYear(int year, string seasonName, OlsonTimeZone timezone) {
			// Same name lookup as the UserData overload; only the conversion target differs.
			int seasonNumber = 0;
			for (int i=0; i < this.ChineseSeasonNames.GetLength(0); i++) {
				if (this.ChineseSeasonNames[i] == seasonName) {
					break;
				}
				seasonNumber++;
			}
			return this.GetHsiaCalendarForYear(year, timezone)[seasonNumber];
		}

		/// <summary>
		/// Gets 24 seasons' times by given year and returns as DateTime[]
		/// </summary>
		/// <param name="year"></param>
		/// <returns></returns>
		[IntelliProtectorService.attributes.Encrypt]
		public DateTime[] GetHsiaCalendarForYear(int year) {
			// Delegates to the UserData overload with the stored user data, so callers such as
			// ChineseMonth receive times already converted to true local time.
			return this.GetHsiaCalendarForYear(year, m_UserData);
		}

		[IntelliProtectorService.attributes.Encrypt]
		private DateTime[] GetHsiaCalendarForYear(int year, OlsonTimeZone timezone) {
			bool chineseCalendarYearOutOfRange = false;
			int origYear = year;

			// Out-of-range years borrow a table year. A leap-year request gets the nearest leap
			// year inside the range, found by walking i inward from the limit; any other request
			// gets the limit itself. The requested year is put back on each season later.
			if (year > m_MaximumHsiaCalendarYear) {
				chineseCalendarYearOutOfRange = true;
				int i = m_MaximumHsiaCalendarYear;
				while (!IsLeapYear(i)) {
					i--;
				}
				if (!IsLeapYear(year)) {
					year = m_MaximumHsiaCalendarYear;
				}
				else {
					year = i;
				}
			}
			else if (year < m_MinimumHsiaCalendarYear) {
				chineseCalendarYearOutOfRange = true;
				int i = m_MinimumHsiaCalendarYear;
				while (!IsLeapYear(i)) {
					i++;
				}
				if (!IsLeapYear(year)) {
					year = m_MinimumHsiaCalendarYear;
				}
				else {
					year = i;
				}
			}

			// The embedded table is reloaded and parsed on every call; its resource name is
			// ResourceNames.ResourceModuleName followed by .HsiaCalendar.xml.
			XmlDocument hsiaCalendarXml = new XmlDocument();
			string resourceName = ResourceNames.ResourceModuleName + ".HsiaCalendar.xml";
			using (System.IO.Stream hsiaCalendarStream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName)) {
				hsiaCalendarXml.Load(hsiaCalendarStream);
			}
			XmlNode yearNode = null;
			// Compares each node's number attribute text with year.ToString(); the first match
			// wins, and a year with no matching node raises ArgumentException below.
			foreach (XmlNode node in hsiaCalendarXml.GetElementsByTagName("year")) {
				if (node.Attributes["number"].Value == year.ToString()) {
					yearNode = node;
					break;
				}
			}
			if (yearNode == null) {
				throw new ArgumentException("Cannot find year " + year.ToString());
			}

			DateTime[] resultArray = new DateTime[24];
			// The culture and Win32 time zone name on the first hsia element tell how the table's
			// date strings are written and in which zone they are stated.
			IFormatProvider format = new System.Globalization.CultureInfo(hsiaCalendarXml.GetElementsByTagName("hsia")[0].Attributes["culture"].Value, false);
			OlsonTimeZone specifiedTimeZone = TZ4Net.OlsonTimeZone.GetInstanceFromWin32Name(hsiaCalendarXml.GetElementsByTagName("hsia")[0].Attributes["timezone"].Value);
			// Only non-empty season children are stored, at index number minus 1, so season 1
			// lands in slot 0; a missing or empty season leaves its slot at default(DateTime).
			foreach (XmlNode node in yearNode.ChildNodes) {
				if (node.InnerText.Length > 0 && node.Name == "season") {
					DateTime seasonTime = new DateTime();
					// NoCurrentDateDefault keeps a string with no date part from taking today's
					// date.
					seasonTime = DateTime.Parse(node.InnerText, format, System.Globalization.DateTimeStyles.NoCurrentDateDefault);
					// Converts from the table's zone to the requested zone by their Olson names.
					seasonTime = OlsonTimeZone.Convert(specifiedTimeZone.Name, seasonTime, timezone.Name);
					if (chineseCalendarYearOutOfRange) {
						// This is a hack to get the correct month, day, hour and minute to be carried over to the mapped out-of-range year's season time.
						seasonTime = new DateTime(origYear, seasonTime.Month, seasonTime.Day, seasonTime.Hour, seasonTime.Minute, 0);
					}
					resultArray[System.Convert.ToInt32(node.Attributes["number"].Value)-1] = seasonTime;
				}
			}
			return resultArray;
		}

		/// <summary>
		/// Gets 24 seasons' times by given year and returns as DateTime[]
		/// </summary>
		/// <param name="year"></param>
		/// <returns></returns>
		[IntelliProtectorService.attributes.Encrypt]
		private DateTime[] GetHsiaCalendarForYear(int year, UserData userData) {
			// We need to keep track of whether the user's hsia calendar year is being recalculated because of an out-of-range year
			bool chineseCalendarYearOutOfRange = false;
			// We need to save the original year, because hack described below needs to know what the original year is
			int origYear = year;

			// Same range mapping as the time-zone overload.
			if (year > m_MaximumHsiaCalendarYear) {
				chineseCalendarYearOutOfRange = true;
				int i = m_MaximumHsiaCalendarYear;
				while (!IsLeapYear(i)) {
					i--;
				}
				if (!IsLeapYear(year)) {
					year = m_MaximumHsiaCalendarYear;
				}
				else {
					year = i;
				}
			}
			else if (year < m_MinimumHsiaCalendarYear) {
				chineseCalendarYearOutOfRange = true;
				int i = m_MinimumHsiaCalendarYear;
				while (!IsLeapYear(i)) {
					i++;
				}
				if (!IsLeapYear(year)) {
					year = m_MinimumHsiaCalendarYear;
				}
				else {
					year = i;
				}
			}

			XmlDocument hsiaCalendarXml = new XmlDocument();
			string resourceName = ResourceNames.ResourceModuleName + ".HsiaCalendar.xml";
			using (System.IO.Stream hsiaCalendarStream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName)) {
				hsiaCalendarXml.Load(hsiaCalendarStream);
			}
			XmlNode yearNode = null;
			foreach (XmlNode node in hsiaCalendarXml.GetElementsByTagName("year")) {
				if (node.Attributes["number"].Value == year.ToString()) {
					yearNode = node;
					break;
				}
			}
			if (yearNode == null) {
				throw new ArgumentException("Cannot find year " + year.ToString());
			}
			
			DateTime[] resultArray = new DateTime[24];
			IFormatProvider format = new System.Globalization.CultureInfo(hsiaCalendarXml.GetElementsByTagName("hsia")[0].Attributes["culture"].Value, false);
			foreach (XmlNode node in yearNode.ChildNodes) {
				if (node.InnerText.Length > 0 && node.Name == "season") {
					// Each season gets a fresh UserData holding the season time as its birth time,
					// the table's Win32 zone, and the caller's longitude and hemispheres, which
					// ConvertToTrueLocalTime then uses.
					UserData localUserData = new UserData();
					DateTime seasonTime = DateTime.Parse(node.InnerText, format, System.Globalization.DateTimeStyles.NoCurrentDateDefault);
					localUserData.TimeOfBirth = seasonTime;
					localUserData.TimeZoneName = hsiaCalendarXml.GetElementsByTagName("hsia")[0].Attributes["timezone"].Value;
					localUserData.TimeZoneType = UserData.TimezoneNameType.Win32;
					// Need to specify lat/long, for some reason Sun Times needs this
					localUserData.LongitudeDegrees = userData.LongitudeDegrees;
					localUserData.LongitudeMinutes = userData.LongitudeMinutes;
					localUserData.LongitudeHemisphere = userData.LongitudeHemisphere;
					localUserData.LatitudeHemisphere = userData.LatitudeHemisphere;

					OlsonTimeZone timeZone = OlsonTimeZone.GetInstanceFromWin32Name(localUserData.TimeZoneName);
					seasonTime = HoMapLoMapDivination.ConvertToTrueLocalTime(localUserData, timeZone, true);
					if (chineseCalendarYearOutOfRange) {
						// This is a hack to get the correct month, day, hour and minute to be carried over to the mapped out-of-range year's season time.
						seasonTime = new DateTime(origYear, seasonTime.Month, seasonTime.Day, seasonTime.Hour, seasonTime.Minute, 0);
					}
					resultArray[System.Convert.ToInt32(node.Attributes["number"].Value)-1] = seasonTime;
				}
			}
			return resultArray;
		}
	}
}
