using System;
using System.Collections.Generic;

namespace ZaldeLix.Utility
{
	/// <summary>
	/// A static class that allows for shuffling a list of elements using the Fisher-Yates method. To shuffle a list of generic elements, call the static Shuffle method. The function shuffles the supplied list in place. 
	///
	/// Based on The Hardest Problem in Computer Science:
	/// http://cs.stackexchange.com/questions/3426/what-are-best-practices-to-follow-while-using-fisher-yates-shuffling-algorithm
	/// http://answers.unity3d.com/questions/485361/using-systemrandom-shuffle-an-listt.html
	/// </summary>
	public static class FisherYatesShuffle
	{
		public static void Shuffle<T>(List<T> list)
		{
			Shuffle(list, null);
		}
		/// <summary>
		/// Shuffles in place. A list with fewer than two elements is left unchanged.
		/// </summary>
		public static void Shuffle<T>(List<T> list, SeededRandom randomInstance)
		{
			if (list.Count < 2)
				return;

			for (int i = list.Count - 1; i > 0; --i) {
				// The index is drawn from zero to i inclusive, so an element may stay where it is.
				// Excluding i would only produce cyclic permutations.
				int randomIndex = GetRandomIndex(randomInstance, 0, i);
				//If Index is the same then no need to swap
				if (randomIndex != i) {
					T instance = list[i];
					list[i] = list[randomIndex];
					list[randomIndex] = instance;
				}
			}
		}
		
		private static int GetRandomIndex(SeededRandom randomInstance, int min, int max)
		{
			if (randomInstance == null) 
				return UnityEngine.Random.Range(min, max + 1);
			return randomInstance.Range(min, max + 1);
		}
	}
}
