/*
 * Reports Android asset initialization as finished at once with a Success result, doing no work on
 * the given data.
 */
using System.Threading.Tasks;
using ZaldeLix.Assets;

namespace ZaldeLix.Platforms.Android
{
	/// <summary>
	/// An Asset initializer for Android.
	/// </summary>
	[DefaultNiceness(+10)]
	[UnityEngine.Scripting.Preserve]
	public class AndroidFileSystemInitializer : IAssetInitializer
	{
		public async Task<AssetInitializationResult> Initialize(AssetManagerData data)
		{
			var tcs = new TaskCompletionSource<AssetInitializationResult>();
			AssetInitializationResult.AssetResultCode errorCheck = AssetInitializationResult.AssetResultCode.Success;
			// The source is completed before the await, so the await returns immediately.
			tcs.SetResult(new AssetInitializationResult(this, errorCheck));

			return await tcs.Task;
		}
	}
}
