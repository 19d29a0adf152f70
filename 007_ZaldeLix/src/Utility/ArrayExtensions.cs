/*
 * Helpers for arrays: linear search, random pick, a recursive selection sort and an in-place
 * shuffle, with Unity's Random behind the random ones. Equality goes through object.Equals unless
 * a comparer is given, and searches return -1 when nothing matches.
 */
using System;
using Random = UnityEngine.Random;

namespace ZaldeLix.Utility
{
	public static class ArrayExtensions
	{
		public static int IndexOf<T>( this T[ ] array, T value )
		{
			for( var i = 0; i < array.Length; i++ )
			{
				if( !Equals( array[ i ], value ) ) continue;
				return i;
			}

			return -1;
		}
		
		public static int IndexOf<T>( this T[ ] array, T value, Func<T, T, bool> comparer )
		{
			for( var i = 0; i < array.Length; i++ )
			{
				if( !comparer( array[ i ], value ) ) continue;
				return i;
			}

			return -1;
		}

		public static int LastIndexOf<T>( this T[ ] array, T value )
		{
			for( var i = array.Length - 1; i >= 0; i-- )
			{
				if( !Equals( array[ i ], value ) ) continue;
				return i;
			}

			return -1;
		}

		public static bool Contains<T>( this T[ ] array, T value )
		{
			return !( IndexOf( array, value ) == -1 );
		}

		public static T GetRandomElement<T>( this T[ ] array )
		{
			// A null or empty array yields default(T). The int overload of Random.Range excludes
			// its upper bound, so any index from 0 to Length-1 can be picked.
			return array == null || array.Length < 1 ? default( T ) : array[ Random.Range( 0, array.Length ) ];
		}

		public static void SelectionSort<T>( this T[ ] array ) where T : IComparable<T>
		{
			SelectionSort( array, 0 );
		}

		public static void SelectionSort<T>( this T[ ] array, int offset ) where T : IComparable<T>
		{
			// Recursion stops once offset reaches the end. Each level handles one position, so the
			// call depth equals the array length.
			if( offset < 0 || offset >= array.Length ) return;

			var min = default( T );
			var minIndex = -1;
			for( var i = offset; i < array.Length; i++ )
			{
				var current = array[ i ];
				// A null element always replaces the current minimum when it is met. Example:
				// [3,1,2] at offset 0 picks 1 at index 1 and swaps it to give [1,3,2]; offset 1
				// then picks 2, giving [1,2,3].
				if( !( minIndex < 0 || ( object ) current == null || current.CompareTo( min ) < 0 ) ) continue;
				min = current;
				minIndex = i;
			}

			array[ minIndex ] = array[ offset ];
			array[ offset ] = min;
			SelectionSort( array, offset + 1 );
		}
		
		public static void Shuffle<T>( this T[] array ) {
			var maxIndex = array.Length;
			for( var a = 0; a < maxIndex; a++ ) {
				// b runs from a to maxIndex-1 and includes a itself, which gives a Fisher-Yates
				// shuffle.
				var b = Random.Range( a, maxIndex );
				var temp = array[ a ];
				array[ a ] = array[ b ];
				array[ b ] = temp;
			}
		}
	}
}
