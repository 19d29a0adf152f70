/*
 * Loads asset bundles from local files at each mapping's Path with AssetBundle.LoadFromFileAsync.
 * Concurrent requests for one mapping share a TaskCompletionSource held in loadingOperations until
 * Unity finishes. A bundle already present in the shared data is returned without loading.
 * StreamingAssetsHandlerSupplier installs this handler during initialization only when no other
 * handler is set.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Scripting;

namespace ZaldeLix.Assets
{
    public class StreamingAssetsAssetHandler : IAssetHandler
    {
        protected readonly AssetManagerData data;
        protected readonly Dictionary<BundleMapping, TaskCompletionSource<AssetBundle>> loadingOperations = new Dictionary<BundleMapping, TaskCompletionSource<AssetBundle>>();
        public StreamingAssetsAssetHandler(AssetManagerData data)
        {
            this.data = data;
        }

        public bool FileExists(string path)
        {
            return File.Exists(path);
        }

        public virtual async ValueTask<AssetBundle> LoadAssetBundle(BundleMapping bundleMapping)
        {
            if (loadingOperations.TryGetValue(bundleMapping, out TaskCompletionSource<AssetBundle> pendingOp))
            {
                return await pendingOp.Task;
            }

            // A bundle already held in the shared data is returned without a new file load; this
            // class only reads that dictionary.
            if (data.AssetBundles.TryGetValue(bundleMapping, out AssetBundle existingBundle))
            {
                return await new ValueTask<AssetBundle>(existingBundle);
            }

            pendingOp = new TaskCompletionSource<AssetBundle>();
            loadingOperations.Add(bundleMapping, pendingOp);
            AssetBundleCreateRequest request = LoadFromFileAsync(bundleMapping.Path);
            request.allowSceneActivation = true;
            // The pending entry is removed before SetResult, so a continuation that requests the
            // mapping again does not await a finished source.
            request.completed += (operation) =>
            {
                loadingOperations.Remove(bundleMapping);
                pendingOp.SetResult(request.assetBundle);
            };
            return await new ValueTask<AssetBundle>(pendingOp.Task);
        }

        /// <summary>
        /// Starts every load at once; results come back in input order, and an empty input gives an
        /// empty result.
        /// </summary>
        public async Task<IEnumerable<AssetBundle>> LoadAssetBundles(IEnumerable<BundleMapping> bundleMappings)
        {
            List<Task<AssetBundle>> tasks = new List<Task<AssetBundle>>();
            foreach (BundleMapping bundleMapping in bundleMappings)
            {
                tasks.Add(LoadAssetBundle(bundleMapping).AsTask());
            }

            return await Task.WhenAll(tasks);
        }

        /// <summary>
        /// A crc of 0 tells Unity to skip the CRC check on the loaded file.
        /// </summary>
        public AssetBundleCreateRequest LoadFromFileAsync(string path, uint crc = 0)
        {
            return AssetBundle.LoadFromFileAsync(path, crc);
        }
    }

    [DefaultNicenessAttribute(1, Enabled = true)]
    [Preserve]
    public class StreamingAssetsHandlerSupplier: IAssetInitializer
    {
        /// <summary>
        /// Keeps a handler that an earlier initializer set and reports Ignore; otherwise installs
        /// this one and reports Success. The source is completed before the await, so the method
        /// finishes synchronously.
        /// </summary>
        public async Task<AssetInitializationResult> Initialize(AssetManagerData data)
        {
            TaskCompletionSource<AssetInitializationResult> tcs = new TaskCompletionSource<AssetInitializationResult>();
            AssetInitializationResult.AssetResultCode status = AssetInitializationResult.AssetResultCode.Ignore;
            if (data.AssetHandler == null)
            {
                data.AssetHandler = new StreamingAssetsAssetHandler(data);
                status = AssetInitializationResult.AssetResultCode.Success;
            }
            tcs.SetResult(new AssetInitializationResult(this, status));
            return await tcs.Task;
        }
    }

}
