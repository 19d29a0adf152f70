/*
 * Asset initializer whose Initialize returns a Neutral result for itself and does no other work.
 */
using System;
using System.Threading.Tasks;
using ZaldeLix.Assets;

[DefaultNiceness(100, Enabled = true)]
public class MobileInitializer : IAssetInitializer
{
    public async Task<AssetInitializationResult> Initialize(AssetManagerData data)
    {
        // The source completes before the await, so the await finishes without waiting.
        TaskCompletionSource<AssetInitializationResult> tcs = new();

        AssetInitializationResult.AssetResultCode resultCode = AssetInitializationResult.AssetResultCode.Neutral;
        tcs.SetResult(new AssetInitializationResult(this, resultCode));

        return await tcs.Task;
    }
}
