using IntelliProtectorService.attributes;

namespace HoMapLoMap {
	/// <summary>
	/// This class represents the general component of a pillar of wisdom (Li), which is a signal or formed character by heaven (xing象)
	/// in direct relationship to the minutes, hours or branch of the day (shi时), days, months of the year (Yue 月) or years of characteristic
	/// c of a sexagenary cycle of a period of time. Composed by a celestial stem and two horary branches according to the period,
	/// as follows:
	/// HOUR: a pillar indicating the Day(celestialStem) and Hour(horaryBranchFirstCharacteristic, horaryBranchSecondCharacteristic).
	/// DAY: a pillar indicating Year or Month(celestialStem), Day or branch of the Day(horaryBranchFirstCharacteristic,
	/// horaryBranchSecondCharacteristic).
	/// </summary>
	public struct PillarOfWisdom {
		/// <summary>
		/// The three ints are the numeric characteristics and the two chars are the stem and branch
		/// letters of a SexagenaryCycle.
		/// </summary>
		public int CelestialStem;
		public int FirstHoraryBranch;
		public int SecondHoraryBranch;
		public char CelestialStemLetter;
		public char HoraryBranchLetter;

		/// <summary>
		/// Both letters stay '\0' here. Only the SexagenaryCycle constructor fills them.
		/// </summary>
		[Encrypt]
		public PillarOfWisdom(int celestialStem, int firstHoraryBranch, int secondHoraryBranch) {
			CelestialStem = celestialStem;
			FirstHoraryBranch = firstHoraryBranch;
			SecondHoraryBranch = secondHoraryBranch;
			CelestialStemLetter = '\0';
			HoraryBranchLetter = '\0';
		}

		[Encrypt]
		public PillarOfWisdom(SexagenaryCycle sexagenaryCycle) {
			CelestialStem = sexagenaryCycle.CelestialStemCharacteristic;
			FirstHoraryBranch = sexagenaryCycle.HoraryBranchFirstCharacteristic;
			SecondHoraryBranch = sexagenaryCycle.HoraryBranchSecondCharacteristic;
			CelestialStemLetter = sexagenaryCycle.CelestialStem;
			HoraryBranchLetter = sexagenaryCycle.HoraryBranch;
		}

		[Encrypt]
		override public string ToString() {
			// Numbers only, without the letters. Stem 3 with branches 5 and 7 gives "3 5 7".
			return CelestialStem.ToString() + " " + FirstHoraryBranch.ToString() + " " + SecondHoraryBranch.ToString();
		}
	}
}
