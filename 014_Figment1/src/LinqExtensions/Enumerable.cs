/*
 * Each extension method passes its arguments straight to the matching System.Linq.Enumerable
 * method, so code that imports this namespace gets these operators without importing System.Linq.
 * None adds any logic, and the System.Linq result is returned as is, so lazy operators stay lazy.
 */
using System;
using System.Collections.Generic;

namespace LinqExtensions
{
    /// <summary>
    /// The LINQ operators the game calls through this namespace, handed on to System.Linq.
    /// </summary>
    public static class Enumerable
    {
        public static IEnumerable<T> Concat<T>(this IEnumerable<T> first, IEnumerable<T> second) => System.Linq.Enumerable.Concat(first, second);
        public static IEnumerable<T> Where<T>(this IEnumerable<T> source, Func<T, bool> predicate) => System.Linq.Enumerable.Where(source, predicate);
        public static IEnumerable<TResult> Select<T, TResult>(this IEnumerable<T> source, Func<T, TResult> selector) => System.Linq.Enumerable.Select(source, selector);
        public static IEnumerable<TResult> SelectMany<T, TResult>(this IEnumerable<T> source, Func<T, IEnumerable<TResult>> selector) => System.Linq.Enumerable.SelectMany(source, selector);
        /// <summary>
        /// On an empty sequence this returns default(T), which is null for reference types.
        /// </summary>
        public static T FirstOrDefault<T>(this IEnumerable<T> source) => System.Linq.Enumerable.FirstOrDefault(source);
        public static T FirstOrDefault<T>(this IEnumerable<T> source, Func<T, bool> predicate) => System.Linq.Enumerable.FirstOrDefault(source, predicate);
        public static bool Contains<T>(this IEnumerable<T> source, T value) => System.Linq.Enumerable.Contains(source, value);
        /// <summary>
        /// Yields the distinct elements of first that are not in second, using default equality:
        /// {1,1,2} except {2} gives {1}.
        /// </summary>
        public static IEnumerable<T> Except<T>(this IEnumerable<T> first, IEnumerable<T> second) => System.Linq.Enumerable.Except(first, second);
        /// <summary>
        /// Keeps the order in which elements are first seen and drops duplicates: {1,2} union {2,3}
        /// gives {1,2,3}.
        /// </summary>
        public static IEnumerable<T> Union<T>(this IEnumerable<T> first, IEnumerable<T> second) => System.Linq.Enumerable.Union(first, second);
        public static T[] ToArray<T>(this IEnumerable<T> source) => System.Linq.Enumerable.ToArray(source);
        public static List<T> ToList<T>(this IEnumerable<T> source) => System.Linq.Enumerable.ToList(source);
    }
}
