/*
 * Contract for loading Unity AssetBundles from bundle mappings, one at a time or as a batch.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

namespace ZaldeLix.Assets
{
    public interface IAssetHandler
    {
        /// <summary>
        /// ValueTask lets an implementation complete synchronously.
        /// </summary>
        ValueTask<AssetBundle> LoadAssetBundle(BundleMapping bundleMapping);
        Task<IEnumerable<AssetBundle>> LoadAssetBundles(IEnumerable<BundleMapping> bundleMappings);
    }
}
