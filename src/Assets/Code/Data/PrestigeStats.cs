/*
 * Computes how many seeds can still be claimed from lifetime cash, after subtracting the seeds
 * already collected.
 */
using GalneZa.Pebble.Client.State;
using System;

namespace GalneZa.Pebble.Client.Assets.Code.Data
{
	class PrestigeStats
	{
		const double DENOMINATOR = 1E15;
		
		public static double CalculateAvailableSeeds(BusinessEmpire empire)
		{
			return CalculateAvailableSeeds(empire.LifetimeCash, empire.LifetimeSeed);
		}

		public static double CalculateAvailableSeeds(double totalCash, double collectedSeeds)
		{
			double scientificNotationCash = totalCash / DENOMINATOR;
			// Cash is scaled by 1E15 first: 4E15 cash gives 150 * sqrt(4) = 300 seeds, minus those
			// collected, which goes negative once collected exceeds that.
			return (150 * Math.Sqrt(scientificNotationCash)) - collectedSeeds;
		}
	}

	
}
