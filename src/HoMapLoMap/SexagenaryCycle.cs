/*
 * Turns a position from 1 to 60 in the sixty-term cycle into a stem letter, a branch letter, a
 * polarity and numeric characteristics, read from parallel tables indexed by the position modulo
 * 10 and modulo 12.
 */
using System;

namespace HoMapLoMap {
	public class SexagenaryCycle {
		public char CelestialStem;
		public char HoraryBranch;
		public Polarities Polarity;
		public int CelestialStemCharacteristic;
		public int HoraryBranchFirstCharacteristic;
		public int HoraryBranchSecondCharacteristic;

		public enum Polarities {
			Negative,
			Positive
		}

		[IntelliProtectorService.attributes.Encrypt]
		public SexagenaryCycle(int cycleNumber) {
			// Zero, negative values and values above 60 throw NotSupportedException.
			if (cycleNumber <= 0 || cycleNumber > 60) {
				throw new NotSupportedException();
			}
			// Each table starts with its last element, so the modulo result indexes it directly:
			// cycle 1 gives 'A' and 'a', cycle 10 gives stem index 0 ('J'), and cycle 12 gives
			// branch index 0 ('l').
			char[] celestialStems = new char[] {'J', 'A', 'B', 'C', 'D', 'E', 'F', 'G', 'H', 'I'};
			char[] horaryBranches = new char[] {'l', 'a', 'b', 'c', 'd', 'e', 'f', 'g', 'h', 'i', 'j', 'k'};
			int[] celestialStemCharacteristics = new int [] {2, 6, 2, 8, 7, 1, 9, 3, 4, 6};
			int[,] horaryBranchCharacteristics = new int [,] {{1, 6}, {1, 6}, {5, 10}, {3, 8}, {3, 8}, {5, 10}, {2, 7}, {2, 7}, {5, 10}, {4, 9}, {4, 9}, {5, 10}};
			int celestialStemNumber = cycleNumber%celestialStems.GetLength(0);
			int horaryBranchNumber = cycleNumber%horaryBranches.GetLength(0);
			this.CelestialStem = celestialStems[celestialStemNumber];
			this.HoraryBranch = horaryBranches[horaryBranchNumber];
			// Odd positions are Positive; for example, cycle 11 gives stem 'A' (11%10=1), branch
			// 'k' (11%12=11) and Positive, so ToString returns "Ak+".
			this.Polarity = cycleNumber%2==0 ? Polarities.Negative : Polarities.Positive;
			this.CelestialStemCharacteristic = celestialStemCharacteristics[celestialStemNumber];
			this.HoraryBranchFirstCharacteristic = horaryBranchCharacteristics[horaryBranchNumber, 0];
			this.HoraryBranchSecondCharacteristic = horaryBranchCharacteristics[horaryBranchNumber, 1];
		}

		[IntelliProtectorService.attributes.Encrypt]
		public override string ToString() {
			return this.CelestialStem.ToString()+this.HoraryBranch.ToString()+(this.Polarity == Polarities.Positive ? "+" : "-");
		}
	}
}
