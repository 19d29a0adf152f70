/*
 * Sequence helpers that format, count, copy, project, flatten and filter sequences. Each
 * IEnumerable overload fetches one enumerator and hands it to the matching IEnumerator overload,
 * which walks it forward from its current position. Count and ToArray skip that walk for arrays
 * and List<T>. Select, SelectMany and Where are lazy iterators.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace ZaldeLix.Utility.EnumeratorExtensions
{
    public static class EnumeratorExtensions
    {
        // E L E M E N T    S T R I N G

        public static string ToElementString<T>(this IEnumerable<T> enumerable)
        {
            return enumerable.ToElementString(", ");
        }

        public static string ToElementString<T>(this IEnumerable<T> enumerable, string seperator)
        {
            // The enumerator is taken here and walked to its end by the overload below.
            return enumerable.GetEnumerator().ToElementString(seperator);
        }

        public static string ToElementString<T>(this IEnumerator<T> enumerator)
        {
            return enumerator.ToElementString(", ");
        }

        /// <summary>
        /// The separator goes only between items, and a null item prints as NULL, so {1, null, 3}
        /// gives "1, NULL, 3" and an empty sequence gives "".
        /// </summary>
        public static string ToElementString<T>(this IEnumerator<T> enumerator, string seperator)
        {
            var sb = new StringBuilder();
            bool first = true;

            for (bool start = enumerator.MoveNext(); start; start = enumerator.MoveNext())
            {
                if (!first)
                {
                    sb.Append(seperator);
                }

                first = false;

                if (enumerator.Current != null)
                {
                    sb.Append(enumerator.Current.ToString());
                }
                else
                {
                    sb.Append("NULL");
                }
            }

            return sb.ToString();
        }

        // C O U N T

        public static int Count<T>(this IEnumerable<T> enumerable)
        {
            // Arrays and List<T> report their size directly; any other sequence is enumerated in
            // full to count it.
            if (enumerable.TryGetFastCount(out int count))
            {
                return count;
            }

            return enumerable.GetEnumerator().Count();
        }

        /// <summary>
        /// Returns false with count 0 for every type except T[] and List&lt;T&gt;.
        /// </summary>
        static bool TryGetFastCount<T>(this IEnumerable<T> enumerable, out int count)
        {
            count = 0;

            // Arrays have a fast acess for the count.
            if (enumerable is T[] array)
            {
                count = array.Length;
                return true;
            }

            // Lists have fast acess for the count.
            if (enumerable is List<T> list)
            {
                count = list.Count;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Counts only the items left after the enumerator's current position and leaves it
        /// exhausted.
        /// </summary>
        public static int Count<T>(this IEnumerator<T> enumerator)
        {
            int count = 0;

            while (enumerator.MoveNext())
            {
                count++;
            }

            return count;
        }

        // T O   A R R A Y

        public static T[] ToArray<T>(this IEnumerable<T> enumerable)
        {
            // The array is copied, so the caller can change the result without altering the
            // source.
            if (enumerable is T[] currentArray)
            {
                // Create a copy of the array.
                T[] newArray = new T[currentArray.Length];
                Array.Copy(currentArray, newArray, currentArray.Length);
                return newArray;
            }

            if (enumerable is List<T> currentList)
            {
                return currentList.ToArray();
            }

            return ToArray(enumerable.GetEnumerator());
        }

        /// <summary>
        /// Collects the remaining items into a list and then into an exact-size array.
        /// </summary>
        public static T[] ToArray<T>(this IEnumerator<T> enumerator)
        {
            var list = new List<T>();

            while (enumerator.MoveNext())
            {
                list.Add(enumerator.Current);
            }

            return list.ToArray();
        }

        // S E L E C T

        public static IEnumerable<U> Select<T, U>(this IEnumerable<T> enumerable, Func<T, U> selector)
        {
            // GetEnumerator runs when Select is called, not when the result is walked.
            return enumerable.GetEnumerator().Select(selector);
        }

        /// <summary>
        /// The returned sequence wraps one enumerator, so it can be walked only once; a second pass
        /// resumes the same, already finished enumerator. The selector runs one item at a time as
        /// the caller iterates.
        /// </summary>
        public static IEnumerable<U> Select<T, U>(this IEnumerator<T> enumerator, Func<T, U> selector)
        {
            while (enumerator.MoveNext())
            {
                yield return selector(enumerator.Current);
            }
        }

        // S E L E C T    M A N Y

        public static IEnumerable<U> SelectMany<T, U>(this IEnumerable<T> enumerable, Func<T, IEnumerable<U>> selector)
        {
            return enumerable.GetEnumerator().SelectMany(selector);
        }

        /// <summary>
        /// Calls the selector for each outer item only when iteration reaches it, and yields that
        /// item's inner sequence before moving on.
        /// </summary>
        public static IEnumerable<U> SelectMany<T, U>(this IEnumerator<T> enumerator, Func<T, IEnumerable<U>> selector)
        {
            while (enumerator.MoveNext())
            {
                foreach (U item in selector(enumerator.Current))
                {
                    yield return item;
                }
            }
        }

        // W H E R E

        public static IEnumerable<T> Where<T>(this IEnumerable<T> enumerator, Func<T, bool> condition)
        {
            return enumerator.GetEnumerator().Where(condition);
        }

        /// <summary>
        /// The condition is tested lazily for each item, and only items for which it returns true
        /// are yielded.
        /// </summary>
        public static IEnumerable<T> Where<T>(this IEnumerator<T> enumerator, Func<T, bool> condition)
        {
            while (enumerator.MoveNext())
            {
                if (condition(enumerator.Current))
                {
                    yield return enumerator.Current;
                }
            }
        }
    }
}
