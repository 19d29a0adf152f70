using System;
using ZaldeLix.State;
using UnityEngine;

namespace ZaldeLix.Utility.Randomness
{
	/// <summary>
	/// Base random class.
	/// </summary>
	/// <seealso cref="ZaldeLix.Utility.Randomness.IRandom"/>
	public abstract class Random : IRandom
	{
		#region IState 

		public abstract void SetState (IReader reader);

		public abstract void GetState (IWriter writer);

		#endregion /IState

		public abstract ulong GetULong ();

		/// <summary>
		/// Gets a <see cref="double"/> with a value between [0, 1] inclusive.
		/// </summary>
		/// <returns>A <see cref="double"/> with a value between [0, 1] inclusive.</returns>
		public virtual double GetDouble ()
		{
			// Dividing by ulong.MaxValue maps the full range of GetULong onto 0 to 1, so both ends
			// can be returned.
			return GetULong() / (double) ulong.MaxValue;
		}

		public virtual float GetFloat ()
		{
			return (float) GetDouble ();
		}

		public virtual bool GetBool ()
		{
			// Uses only the lowest bit of the generated value.
			return GetULong () % 2 == 0;
		}

		public virtual bool GetBool (float trueWeight, float falseWeight)
		{
			float weightSum = trueWeight + falseWeight;
			// The roll runs from 0 to the sum inclusive, so a roll exactly equal to trueWeight
			// counts as true. With weights 1 and 3 the sum is 4 and rolls from 0 to 1 give true.
			return Range (weightSum) <= trueWeight;
		}

		public ulong Range (ulong min, ulong exclusiveMax)
		{
			ulong range = exclusiveMax - min;
			return Range (range) + min;
		}

		public ulong Range (ulong exclusiveMax)
		{
			// The modulo leaves a slight bias toward low values whenever exclusiveMax does not
			// evenly divide the ulong range.
			return GetULong () % exclusiveMax;
		}

		public double Range (double max)
		{
			return GetDouble () * max;
		}

		public double Range (double min, double max)
		{
			double range = max - min;
			return Range (range) + min;
		}

		public virtual float Range (float min, float max)
		{
			float range = max - min;
			return Range (range) + min;
		}

		public virtual float Range (float max)
		{
			return GetFloat () * max;
		}

		/// <summary>
		/// Get a random int in a range.
		/// </summary>
		/// <param name="min">The minimum value (inclusive)</param>
		/// <param name="exclusiveMax">The maximum value (exclusive)</param>
		/// <returns>An int in the range.</returns>
		public virtual int Range (int min, int exclusiveMax)
		{
			// Casting each bound to ulong before subtracting keeps the width right when min is
			// negative. For -5 to 5 the width is 10 after wrapping.
			ulong range = (ulong) (exclusiveMax) - (ulong) min;
			// Adding min back through long turns the offset into the signed result again.
			return (int) ((long) Range (range) + min);
		}

		/// <summary>
		/// Get a random int in a range.
		/// </summary>
		/// <param name="exclusiveMax">The maximum value (exclusive)</param>
		/// <returns>An int in the range.</returns>
		public virtual int Range (int exclusiveMax)
		{
			// Zero and negative maxima return 0 so the ulong cast below never sees a negative
			// value.
			if (exclusiveMax <= 0)
			{
				return 0;
			}

			return (int) Range ((ulong) exclusiveMax);
		}

		/// <summary>
		/// Given an array of weights, randomly select an index.
		/// </summary>
		/// <param name="weights">The array of weights</param>
		/// <returns>Random index</returns>
		public virtual int GetWeightedIndex (float[] weights)
		{
			if (weights == null)
			{
				throw new ArgumentNullException ("weights");
			}

			if (weights.Length < 1)
			{
				throw new IndexOutOfRangeException("Argument weights cannot be empty");
			}

			bool foundPositive = false;
			float weightSum = 0;
			// Only positive weights add to the sum, so zero and negative entries take no share of
			// the roll.
			for (int i = 0; i < weights.Length; i ++)
			{
				if (weights[i] > 0)
				{
					weightSum += weights[i];
					foundPositive = true;
				}
			}

			if (!foundPositive)
			{
				throw new ArgumentException("Argument weights must contain at least one positive weight", "weights");
			}

			float roll = Range (weightSum);
			float incrementalSum = 0;
			// The last index is never tested here; it is returned below when the running sum has
			// not reached the roll, which also absorbs float rounding. Checking weights[i] > 0
			// keeps a non-positive entry from being chosen when the running sum already covers the
			// roll.
			for (int i = 0; i < weights.Length - 1; i ++)
			{
				incrementalSum += weights [i];
				// With weights 1, 0 and 2 the sum is 3; a roll of 0.5 returns 0 and a roll of 2
				// returns 2.
				if (incrementalSum >= roll && weights [i] > 0)
				{
					return i;
				}
			}

			return weights.Length - 1;
		}

		/// <summary>
		/// Given an array, randomly select an element.
		/// </summary>
		/// <typeparam name="T">The type of the array.</typeparam>
		/// <param name="array">The array</param>
		/// <returns>A randomly selected element, or default if the array was null or empty.</returns>
		public virtual T GetElement<T> (T[] array)
		{
			if (array == null || array.Length < 1)
			{
				return default (T);
			}
			else if (array.Length == 1)
			{
				return array[0];
			}

			return array[Range (array.Length)];
		}

		/// <summary>
		/// Given an array of weights and an array, randomly select an element using the weights.
		/// </summary>
		/// <typeparam name="T">The type of the array.</typeparam>
		/// <param name="array">The array</param>
		/// <param name="weights">The weights of each element</param>
		/// <returns>A randomly selected element, or default if the array was null or empty.</returns>
		public virtual T GetElement<T> (T[] array, float[] weights)
		{
			if (array == null || array.Length < 1)
			{
				return default (T);
			}

			// Null or mismatched weights only throw once the array itself is known to be
			// non-empty.
			if (weights == null || weights.Length != array.Length)
			{
				throw new ArgumentOutOfRangeException ("Argument weights must be same length as argument array");
			}

			return array [GetWeightedIndex (weights)];
		}
	}
}
