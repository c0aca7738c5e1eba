using System;

namespace HoMapLoMap {
	/// <summary>
	/// Places a birth among the 24 solar terms and derives its month number, polarity, stem and
	/// branch from that term.
	/// </summary>
	public class ChineseMonth: HoMapLoMapBase {
		int m_ChineseSeasonNumber;
		int m_ChineseSeasonYear;
		ChineseCalendar m_ChineseCalendar;

		#region class variables
		private const int m_ChineseMonthTotal = 12;
		private UserData m_UserData;
		#endregion

		[IntelliProtectorService.attributes.Encrypt]
		public ChineseMonth(DateTime trueLocalTimeOfBirth, UserData userData) {
			m_UserData = userData;
			m_ChineseSeasonYear = trueLocalTimeOfBirth.Year;
			m_ChineseCalendar = new ChineseCalendar(userData);
			DateTime[] twentyFourSeasons = m_ChineseCalendar.GetHsiaCalendarForYear(m_ChineseSeasonYear);
			m_ChineseSeasonNumber = this.GetChineseSeason(twentyFourSeasons, trueLocalTimeOfBirth);
			// Zero means the birth precedes term 1 of its calendar year, so it belongs to a term
			// in the previous year's table and is searched again there.
			if (m_ChineseSeasonNumber == 0) {
				m_ChineseSeasonYear = trueLocalTimeOfBirth.Year - 1;
				DateTime[] lastYearTwentyFourSeasons = m_ChineseCalendar.GetHsiaCalendarForYear(m_ChineseSeasonYear);
				m_ChineseSeasonNumber = this.GetChineseSeason(lastYearTwentyFourSeasons, trueLocalTimeOfBirth);
			}
		}
		
		/// <summary>
		/// The season's number; spring is the first season.
		/// </summary>
		public int ChineseSeasonNumber {
			get {
				return m_ChineseSeasonNumber;
			}
		}

		/// <summary>
		/// The season's year.
		/// </summary>
		public int ChineseSeasonYear {
			get {
				return m_ChineseSeasonYear;
			}
		}

		/// <summary>
		/// Which Chinese month this person was born in.
		/// </summary>
		public int ChineseMonthNumber {
			get {
				// Two terms make one month: terms 1 and 2 give month 1, and terms 23 and 24 give
				// month 12. Southern births shift six months with wrap, so month 9 becomes 3.
				int monthNumber = (this.ChineseSeasonNumber+1)/2;
				if (m_UserData.LatitudeHemisphere == UserData.Latitude.Southern) {
					monthNumber += 6;
					if (monthNumber > ChineseMonth.m_ChineseMonthTotal) {
						monthNumber -= ChineseMonth.m_ChineseMonthTotal;
					}
				}
				return monthNumber;
			}
		}

		public string ChineseSeasonName {
			get {
				// ChineseSeasonNumber is 1-based, and the names list is already rotated for the
				// southern hemisphere.
				return m_ChineseCalendar.ChineseSeasonNames[ChineseSeasonNumber-1];
			}
		}

		public Polarity ChineseMonthPolarity {
			get {
				// Odd months are positive and even months negative.
				if (ChineseMonthNumber%2 == 0) {
					return Polarity.Negative;
				}
				else {
					return Polarity.Positive;
				}
			}
		}

		/// <summary>
		/// Gets the current season.
		/// </summary>
		/// <param name="twentyFourSeasons">The 24 seasonal times to compare to.</param>
		/// <param name="trueLocalTimeOfBirth">The person's true local time.</param>
		/// <returns>Returns the season in which the passed date is found.</returns>
		[IntelliProtectorService.attributes.Encrypt]
		private int GetChineseSeason(DateTime[] twentyFourSeasons, DateTime trueLocalTimeOfBirth) {
			// Returns the 1-based number of the term in force, which is the index of the first
			// term later than the birth. A birth between terms 3 and 4 stops at i = 3. A birth
			// exactly at a term's time falls in that term, and 0 means before term 1. Times are
			// assumed ascending.
			int i = 0;
			for (; i < twentyFourSeasons.GetLength(0); i++) {
				if (trueLocalTimeOfBirth < twentyFourSeasons[i]) {
					break;
				}
			}

			if (i == twentyFourSeasons.GetLength(0)) {
				return twentyFourSeasons.GetLength(0);
			}
			else {
				return i;
			}
		}

		[IntelliProtectorService.attributes.Encrypt]
		public int GetChineseSeasonNumber(string chineseSeasonName) {
			for (int i = 0; i < m_ChineseCalendar.ChineseSeasonNames.GetLength(0); i++) {
				if (m_ChineseCalendar.ChineseSeasonNames[i] == chineseSeasonName) {
					return i + 1;
				}
			}
			// Unknown names throw rather than returning a sentinel.
			throw new System.NotSupportedException();
		}

