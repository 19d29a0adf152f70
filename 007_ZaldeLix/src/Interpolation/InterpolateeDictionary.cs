using System.Collections;
using System.Collections.Generic;

namespace ZaldeLix.Interpolation
{
    /// <summary>
    /// Represents a collection of interpolatees that can be gathered using
    /// an id. This is useful when you have multiple interpolatees that you
    /// need to communicate over the network.
    /// </summary>
    public class InterpolateeDictionary : IInterpolateeCollection, IEnumerable<KeyValuePair<int, IInterpolatee>>
    {
        private Dictionary<int, IInterpolatee> interpolatees;

        public InterpolateeDictionary()
        {
            interpolatees = new Dictionary<int, IInterpolatee>();
        }

        /// <summary>
        /// A duplicate ID throws an exception. This method also makes the collection-initializer
        /// syntax work.
        /// </summary>
        public void Add(int id, IInterpolatee interpolatee)
        {
            interpolatees.Add(id, interpolatee);
        }

        public IEnumerator<KeyValuePair<int, IInterpolatee>> GetEnumerator()
        {
            return interpolatees.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public bool ContainsId(int id)
        {
            return interpolatees.ContainsKey(id);
        }

        public bool TryGetInterpolatee(int id, out IInterpolatee interpolatee)
        {
            return interpolatees.TryGetValue(id, out interpolatee);
        }

        public IInterpolatee this[int id]
        {
            get { return interpolatees[id]; }
        }
    }
}
