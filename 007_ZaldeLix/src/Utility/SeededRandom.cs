using System;
using UnityEngine;

namespace ZaldeLix.Utility
{
	public sealed class SeededRandom
	{
		#region Variables
		private System.Random systemRandom;
		#endregion

		#region Properties
		public int Seed { get; private set; }
		#endregion

		#region Constructor
		/// <summary>
		/// Generates a random seed using System.Guid.
		/// </summary>
		public SeededRandom()
		{
			// Without an explicit seed, the chosen seed is still kept in Seed so that a run can be
			// repeated.
			int seed = Guid.NewGuid().GetHashCode();
			systemRandom = new System.Random(seed);
			Seed = seed;
		}

		public SeededRandom(int seed)
		{
			systemRandom = new System.Random(seed);
			Seed = seed;
		}
		#endregion

		#region Methods
		public void SetSeed(int seed)
		{
			// A new generator is made, so the sequence starts over and matches a fresh SeededRandom
			// with the same seed.
			systemRandom = new System.Random(seed);
			Seed = seed;
		}

		/// <summary>
		/// Returns a random integer within the range [minInclusive, maxExclusive].
		/// </summary>
		public int Range(int minInclusive, int maxExclusive)
		{
			// System.Random.Next excludes the upper bound, and it throws when min is greater than
			// max.
			return systemRandom.Next(minInclusive, maxExclusive);
		}

		//[minInclusive . . maxExclusive]
		public float Range(float minInclusive, float maxExclusive)
		{
			// NextDouble lies in [0,1), so the result never reaches maxExclusive, barring float
			// rounding.
			float fraction = (float)systemRandom.NextDouble();
			float range = maxExclusive - minInclusive;
			return minInclusive + fraction * range;
		}
		#endregion
	}
}
