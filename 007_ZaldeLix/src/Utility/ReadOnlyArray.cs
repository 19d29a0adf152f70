/*
 * Wraps an array and a length in a value type that exposes only the first Length items for
 * reading, without copying them. The indexer checks against Length rather than the array size, and
 * the enumerator walks the same range. Writes made to the wrapped array through other references
 * still show through.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace ZaldeLix.Utility
{
	public struct ReadOnlyArray<T> : IEnumerable<T>
	{
		#region Properties
		public int Length { get; }
		private T[] Array { get; }
		#endregion

		#region Constructor
		public ReadOnlyArray(T[] array) : this(array, array.Length)
		{
		}
		public ReadOnlyArray(T[] array, int length)
		{
			Array = array;
			Length = length;
		}
		#endregion

		#region Indexers
		public T this[int index]
		{
			get
			{
				if (index < 0 || index >= Length) throw new IndexOutOfRangeException();
				return Array[index];
			}
		}
		#endregion

		#region Methods
		public T[] Clone()
		{
			// This copies only the first Length items of the backing array.
			var result = new T[Length];
			System.Array.Copy(Array, result, Length);
			return result;
		}

		public IEnumerator<T> GetEnumerator()
		{
			return new ReadOnlyArrayEnumerator(Array, Length);
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
		#endregion


		#region Nested Enumerator
		public struct ReadOnlyArrayEnumerator : IEnumerator<T>
		{
			#region Properties
			private T[] Array { get; set; }
			private int Index { get; set; }

			private int Length { get; }
			#endregion

			#region Constructors
			public ReadOnlyArrayEnumerator(T[] array, int length)
			{
				Array = array;
				Length = length;
				Index = -1;
			}
			#endregion

			#region Methods
			public T Current => Array[Index];
			object IEnumerator.Current => Current;

			public void Dispose()
			{
				Array = null;
			}

			public bool MoveNext()
			{
				// After the end, Index is pinned at the last item. Repeated MoveNext calls keep
				// returning false, and Current stays in range whenever Length is at least one.
				if (++Index >= Length)
				{
					Index = Length - 1;
					return false;
				}
				return true;
			}

			public void Reset()
			{
				Index = -1;
			}
			#endregion
		}
		#endregion
	}
}
