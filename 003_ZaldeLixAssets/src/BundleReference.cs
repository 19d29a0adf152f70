/*
 * Serializable reference to an asset by GUID that also records the GUIDs of its sub-assets when it
 * is constructed. Path and the owning bundle mappings are not stored; they are looked up through
 * AssetLookup on every access, and all loading goes through those mappings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using Object = UnityEngine.Object;

namespace ZaldeLix.Assets
{
    [Serializable]
    public class BundleReference
    {
        [HideInInspector]
        [SerializeField]
        private string assetGUID;

        [SerializeField]
        [HideInInspector]
        private List<string> subAssetGuids = null;


        #region CTOR

        /// <summary>
        /// Sub-asset GUIDs are captured once here, so sub-assets added later are not seen by this
        /// reference.
        /// </summary>
        public BundleReference(string assetGuid)
        {
            assetGUID = assetGuid;
            subAssetGuids = AssetLookup.GetSubAssetGuids(assetGuid);
        }
        
        #endregion

        public string GUID => assetGUID;
        public string Path => AssetLookup.GetAssetPath(assetGUID);

        public async System.Threading.Tasks.ValueTask<T> LoadMainAsset<T>() where T : Object
        {
            return await BundleMapping.LoadAssetByGUID<T>(assetGUID);
        }

        /// <summary>
        /// Loads all assets of each bundle that holds a sub-asset, concurrently, and flattens them
        /// in mapping order; bundles with 3 and 2 assets give a list of 5.
        /// </summary>
        public async System.Threading.Tasks.ValueTask<List<Object>> LoadAllSubAssets()
        {
            if (BundleMappings == null)
            {
                return new List<Object>();
            }
            Object[][] subAssets = await System.Threading.Tasks.Task.WhenAll(BundleMappings.Select(b => b.LoadAllAssets()).ToArray());
            IEnumerable<Object> objects = new List<Object>();
            return subAssets.Aggregate(objects, (c, l) => c.Concat(l)).ToList();
        }

        public BundleMapping BundleMapping => AssetLookup.GetBundleMapping(assetGUID);
        public IEnumerable<BundleMapping> BundleMappings => AssetLookup.GetBundleMappings(subAssetGuids);

    }
}
