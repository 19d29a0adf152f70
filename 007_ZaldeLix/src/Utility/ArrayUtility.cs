/*
 * Helpers that grow, shrink and edit arrays passed by ref, replacing the caller's array through
 * Array.Resize or a new array. Insert and Add open a gap by resizing and then shifting the tail
 * right with an overlapping Array.Copy. Removals shift the tail left and then drop the last slot.
 * The range Insert stages elements in one shared static buffer, so two threads must not run it at
 * once.
 */
using System;
using System.Collections.Generic;

namespace ZaldeLix.Utility
{
	public static class ArrayUtility
	{
		/// <summary>
		/// Shared staging list for the range Insert; it is cleared at the end of each call.
		/// </summary>
		private static readonly List<object> BUFFER = new List<object>( );

		public static void Add<T>( ref T[ ] array, T element )
		{
			Insert( ref array, array.Length, element );
		}

		public static void AddFirst<T>( ref T[ ] array, T element )
		{
			Insert( ref array, 0, element );
		}

		public static void Insert<T>( ref T[ ] array, int index, T element )
		{
			// An index past the end grows the array to index + 1 and leaves default values in
			// between. Example: length 3 and index 5 resize to 6, copy nothing, then set slot 5.
			var length = Math.Max( array.Length + 1, index + 1 );
			Array.Resize( ref array, length );
			// Moves the elements from index onward one slot right; Array.Copy handles the
			// overlapping ranges correctly.
			Array.Copy( array, index, array, index + 1, array.Length - 1 - index );
			array[ index ] = element;
		}

		public static void Insert<T>( T[ ] source, int sourceIndex, ref T[ ] destination, int destinationIndex,
			int count )
		{
			// Source elements are staged in the buffer, destination is then resized and its tail
			// shifted, and the staged items are written into the gap.
			CopyToBuffer( source, sourceIndex, count, BUFFER );

			var oldLength = destination.Length;
			Array.Resize( ref destination, oldLength + count );

			// Example: destination length 4, destinationIndex 1 and count 2 resize to 6, move
			// elements 1..3 to 3..5, and fill slots 1 and 2 from the buffer.
			Array.Copy( destination, destinationIndex, destination, destinationIndex + count,
				oldLength - destinationIndex );

			CopyFromBuffer( BUFFER, destination, destinationIndex );

			BUFFER.Clear( );
		}

		private static void CopyToBuffer<T>( T[ ] source, int sourceIndex, int count, List<object> destination )
		{
			for( var i = 0; i < count; i++ ) destination.Add( source[ sourceIndex + i ] );
		}

		private static void CopyFromBuffer<T>( List<object> source, T[ ] destination, int destinationIndex )
		{
			for( var i = 0; i < source.Count; i++ ) destination[ destinationIndex + i ] = ( T )source[ i ];
		}

		public static void RemoveLast<T>( ref T[ ] array )
		{
			// An empty array gives a new length of -1, which Array.Resize rejects with an
			// exception.
			Array.Resize( ref array, array.Length - 1 );
		}

		public static void Clear<T>( ref T[ ] array )
		{
			Array.Resize( ref array, 0 );
		}

		public static void RemoveIndex<T>( ref T[ ] array, int index )
		{
			// The last index needs no shift; RemoveLast just drops that slot.
			if( index != array.Length - 1 )
			{
				Array.Copy( array, index + 1, array, index, array.Length - index - 1 );
			}

			RemoveLast( ref array );
		}

		public static void RemoveIndex<T>( ref T[ ] array, int index, int count )
		{
			// count is clamped to the elements left after index. Example: length 5, index 3 and
			// count 4 remove 2 elements, leaving length 3.
			var actualCount = Math.Min( count, array.Length - index );
			var result = new T[array.Length - actualCount];

			Array.Copy( array, 0, result, 0, index );

			Array.Copy( array, index + actualCount, result, index, result.Length - index );

			array = result;
		}

		public static bool Remove<T>( ref T[ ] array, T element )
		{
			var index = array.IndexOf( element );
			if( index != -1 )
			{
				RemoveIndex( ref array, index );
				return true;
			}

			return false;
		}

		public static bool RemoveLast<T>( ref T[ ] array, T element )
		{
			var index = array.LastIndexOf( element );
			if( index != -1 )
			{
				RemoveIndex( ref array, index );
				return true;
			}

			return false;
		}

		/// <summary>
		/// Compares with EqualityComparer&lt;T&gt;.Default, while Remove goes through IndexOf and
		/// object.Equals. The array is replaced only when something matched.
		/// </summary>
		public static bool RemoveAll<T>( ref T[ ] array, T element )
		{
			var didRemove = false;
			var list = new List<T>( array.Length );
			for( var i = 0; i < array.Length; i++ )
			{
				if( !EqualityComparer<T>.Default.Equals( array[ i ], element ) )
				{
					list.Add( array[ i ] );
				}
				else
				{
					didRemove = true;
				}
			}

			if( didRemove )
			{
				array = list.ToArray( );
			}

			return didRemove;
		}

		public static bool ResizeToRemoveNullReferences<T>( ref T[ ] array ) where T : class
		{
			if( array == null ) return false;

			var updated = false;
			var targetIndex = 0;
			// Moves non-null elements toward the front in their original order, then trims the
			// array to their count; it is resized only when a null was found.
			for( var i = 0; i < array.Length; i++ )
			{
				if( array[ i ] == null )
				{
					updated = true;
				}
				else
				{
					if( i != targetIndex )
					{
						array[ targetIndex ] = array[ i ];
					}

					targetIndex++;
				}
			}

			if( updated ) Array.Resize( ref array, targetIndex );

			return updated;
		}

		/// <summary>
		/// The same instance, or two null arrays, count as equal. Elements are compared by
		/// reference first, then by IEquatable&lt;T&gt;.Equals.
		/// </summary>
		public static bool Equals<T>( T[ ] a, T[ ] b ) where T : IEquatable<T>
		{
			if( a == b ) return true;
			if( a == null || b == null ) return false;
			if( a.Length != b.Length ) return false;
			for( var i = 0; i < a.Length; i++ )
			{
				if( ReferenceEquals( a[ i ], b[ i ] ) ) continue;
				if( a[ i ] == null || b[ i ] == null || !a[ i ].Equals( b[ i ] ) )
				{
					return false;
				}
			}

			return true;
		}

		public static bool IsInRange<T>( this T[ ] array, int index )
		{
			return array != null && index >= 0 && index < array.Length;
		}
	}
}
