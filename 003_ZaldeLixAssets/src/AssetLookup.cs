/*
 * Answers runtime questions about assets by GUID: which bundle holds an asset, its path and name,
 * the GUIDs under a folder, and which assets carry a given type name. The static constructor loads
 * a base64, gzip-compressed JSON table from Resources once and copies it into a case-insensitive
 * dictionary. It then builds a reverse index from type name to GUIDs. Without that resource both
 * tables stay empty, and every query falls back to its not-found value.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

namespace ZaldeLix.Assets
{
    public static class AssetLookup
    {
        const bool COMPRESSION = true;
        const string LOOKUP_PATH = "AssetManager/AssetLookup";

        /// <summary>
        /// One table entry, keyed by GUID. For a folder, GUIDs is what GetSubAssetGuids returns,
        /// and the reverse type index files each entry under the first GUID in that list.
        /// </summary>
        [Serializable]
        struct Reference
        {
            public List<string> GUIDs { get; set; }
            public string Path { get; set; }
            public string BundleMapping { get; set; }
            public List<string> Types { get; set; }
        }

        private static Dictionary<string, Reference> _internalLookup = new Dictionary<string, Reference>(StringComparer.OrdinalIgnoreCase);
        private static Dictionary<string, List<string>> _typeToGuid = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);

        static AssetLookup()
        {
            RuntimeInitializeLookup();
        }

        private static Dictionary<string, Reference> InternalLookup => _internalLookup;
        private static Dictionary<string, List<string>> TypeToGuid => _typeToGuid;

        private static void RuntimeInitializeLookup()
        {
            var textAsset = Resources.Load<TextAsset>(LOOKUP_PATH);
            if (textAsset == null)
                return;

            var json = Decompress(textAsset.text);
            // Copied into a case-insensitive dictionary, as the deserialized one compares case.
            _internalLookup = new Dictionary<string, Reference>(Deserialize(json), StringComparer.OrdinalIgnoreCase);

            foreach(var entry in _internalLookup.Values)
            {
                var types = entry.Types;
                if (types == null)
                    continue;

                // Each listed type name gets the entry's first GUID appended. For example, an
                // entry with Types [Texture2D, Sprite] and GUIDs [g1, g2] adds g1 under both
                // names.
                foreach (var type in types)
                {
                    if (!_typeToGuid.TryGetValue(type, out var result))
                    {
                        _typeToGuid[type] = result = new();
                    }
                    result.Add(entry.GUIDs.First());
                }
            }
        }

        public static BundleMapping GetBundleMapping(string assetGuid)
        {
            // The stored bundle name is resolved by name through AssetManager, so an unknown GUID
            // and a name missing from the bundle list both give null.
            if (InternalLookup.TryGetValue(assetGuid, out var value))
                return AssetManager.GetAssetBundle(value.BundleMapping);
            return null;
        }

        public static IEnumerable<BundleMapping> GetBundleMappings(IEnumerable<string> assetGuids)
        {
            if (assetGuids == null)
                return null;

            // A set is used so that GUIDs sharing a bundle yield it once; the null produced by
            // unknown GUIDs is dropped afterwards.
            var bundles = new HashSet<BundleMapping>();
            foreach (var assetGuid in assetGuids)
                bundles.Add(GetBundleMapping(assetGuid));

            bundles.Remove(null);
            return bundles;
        }

        public static List<string> GetSubAssetGuids(string folderGuid)
        {
            // Returns the stored list itself, so any change a caller makes to it alters the
            // lookup.
            if (InternalLookup.TryGetValue(folderGuid, out var value))
                return value.GUIDs;

            return new List<string>();
        }

        /// <summary>
        /// Matches on the text after the last dot of the type's full name. UnityEngine.Texture2D is
        /// looked up as Texture2D, and types with the same short name in different namespaces share
        /// one list.
        /// </summary>
        public static List<string> GetAssetsOfType(Type type) => GetAssetsOfType(type.ToString().Split('.').LastOrDefault());

        public static List<string> GetAssetsOfType(string type) => TypeToGuid.TryGetValue(type, out var result) ? result : new();

        public static string GetAssetPath(string guid)
        {
            if (!InternalLookup.TryGetValue(guid, out var reference))
                return "";
            return reference.Path;
        }

        public static string GetName(string guid)
        {
            var path = GetAssetPath(guid);
            // An unknown GUID gives an empty path and so an empty name, and a null stored path
            // also comes back as an empty string.
            return Path.GetFileNameWithoutExtension(path) ?? string.Empty;
        }

        static Dictionary<string, Reference> Deserialize(string input) => JsonConvert.DeserializeObject<Dictionary<string, Reference>>(input);

        static string Serialize(Dictionary<string, Reference> lookup) => JsonConvert.SerializeObject(lookup, Newtonsoft.Json.Formatting.Indented);

        static string Decompress(string input)
        {
            byte[] Decompress(byte[] bytes)
            {
                using MemoryStream input = new(bytes);
                // Payload layout is a 4-byte length of the uncompressed data in BitConverter byte
                // order, followed by the gzip stream; Compress below writes the same layout.
                var rawLengthBytes = new byte[4];
                input.Read(rawLengthBytes, 0, 4);

                var rawLength = BitConverter.ToInt32(rawLengthBytes, 0);
                using var gZipStream = new System.IO.Compression.GZipStream(input, System.IO.Compression.CompressionMode.Decompress);
                byte[] rawData = new byte[rawLength];
                // One Read may return only part of the payload, so this reads until all of it is in.
                gZipStream.ReadExactly(rawData, 0, rawLength);
                return rawData;
            }
            var compressedBytes = Convert.FromBase64String(input);
            var decompressedBytes = Decompress(compressedBytes);
            return System.Text.Encoding.UTF8.GetString(decompressedBytes);
        }

        static string Compress(string input)
        {
            byte[] Compress(byte[] bytes)
            {
                using MemoryStream result = new();
                byte[] lengthBytes = BitConverter.GetBytes(bytes.Length);
                result.Write(lengthBytes, 0, 4);

                using (var gZipStream = new System.IO.Compression.GZipStream(result, System.IO.Compression.CompressionMode.Compress))
                {
                    gZipStream.Write(bytes, 0, bytes.Length);
                    gZipStream.Flush();
                }
                return result.ToArray();
            }
            var raw = System.Text.Encoding.UTF8.GetBytes(input);
            var compressed = Compress(raw);
            return Convert.ToBase64String(compressed);
        }
    }
}
