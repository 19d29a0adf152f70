/*
 * Adapts Unity's RemoteSettings to the Storage base class as a read-only source: every write, save
 * and delete logs an error and returns false, while lookups use RemoteSettings.HasKey and
 * GetString. Because SetStringInternal fails, the base SetString never reaches the key-store
 * bookkeeping.
 */
using UnityEngine;

namespace ZaldeLix.Persistence{
    public class RemoteSettingsStorage : Storage
    {
        protected override bool SetStringInternal(string key, string value)
        {
            return ReadOnlyError();
        }

        protected override bool SaveInternal()
        {
            return ReadOnlyError();
        }

        protected override bool DeleteAllInternal()
        {
            return ReadOnlyError();
        }

        protected override bool TryDeleteKeyInternal(string key)
        {
            return ReadOnlyError();
        }

        protected override bool HasKeyInternal(string key)
        {
            return RemoteSettings.HasKey(key);
        }

        protected override bool TryGetStringInternal(string key, out string value)
        {
            // Goes through Storage.HasKey, which forwards to HasKeyInternal; a missing key yields
            // "" and false.
            if(HasKey(key)){
                value = RemoteSettings.GetString(key);
                return true;
            }

            value = "";
            return false;
        }

        private bool ReadOnlyError(){
            Debug.LogError("Trying to write to RemoteSettings storage. RemoteSettings storage is read-only");
            return false;
        }
    }

}
