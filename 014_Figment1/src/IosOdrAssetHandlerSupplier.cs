/*
 * Reports asset initialization as successful at once: Initialize builds an already-completed task
 * holding a Success result for this initializer and awaits it, so it never waits.
 */
using System.Threading.Tasks;
using UnityEngine;
using ZaldeLix.Assets;

[DefaultNiceness(1, Enabled = false)]
public class IosOdrAssetHandlerSupplier : IAssetInitializer
{
    public async Task<AssetInitializationResult> Initialize(AssetManagerData data)
    {
        TaskCompletionSource<AssetInitializationResult> task = new TaskCompletionSource<AssetInitializationResult>();

        task.SetResult(new AssetInitializationResult(this, AssetInitializationResult.AssetResultCode.Success));

        return await task.Task;
    }
}
