/*
 * Holds the ordered list of asset initializers and reads it from a JSON text asset in Resources.
 * Each entry is stored as an assembly-qualified type name plus an enabled flag so that it survives
 * Unity and JSON serialization. Types are resolved from the stored name on every access, so an
 * initializer whose type no longer exists yields a null Type instead of failing when the list
 * loads.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using UnityEngine;

namespace ZaldeLix.Assets
{
    [Serializable]
    public struct SerializedAssetInitializer : IEquatable<Type>
    {
        [SerializeField] bool enabled;
        [SerializeField] string assemblyQualifiedTypeName;

        public SerializedAssetInitializer(string assemblyQualifiedTypeName, bool enabled = false)
        {
            this.assemblyQualifiedTypeName = assemblyQualifiedTypeName;
            this.enabled = enabled;
        }

        public SerializedAssetInitializer(Type type, bool enabled = false)
        {
            assemblyQualifiedTypeName = type.AssemblyQualifiedName;
            this.enabled = enabled;
        }

        /// <summary>
        /// Needs a parameterless constructor, and the as-cast gives null when the resolved type
        /// does not implement IAssetInitializer.
        /// </summary>
        public IAssetInitializer CreateInstance() => Activator.CreateInstance(Type) as IAssetInitializer;

        public string AssemblyQualifiedTypeName => assemblyQualifiedTypeName;

        public bool Enabled { get => enabled; set => enabled = value; }
        public Type Type => Type.GetType(AssemblyQualifiedTypeName);

        public bool Equals(Type other) => other == Type;

        public override int GetHashCode() => Type?.GetHashCode() ?? 0;
    }

    [Serializable]
    public class AssetInitializerLoadOrder
    {
        const string RESOURCES_PATH = "AssetManager/AssetInitializerLoadOrder";

        [SerializeField] List<SerializedAssetInitializer> initializers;

        public AssetInitializerLoadOrder(AssetInitializerLoadOrder other = null)
        {
            if (other != null)
                initializers = new List<SerializedAssetInitializer>(other.Initializers);
        }

        /// <summary>
        /// Created on first access when serialization left it null, so callers never see a null
        /// list.
        /// </summary>
        public List<SerializedAssetInitializer> Initializers => initializers ?? (initializers = new List<SerializedAssetInitializer>());

        public IEnumerable<Type> CurrentInitializers => Initializers.Select(initializer => initializer.Type);

        public static AssetInitializerLoadOrder FromResources()
        {
            return JsonUtility.FromJson<AssetInitializerLoadOrder>(Resources.Load<TextAsset>(RESOURCES_PATH).text);
        }
    }
}
