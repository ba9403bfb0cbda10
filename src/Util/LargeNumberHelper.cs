/*
 * Turns a double into display text: values under a threshold get grouped digits, with or without
 * two decimals, and larger values become a short mantissa plus a scale name taken from a lookup
 * list. All the public overloads except toPlainString lead into the four-argument toString, which
 * they give one million as the default threshold and cents shown by default.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace GalneZa.Pebble.Client.Util
{
	public class LargeNumberHelper
	{
		/// <summary>
		/// Default threshold for the shorter overloads, so values below one million are written out
		/// in full with an empty name.
		/// </summary>
		public const double MILLION = 1000000.0;

		public const double QUADRILLION = 1000000000000000.0;

		private const double HIDE_CENTS_VALUE = 99.995;

		private const string CENTS_FORMATTER = "N2";

		private const string PLAIN_FORMATTER = "N0";

		/// <summary>
		/// Shows up to three decimals and drops trailing zeros, so a mantissa of 12.34568 becomes
		/// "12.346" and 5.0 becomes "5".
		/// </summary>
		private const string MANTISSA_FORMATTER = "###.###";

		/// <summary>
		/// Entry i names 10 to the power 3i, so the index is the exponent divided by three; entry 0
		/// is empty for values under a thousand and entry 101 is the last.
		/// </summary>
		private static List<string> LARGE_NUMBER_NAMES = new List<string>(102)
		{
			string.Empty,
			"Thousand",
			"Million",
			"Billion",
			"Trillion",
			"Quadrillion",
			"Quintillion",
			"Sextillion",
			"Septillion",
			"Octillion",
			"Nonillion",
			"Decillion",
			"Undecillion",
			"Duodecillion",
			"Tredecillion",
			"Dankdecillion",
			"Quindecillion",
			"Sexdecillion",
			"Septendecillion",
			"Octodecillion",
			"Novemdecillion",
			"Vigintillion",
			"Unvigintillion",
			"Duovigintillion",
			"Trevigintillion",
			"Dankvigintillion",
			"Quinvigintillion",
			"Sexvigintillion",
			"Septenvigintillion",
			"Octovigintillion",
			"Novemvigintillion",
			"Trigintillion",
			"Untrigintillion",
			"Duotrigintillion",
			"Tretrigintillion",
			"Danktrigintillion",
			"Quintrigintillion",
			"Sextrigintillion",
			"Septentrigintillion",
			"Octotrigintillion",
			"Novemtrigintillion",
			"Bajillion",
			"Unbajillion",
			"Duobajillion",
			"Trebajillion",
			"Dankbajillion",
			"Quinbajillion",
			"Sexbajillion",
			"Septenbajillion",
			"Octobajillion",
			"Novembajillion",
			"Gazillion",
			"Ungazillion",
			"Duogazillion",
			"Tregazillion",
			"Dankgazillion",
			"Quingazillion",
			"Sexgazillion",
			"Septengazillion",
			"Octogazillion",
			"Novemgazillion",
			"Sexagintillion",
			"Unsexagintillion",
			"Duosexagintillion",
			"Tresexagintillion",
			"Danksexagintillion",
			"Quinsexagintillion",
			"Sexsexagintillion",
			"Septensexagintillion",
			"Octosexagintillion",
			"Novemsexagintillion",
			"Septuagintillion",
			"Unseptuagintillion",
			"Duoseptuagintillion",
			"Treseptuagintillion",
			"Dankseptuagintillion",
			"Quinseptuagintillion",
			"Sexseptuagintillion",
			"Septenseptuagintillion",
			"Octoseptuagintillion",
			"Novemseptuagintillion",
			"Octogintillion",
			"Unoctogintillion",
			"Duooctogintillion",
			"Treoctogintillion",
			"Dankoctogintillion",
			"Quinoctogintillion",
			"Sexoctogintillion",
			"Septenoctogintillion",
			"Octooctogintillion",
			"Novemoctogintillion",
			"Nonagintillion",
			"Unnonagintillion",
			"Duononagintillion",
			"Trenonagintillion",
			"Danknonagintillion",
			"Quinnonagintillion",
			"Sexnonagintillion",
			"Septennonagintillion",
			"Octononagintillion",
			"Novemnonagintillion",
			"Centillion"
		};

		public static string toUpperCaseString(double value, out string numberName)
		{
			string result = toString(value, MILLION, out numberName);
			// Only the name is upper-cased; the numeric text is returned as toString made it.
			numberName = numberName.ToUpper(CultureInfo.InvariantCulture);
			return result;
		}

		public static string toString(double value, out string numberName)
		{
			return toString(value, MILLION, out numberName);
		}

		public static string toPlainString(double value)
		{
			return value.ToString(PLAIN_FORMATTER, CultureInfo.InvariantCulture);
		}

		public static string toString(double value, double hideNamesBelow, out string numberName)
		{
			return toString(value, hideNamesBelow, false, out numberName);
		}

		public static string toString(double value, double hideNamesBelow, bool hideCents, out string numberName)
		{
			if (value < hideNamesBelow)
			{
				// From HIDE_CENTS_VALUE up, the cents format would round to "100.00", so those values
				// are shown without cents.
				if (value < HIDE_CENTS_VALUE && !hideCents)
				{
					numberName = string.Empty;
					// N2 with the invariant culture keeps two decimals, so 42.5 gives "42.50".
					return value.ToString(CENTS_FORMATTER, CultureInfo.InvariantCulture);
				}
				numberName = string.Empty;
				// Used from 99.995 up to the threshold, or below it when hideCents is set; 1234.6
				// gives "1,235".
				return value.ToString(PLAIN_FORMATTER, CultureInfo.InvariantCulture);
			}
			// The "E" format gives a one-digit mantissa rounded to seven significant digits and a
			// signed exponent, so 12345678 gives "1.234568E+007", split into "1.234568" and
			// "+007".
			string scientific = value.ToString("E");
			string[] parts = scientific.Split('E');
			double mantissa = double.Parse(parts[0]);
			int exponent = int.Parse(parts[1]);
			// Lowers the exponent to a multiple of three and moves the lost powers of ten into the
			// mantissa: exponent 7 leaves remainder 1, so exponent 6 and mantissa 12.34568 give
			// "12.346" with "Million".
			int remainder = exponent % 3;
			if (remainder > 0)
			{
				exponent -= remainder;
				for (int i = 0; i < remainder; i++)
				{
					mantissa *= 10.0;
				}
			}
			int nameIndex = exponent / 3;
			// Exponents of 306 and above have no entry, so the last name is used and the exponent
			// is logged.
			if (nameIndex >= LARGE_NUMBER_NAMES.Count)
			{
				nameIndex = LARGE_NUMBER_NAMES.Count - 1;
				Console.WriteLine("Number too large, exponent = " + exponent);
			}
			numberName = LARGE_NUMBER_NAMES[nameIndex];
			return mantissa.ToString(MANTISSA_FORMATTER, CultureInfo.InvariantCulture);
		}
	}
}
