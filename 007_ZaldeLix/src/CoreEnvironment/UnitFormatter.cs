/*
 * Turns raw byte and hertz counts into readable strings by picking the largest unit that keeps the
 * value at least one. Bytes step by 1024 and hertz by 1000, and the value prints with at most two
 * decimals.
 */
using System;

namespace ZaldeLix.CoreEnvironment
{
	public static class UnitFormatter
	{
        private const string FORMAT = "{0:0.##} {1}";

		private static string Format (long value, long kilo, string[] units)
		{
			return Format (value, kilo, units, FORMAT);
		}

		private static string Format (long value, long kilo, string[] units, string format)
		{
			// The unit index is the floored base-kilo logarithm of the magnitude, capped at the
			// last unit, and zero is forced to index 0. For example, 1536 bytes gives log1024 ≈
			// 1.06, so index 1, value 1.5 and the string "1.5 KB".
			int unitIndex = value == 0 ? 0 : (int) Math.Min (Math.Abs (Math.Log ((double) Math.Abs (value), kilo)), units.Length - 1);
			double unitValue = value / (Math.Pow (kilo, unitIndex));

			return string.Format (format, unitValue, units[unitIndex]);
		}
		
		public static class Byte
		{
			private const long KILO = 1024;

			private static readonly string[] UNITS;

			static Byte ()
			{
				UNITS = new string[]
				{
					"B",
					"KB",
					"MB",
					"GB",
					"TB",
					"PB",
					"EB",
					"ZB",
					"YB"
				};
			}

			public static string FromMegaBytes (long megaByteCount)
			{
				return FromBytes (megaByteCount * 1048576);
			}

			public static string FromBytes (long byteCount)
			{
				return Format (byteCount, KILO, UNITS);
			}
		}

		public static class Hertz
		{
			private const long KILO = 1000;

			private static readonly string[] UNITS;

			static Hertz ()
			{
				UNITS = new string[]
				{
					"Hz",
					"kHz",
					"MHz",
					"GHz",
					"THz",
					"PHz",
					"EHz",
					"ZHz",
					"YHz"
				};
			}

			public static string FromMegaHertz (long megaHertz)
			{
				return FromHertz (megaHertz * 1000000);
			}

			public static string FromHertz (long hertz)
			{
				return Format (hertz, KILO, UNITS);
			}
		}
	}
}
