/*
 * Interpolatees keyed by int id: enumerable as id pairs, with indexer, ContainsId and
 * TryGetInterpolatee lookups.
 */
using System.Collections.Generic;

namespace ZaldeLix.Interpolation
{
    public interface IInterpolateeCollection : IEnumerable<KeyValuePair<int, IInterpolatee>>
    {
        IInterpolatee this[int id] { get; }
        
        bool ContainsId(int id);

        bool TryGetInterpolatee(int id, out IInterpolatee interpolatee);
    }
}
