/*
 * Reads string values from text assets in a Resources folder, one asset per key, and caches each
 * lookup, including misses. Instances are shared per relative directory: GetStorage returns the
 * registered instance or builds one whose constructor registers itself through Initialize. Writes
 * go through ResourcesWriteAllText, which throws IOException, so SetString logs the exception and
 * returns false, and Save returns true without doing anything.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace ZaldeLix.Persistence{
    public sealed class ResourcesStorage : Storage
    {
        /// <summary>
        /// Maps each relative directory to the one instance registered for it.
        /// </summary>
        static readonly Dictionary<string, ResourcesStorage> ResourcesStorages = new Dictionary<string, ResourcesStorage>();

        public static ResourcesStorage GetStorage(string relativeDirectory = "Storage"){
            // An unknown directory is not added here; the new instance adds itself in its
            // constructor.
            return ResourcesStorages.TryGetValue(relativeDirectory, out var storage)
                ? storage : new ResourcesStorage(relativeDirectory);
        }


        private readonly string relativeDirectory;
        readonly Dictionary<string, string> cachedValues = new Dictionary<string, string>();
        
        ResourcesStorage(string relativeDirectory){
            this.relativeDirectory = relativeDirectory;
            Initialize();
        }

        public override bool Initialize()
        {
            // Assigning by index means a later Initialize for the same directory replaces the
            // earlier instance.
            ResourcesStorages[relativeDirectory] = this;
            return true;
        }

        protected override bool HasKeyInternal(string key)
        {
            return TryGetStringInternal(key, out var _);
        }

        protected override bool TryGetStringInternal(string key, out string value)
        {
            value = string.Empty;
            
            // On a cache miss TryGetValue sets value to null, so a key with no asset is cached as
            // null and is not loaded again.
            if (!cachedValues.TryGetValue(key, out value))
            {
                var textAsset = Resources.Load<TextAsset>(GetPathRead(key));
                if (textAsset != null)
                {
                    value = textAsset.text;
                }
                cachedValues[key] = value;
            }
            
            // Presence is judged by the cached entry; for an absent asset the result is false and
            // value is null.
            return cachedValues[key] != null;
        }

        protected override bool SetStringInternal(string key, string value)
        {
            try
            {
                ResourcesWriteAllText(GetPathWrite(key), value);
                cachedValues[key] = value;
                return true;
            }
            catch (IOException e)
            {
                // The exception raised by ResourcesWriteAllText is logged here instead of reaching
                // the caller.
                Debug.LogError(e);
                return false;
            }
        }

        public static void ResourcesWriteAllText(string relativePath, string content)
        {
            throw new IOException($"Tried to write to file {relativePath} at runtime. Writing to Resources is only supported in the editor!");
        }

        protected override bool SaveInternal()
        {
            return true;
        }

        protected override bool DeleteAllInternal()
        {
            throw new NotImplementedException();
        }

        protected override bool TryDeleteKeyInternal(string key)
        {
            try
            {
                // Deleting never succeeds, so the base TryDeleteKey returns false and leaves the
                // key store alone.
                return false;
            }
            catch (IOException e)
            {
                Debug.LogError(e);
                return false;
            }
        }

        /// <summary>
        /// Write uses the ".txt" file name on disk while read uses the extensionless name
        /// Resources.Load expects.
        /// </summary>
        string GetPathWrite(string key)
        {
            return Path.Combine(relativeDirectory, $"{key}.txt");
        }

        string GetPathRead(string key)
        {
            // Resources.Load takes a path inside a Resources folder without extension, e.g.
            // "Storage" combined with "music".
            return Path.Combine(relativeDirectory, $"{key}");
        }
    }
}
