/*
 * ScriptableObject asset holding a serialized list of type and method names for cheat methods,
 * loaded lazily from Resources. LoadCheats resolves each entry by reflection into a Cheat keyed by
 * its lower-cased name. Entries whose type or method cannot be found are skipped without notice,
 * while a duplicate name is logged and the later entry is dropped.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ZaldeLix.Cheats
{
    public class CheatData : ScriptableObject
    {
        private const string EXTENSION = ".asset";
        /// <summary>
        /// Path inside a Resources folder, without extension, as Resources.Load expects.
        /// </summary>
        private const string DATA_RESOURCE_PATH = "Cheats/Data";
        private const string RESOURCES_PATH = "Assets/Resources";
        
        [SerializeField]
        private List<MethodData> serializedMethods;

        [Serializable]
        private struct MethodData
        {
            public string typeName;
            public string methodName;
            public string category;
            public string cheatName;
            
            public MethodData(string typeName, string methodName, string category, string cheatName)
            {
                this.typeName = typeName;
                this.methodName = methodName;
                this.category = category;
                this.cheatName = cheatName;
            }
        }

        private static CheatData instance;

        private static CheatData Instance
        {
            get
            {
                // Unity's overloaded null check also catches a destroyed asset. While the load
                // returns nothing, instance stays null and every later access tries the load
                // again.
                if (instance == null)
                {
                    instance = GetInstance();
                }
                return instance;
            }
        }

        private static CheatData GetInstance()
        {
            return Resources.Load<CheatData>(DATA_RESOURCE_PATH);
        }

        public static Dictionary<string, Cheat> LoadCheats()
        {
            Dictionary<string, Cheat> cheatObjects = new Dictionary<string, Cheat>();
            // A missing list yields an empty dictionary rather than null, so lookups on the result
            // still work.
            if (Instance.serializedMethods == null)
            {
                BedLog.LogError("No cheats found");
                return cheatObjects;
            }

            foreach (MethodData methodData in Instance.serializedMethods)
            {
                Type type;
                try
                {
                      // Type.GetType can throw on a malformed name. Such entries are skipped, as
                      // are names that resolve to null.
                      type = Type.GetType(methodData.typeName);
                }
                catch (Exception)
                {
                    continue;
                }

                if (type != null)
                {
                    // Only a public method with this name is found. When none exists, the entry is
                    // skipped without a log.
                    var methodInfo = type.GetMethod(methodData.methodName);
                    if (methodInfo != null)
                    {
                        string name = methodData.cheatName == "" ? methodInfo.Name : methodData.cheatName;
                        // Keys are lower-cased with the invariant culture so that lookups ignore
                        // case. For example, "AddGold" and "addgold" collide, and the later entry
                        // is rejected with an error log.
                        string key = name.ToLowerInvariant();
                        Cheat cheat = new Cheat(name, methodData.category, methodInfo);

                        if (cheatObjects.ContainsKey(key))
                        {
                            BedLog.LogError("A cheat with the name: \"" + name + "\" at location: \""
                                        + cheat.Location + "\" already exists at location: \"" + cheatObjects[key].Location + "\".");
                            continue;
                        }
                        cheatObjects.Add(key, cheat);
                    }
                }
            }
            return cheatObjects;
        }
    }
}
