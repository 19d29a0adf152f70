/*
 * Acts as an asset initializer that reports success at once. It completes its task source before
 * awaiting it, so Initialize finishes without waiting on any outside work.
 */
using ZaldeLix.Assets;

namespace Platforms.Xbox
{
    [UnityEngine.Scripting.Preserve]
    public sealed class XboxManager : IAssetInitializer
    {
        /// <summary>
        /// These two public constants are not used by Initialize.
        /// </summary>
        public const int E_GAMEUSER_RESOLVE_USER_ISSUE_REQUIRED = -1994108670;
        public const int E_GAMEUSER_NO_DEFAULT_USER = -1994108666;

        System.Threading.Tasks.TaskCompletionSource<AssetInitializationResult> tcs;

        public async System.Threading.Tasks.Task<AssetInitializationResult> Initialize(AssetManagerData data)
        {
            tcs = new System.Threading.Tasks.TaskCompletionSource<AssetInitializationResult>();

            // Because the result is set before the await, the awaited task has already completed,
            // and Initialize returns Success right away.
            tcs.SetResult(new AssetInitializationResult(this, AssetInitializationResult.AssetResultCode.Success));

            return await tcs.Task;
        }
    }
}
