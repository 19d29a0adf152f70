/*
 * Keeps values only in memory for the life of the process, in a static dictionary shared by all
 * SessionStorage objects, not only Instance. Save does nothing, and the base class still maintains
 * its "__KEYS" entry in the same dictionary.
 */
using System.Collections.Generic;
using System.Security.Cryptography;
using UnityEngine;

namespace ZaldeLix.Persistence{
    public sealed class SessionStorage : Storage
    {
        private static SessionStorage instance;
        /// <summary>
        /// Created on first access and reused after that.
        /// </summary>
        public static SessionStorage Instance => instance ?? (instance = new SessionStorage());

        static readonly Dictionary<string, string> strings = new Dictionary<string, string>();

        protected override bool TryGetStringInternal(string key, out string value)
        {
            return strings.TryGetValue(key, out value);
        }

        protected override bool SetStringInternal(string key, string value)
        {
            strings[key] = value;
            return true;
        }

        public override bool Initialize()
        {
            return true;
        }

        protected override bool SaveInternal()
        {
            return true;
        }

        protected override bool DeleteAllInternal()
        {
            strings.Clear();
            return true;
        }

        protected override bool TryDeleteKeyInternal(string key)
        {
            // Returns true even for an absent key, so TryDeleteKey still goes on to update the key
            // store.
            strings.Remove(key);
            return true;
        }

        protected override bool HasKeyInternal(string key)
        {
            return strings.ContainsKey(key);
        }
    }
}
