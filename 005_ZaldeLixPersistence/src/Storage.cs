/*
 * Base for string key/value stores: subclasses supply the primitive read, write, delete and save
 * operations, and this class builds typed accessors on them by converting ints and floats to and
 * from invariant-culture text and bools to 1 or 0. It also keeps a list of written keys inside the
 * store itself, under "__KEYS" and joined with "___", which SetString and TryDeleteKey update and
 * GetKeys reads. Subclasses can override the key-store methods to skip this bookkeeping.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace ZaldeLix.Persistence{
    public abstract class Storage{
        /// <summary>
        /// The key list is itself a stored string, and the key-store methods skip this name so it
        /// never lists itself.
        /// </summary>
        private const string KEY_STORE_KEY = "__KEYS";
        private const string KEY_STORE_DELIMITER = "___";
        
        protected abstract bool SetStringInternal(string key, string value);
        protected abstract bool SaveInternal();
        protected abstract bool DeleteAllInternal();
        protected abstract bool TryDeleteKeyInternal(string key);
        protected abstract bool HasKeyInternal(string key);

        protected abstract bool TryGetStringInternal(string key, out string value);
        
        public bool SetInt(string key, int value)
        {
            // Invariant culture keeps numbers in a fixed format regardless of the user's locale,
            // matching the parse in TryGetInt and TryGetFloat.
            return SetString(key, Convert.ToString(value, CultureInfo.InvariantCulture));
        }
        
        public bool SetFloat(string key, float value)
        {
            return SetString(key, Convert.ToString(value, CultureInfo.InvariantCulture));
        }
        
        public bool SetBool(string key, bool value)
        {
            return SetInt(key, value ? 1 : 0);
        }
        
        public bool SetString(string key, string value)
        {
            // The key list is updated only after a successful write; the nested SetString on
            // "__KEYS" stops at the guard in SetKeyStoreKey.
            return SetStringInternal(key, value) && SetKeyStoreKey(key);
        }

        public bool Save()
        {
            return SaveInternal();
        }

        public bool DeleteAll()
        {
            return DeleteAllInternal();
        }

        public bool TryDeleteKey(string key)
        {
            // The key list is updated only when the subclass reports the delete succeeded.
            return TryDeleteKeyInternal(key) && RemoveKeyStoreKey(key);
        }

        public bool HasKey(string key)
        {
            return HasKeyInternal(key);
        }

        public bool TryGetString(string key, out string value)
        {
            return TryGetStringInternal(key, out value);
        }

        public string GetString(string key, string defaultValue = null)
        {
            return TryGetString(key, out var value) ? value : defaultValue;
        }
        
        public bool TryGetFloat(string key, out float value)
        {
            value = 0f;
            if (!TryGetString(key, out var result))
            {
                return false;
            }

            // Reads the invariant format written by SetFloat, so "1.5" parses while "1,5" fails.
            return float.TryParse(result, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }

        public bool TryGetInt(string key, out int value)
        {
            value = 0;
            if (!TryGetString(key, out var result))
            {
                return false;
            }

            return int.TryParse(result, NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
        }

        public bool TryGetBool(string key, out bool value)
        {
            value = false;
            if (!TryGetInt(key, out var intValue))
            {
                return false;
            }

            // Any nonzero integer reads as true; text such as "true" fails TryGetInt and returns
            // false.
            value = intValue != 0;
            return true;
        }

        public virtual bool Initialize(){
            return true;
        }


        public virtual bool RemoveKeyStoreKey(string key){
            if(key == KEY_STORE_KEY){
                return true;
            }
            
            if(TryGetString(KEY_STORE_KEY, out var currentKeys)){
                // Trace with "___a___b" removing "a": padding gives "___a___b___", the replace
                // gives "___b___", and dropping the trailing delimiter leaves "___b"; the padding
                // lets the last key match too.
                string padded = (currentKeys + KEY_STORE_DELIMITER).Replace(KEY_STORE_DELIMITER + key + KEY_STORE_DELIMITER, KEY_STORE_DELIMITER);
                string NewValue = padded.Substring(0, padded.Length - KEY_STORE_DELIMITER.Length);
                // The list is rewritten even when the key was not in it.
                SetString(KEY_STORE_KEY, NewValue);
            }
            return true;
        }
        
        
        public virtual IEnumerable<string> GetKeys()
        {
            if(!TryGetString(KEY_STORE_KEY, out var keys)){
                keys = "";
            }

            // Splitting "___a___b" gives an empty first piece that RemoveEmptyEntries drops,
            // leaving "a" and "b".
            string[] splitKeys = keys.Split(new string[] { KEY_STORE_DELIMITER }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var storageKey in splitKeys)
            {
                yield return storageKey;
            }
        }

        public virtual bool SetKeyStoreKey(string key){
            if(key == KEY_STORE_KEY){
                return true;
            }

            if(!TryGetString(KEY_STORE_KEY, out var currentKeys)){
                currentKeys = "";
            }
            
            string identifier = KEY_STORE_DELIMITER + key;
            
            // Trace with "___ab" adding "a": "___ab___" does not contain "___a___", so the list
            // becomes "___ab___a"; the padding stops "a" from matching as a prefix of "ab".
            if(!(currentKeys + KEY_STORE_DELIMITER).Contains(identifier + KEY_STORE_DELIMITER)){
                string NewValue = currentKeys + identifier;
                SetString(KEY_STORE_KEY, NewValue);
            }
            return true;
        }
    }
}
