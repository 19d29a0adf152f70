/*
 * An asset initializer that reports success at once. The completion source is already resolved
 * before it is awaited, so Initialize finishes without waiting on anything.
 */
using System.Threading.Tasks;
using ZaldeLix.Assets;
using UnityEngine.Scripting;

namespace ZaldeLix.Platforms.WebGL
{
    [Preserve]
    [DefaultNiceness (10)]
	public class WebGLInitializer : IAssetInitializer
	{
		public async Task<AssetInitializationResult> Initialize(AssetManagerData data)
		{
            var taskSouce = new TaskCompletionSource<AssetInitializationResult>();

            var resultCode = AssetInitializationResult.AssetResultCode.Success;

            taskSouce.SetResult(new AssetInitializationResult(this, resultCode));

            return await taskSouce.Task;
		}
	}
}
