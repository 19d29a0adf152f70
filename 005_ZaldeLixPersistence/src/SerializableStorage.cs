/*
 * Keeps values in a dictionary that Unity can persist by mirroring it into the serialized
 * internalStorage array: OnBeforeSerialize copies dictionary entries into the array and
 * OnAfterDeserialize rebuilds the dictionary from it, keyed by each entry's key. The key-store
 * overrides return true without recording anything, and GetKeys returns the dictionary's keys
 * directly, so this storage never writes the "__KEYS" entry that the base class maintains.
 * Initialize and Save do nothing and return true.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using UnityEngine;

namespace ZaldeLix.Persistence{
    [Serializable]
    public sealed class SerializableStorage : Storage, ISerializationCallbackReceiver
    {
        protected override bool TryGetStringInternal(string key, out string value)
        {
            // The stored value may itself be null and still counts as found.
            if(internalLookup.TryGetValue(key, out var internalStorage)){
                value = internalStorage.Value;
                return true;
            }

            value = null;
            return false;
        }
        
        protected override bool SetStringInternal(string key, string value)
        {
            // The whole entry is replaced, so writing an existing key overwrites it.
            internalLookup[key] = new InternalStorage(key, value);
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
            internalLookup.Clear();
            return true;
        }

        protected override bool TryDeleteKeyInternal(string key)
        {
            return internalLookup.Remove(key);
        }

        protected override bool HasKeyInternal(string key)
        {
            return internalLookup.ContainsKey(key);
        }

        [SerializeField]
        InternalStorage[] internalStorage = new InternalStorage[0];
        Dictionary<string, InternalStorage> internalLookup = new Dictionary<string, InternalStorage>();
                
        public void OnAfterDeserialize()
        {
            // If the array holds the same key twice, the later entry wins.
            internalLookup = new Dictionary<string, InternalStorage>();
            foreach (InternalStorage storage in internalStorage)
            {
                internalLookup[storage.Key] = storage;
            }
        }

        public void OnBeforeSerialize()
        {
            if(internalLookup == null){
                return;
            }
            
            // Array order follows the dictionary's enumeration order.
            internalStorage = new InternalStorage[internalLookup.Count];
            int i = 0;
            foreach (string key in internalLookup.Keys)
            {
                internalStorage[i] = internalLookup[key];
                i++;
            }
        }
        
        [Serializable]
        public struct InternalStorage
        {
            /// <summary>
            /// Fields are private but marked SerializeField so Unity stores them while other code
            /// reads them through Key and Value.
            /// </summary>
            [SerializeField]
            private string key;
            [SerializeField]
            private string value;
            
            public InternalStorage(string key, string value){
                this.key = key;
                this.value = value;
            }
            
            public string Value => value;
            public string Key => key;
        }
        
        /// <summary>
        /// Key lists come from the dictionary, so no separate key store is updated.
        /// </summary>
        public override bool RemoveKeyStoreKey(string key){
            return true;
        }

        public override bool SetKeyStoreKey(string key){
            return true;
        }

        public override IEnumerable<string> GetKeys()
        {
            // Returns the live key collection; changing the storage while enumerating it makes the
            // enumeration throw.
            return internalLookup.Keys;
        }
    }
}
