/*
 * Adapts a getter and setter pair to IInterpolatee, so a component can expose its own t without
 * writing a separate class. Reading T calls get and writing T calls set on every access, with no
 * value kept here; the name and fixed-time flag are fixed at construction.
 */
using System;

namespace ZaldeLix.Interpolation
{
    /// <summary>
    /// Implementation of the IInterpolatee interface that allows
    /// setting the getter and setter values using delegates.
    /// </summary>
    public class DelegateInterpolatee : IInterpolatee
    {
        private string name;
        private bool requiresFixedTime;
        private Func<float> get;
        private Action<float> set;

        /// <summary>
        /// Shorter form for callers that do not need fixed time: the flag is set to false.
        /// </summary>
        public DelegateInterpolatee(string name, Func<float> get, Action<float> set) : this(name, false, get, set)
        {
        }

        public DelegateInterpolatee(string name, bool requiresFixedTime, Func<float> get, Action<float> set)
        {
            this.name = name;
            this.requiresFixedTime = requiresFixedTime;
            this.get = get;
            this.set = set;
        }

        public string Name
        {
            get { return name; }
        }

        public bool RequiresFixedTime
        {
            get { return requiresFixedTime; }
        }

        public float T
        {
            get { return get.Invoke(); }
            set { set.Invoke(value); }
        }
    }
}
