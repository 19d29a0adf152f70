/*
 * Keeps two settings in ValueStore entries backed by the "Storage" resources storage: a boolean
 * flag and a blacklist of types. The blacklist is persisted as assembly-qualified name strings
 * inside a serializable wrapper. In memory it is cached as a HashSet<Type> that is built on first
 * read.
 */
using System;
using System.Collections.Generic;
using ZaldeLix.Persistence;
using UnityEngine;

namespace ZaldeLix.ProjectSettings
{
    [Serializable]
    public static class ManagerSettings
    {
        [Serializable]
        private class BlackListWrapper
        {
            public List<string> BlackList = new List<string>();
        }

        private static ValueStore<BlackListWrapper> blackListWrapper = new ValueStore<BlackListWrapper>(nameof(ManagerSettings) + ".blackListWrapper", ResourcesStorage.GetStorage("Storage"));

        private static ValueStore<bool> useBrivonoManagers = new ValueStore<bool>(nameof(ManagerSettings) + ".useBrivonoManagers",
            ResourcesStorage.GetStorage("Storage"));

        public static bool UseBrivonoManagers
        {
            // ValueStore<bool> is read through its conversion to bool. The setter writes and saves
            // only when the value actually changes.
            get { return useBrivonoManagers; }
            set
            {
                if (useBrivonoManagers != value)
                {
                    useBrivonoManagers.Value = value;
                    useBrivonoManagers.Save();
                }
            }
        }

        private static HashSet<Type> blackList;

        public static HashSet<Type> BlackList
        {
            get
            {
                if (blackList == null)
                {
                    DeserializeBlackList();
                }

                return blackList;
            }
        }

        public static void DeserializeBlackList()
        {
            blackList = new HashSet<Type>();
            // A null Value is replaced by an empty wrapper so the loop below has a list to read.
            if (blackListWrapper.Value == null)
            {
                blackListWrapper.Value = new BlackListWrapper();
            }

            foreach (string typename in blackListWrapper.Value.BlackList)
            {
                // Type.GetType returns null for a name it cannot resolve, and that null is added
                // like any other entry. Duplicate names collapse into one entry.
                blackList.Add(Type.GetType(typename));
            }
        }

        public static void SetBlackList(HashSet<Type> newBlacklist)
        {
            if (blackListWrapper.Value == null)
            {
                blackListWrapper.Value = new BlackListWrapper();
            }

            blackListWrapper.Value.BlackList.Clear();

            foreach (Type type in newBlacklist)
            {
                blackListWrapper.Value.BlackList.Add(type.AssemblyQualifiedName);
            }

            blackListWrapper.Save();
            // The caller's set becomes the cache itself, so later edits to it show in BlackList
            // without being saved.
            blackList = newBlacklist;
        }
    }
}
