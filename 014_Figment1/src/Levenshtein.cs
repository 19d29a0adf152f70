/// <summary>
/// Helper class for comparing strings for similarity.
/// </summary>
public static class Levenshtein
{
	/// <summary>
	/// Calculates the similarity between two strings as a value
	/// between 0 and 100, where 0 is perfectly similar.
	/// This is done with a <a href="https://en.wikipedia.org/wiki/Levenshtein_distance">Levenshtein distance</a>.
	/// </summary>
	/// <returns>The distance.</returns>
	/// <param name="origin">Origin.</param>
	/// <param name="destination">Destination.</param>
	public static int Distance (string origin, string destination)
	{
		// Result is the edit distance scaled by the longer length, so 100 means completely
		// different and 0 means equal. Example: "cat" and "cut" differ by one edit over length 3,
		// giving 100 * 1 / 3 = 33.
		int originLength = origin.Length;
		int destinationLength = destination.Length;

		// Both empty counts as identical; one empty is the maximum distance of 100.
		if (originLength == 0)
		{
			return destinationLength == 0 ? 0 : 100;
		}
		if (destinationLength == 0)
		{
			return 100;
		}

		int i, j;
		char destinationChar;
		int cost, tmpMin;

		// Only two rows are kept, so memory is linear in the origin length instead of origin times
		// destination.
		int[] prevContainer = new int[originLength + 1];
		int[] curContainer = new int[originLength + 1];

		for (i = 1; i <= originLength; i++)
		{
			prevContainer[i] = i;
		}

		for (j = 1; j <= destinationLength; j++)
		{
			curContainer[0] = j;
			destinationChar = destination[j - 1];
			for (i = 1; i <= originLength; i++)
			{
				// 0 indexing strikes back:
				// subtract 1 from indices when accessing anything!

				cost = (origin[i - 1] == destinationChar) ? 0 : 1;

				// Three-way min search
				tmpMin = prevContainer[i] + 1; // Deletion
				if (curContainer[i - 1] + 1 < tmpMin)
				{
					tmpMin = curContainer[i - 1] + 1; // Insertion
				}
				if (prevContainer[i - 1] + cost < tmpMin)
				{
					tmpMin = prevContainer[i - 1] + cost; // Substitution
				}

				// After the final swap the last computed row sits in prevContainer, which is why
				// the result reads from it.
				curContainer[i] = tmpMin;
			}
			// Swap rows
			int[] swap = prevContainer;
			prevContainer = curContainer;
			curContainer = swap;
		}

		int greatestLength = System.Math.Max(originLength, destinationLength);
		// Integer division truncates, so a distance of 2 over length 3 gives 66, not 67.
		return 100 * prevContainer[originLength] / greatestLength;
	}
}