		[IntelliProtectorService.attributes.Encrypt]
		public char GetChineseMonthHoraryBranch() {
			// Month 1 maps to 'c', and months 11 and 12 wrap to 'a' and 'b'.
			char[] results = new char[] {'c', 'd', 'e', 'f', 'g', 'h', 'i', 'j', 'k', 'l', 'a', 'b'};
			return results[this.ChineseMonthNumber - 1];
		}

		/// <summary>
		/// Gets the celestial stem character for this person's birth month.
		/// </summary>
		/// <returns>Returns a celestial stem character. 
		/// A = Jia B = Yi C = Bing D = Ding E = Wu F = Ji G = Geng H = Xin I = Ren J = Gui.</returns>
		[IntelliProtectorService.attributes.Encrypt]
		public char GetChineseMonthCelestialStem(char yearCelestialStem) {
			//[24][5]
			//sorted according to the chart
			char[,] results = new char[,] {
				//Bing & Xin
				{'C', 'E', 'G', 'I', 'A'},
				{'C', 'E', 'G', 'I', 'A'},
				//Ding & Ren
				{'D', 'F', 'H', 'J', 'B'},
				{'D', 'F', 'H', 'J', 'B'},
				//Wu & Gui
				{'E', 'G', 'I', 'A', 'C'},
				{'E', 'G', 'I', 'A', 'C'},
				//Ji & Jia
				{'F', 'H', 'J', 'B', 'D'},
				{'F', 'H', 'J', 'B', 'D'},
				//Geng & Yi
				{'G', 'I', 'A', 'C', 'E'},
				{'G', 'I', 'A', 'C', 'E'},
				//Xin & Bing
				{'H', 'J', 'B', 'D', 'F'},
				{'H', 'J', 'B', 'D', 'F'},
				//Ren & Ding
				{'I', 'A', 'C', 'E', 'G'},
				{'I', 'A', 'C', 'E', 'G'},
				//Gui & Wu
				{'J', 'B', 'D', 'F', 'H'},
				{'J', 'B', 'D', 'F', 'H'},
				//Jia & Ji
				{'A', 'C', 'E', 'G', 'I'},
				{'A', 'C', 'E', 'G', 'I'},
				//Yi & Geng
				{'B', 'D', 'F', 'H', 'J'},
				{'B', 'D', 'F', 'H', 'J'},
				//Year ending in 0 Bing
				{'C', 'E', 'G', 'I', 'A'},
				// From the winter solstice (term 22) the astrological year, and so the year stem passed
				// in, is already the next one, so the last three rows sit one stem pair on.
				//Year ending in 1 Jia
				{'A', 'C', 'E', 'G', 'I'},
				//Year ending in 2 Yi
				{'B', 'D', 'F', 'H', 'J'},
				{'B', 'D', 'F', 'H', 'J'}
			};
			// Despite its name, row picks the column. Stems five apart (A and F, B and G, and so
			// on) share the same month stems.
			int row = 0;
			switch (yearCelestialStem) {
				case 'A':
				case 'F':
					row = 0;
					break;
				case 'B':
				case 'G':
					row = 1;
					break;
				case 'C':
				case 'H':
					row = 2;
					break;
				case 'D':
				case 'I':
					row = 3;
					break;
				case 'E':
				case 'J':
					row = 4;
					break;
				default:
					throw new NotSupportedException();
			}
			if (m_UserData.LatitudeHemisphere == UserData.Latitude.Southern) {
				// Southern births read the table twelve terms on, wrapping past 24: season 20
				// becomes 32, then 8, then row index 7.
				int chineseSeasonNumber = this.ChineseSeasonNumber + results.GetLength(0)/2;
				if (chineseSeasonNumber > results.GetLength(0)) {
					chineseSeasonNumber = chineseSeasonNumber - results.GetLength(0);
				}
				chineseSeasonNumber--;
				return results[chineseSeasonNumber, row];
			}
			else {
				// Rows are in term order, two per month, so the 1-based season number minus one
				// gives the row.
				return results[this.ChineseSeasonNumber - 1, row];
			}
		}

		[IntelliProtectorService.attributes.Encrypt]
		public string GetChineseMonthHoraryBranchAndCelestialStem(char yearCelestialStem) {
			// MM - Month Stem MMB - Month Branch
			// Pillar MM  MMB  D  DH
			return this.GetChineseMonthCelestialStem(yearCelestialStem).ToString() + this.GetChineseMonthHoraryBranch().ToString();
		}
	}
}
