/*
 * An asset initializer that does no loading: Initialize returns a Success result from an already
 * completed TaskCompletionSource, so awaiting it finishes without suspending.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Scripting;

namespace ZaldeLix.Assets
{
	[DefaultNiceness(1, Enabled = true)]
	[Preserve]
	public class GooglePlayAssetHandlerSupplier : IAssetInitializer
	{
		public async Task<AssetInitializationResult> Initialize(AssetManagerData data)
		{
			var tcs = new TaskCompletionSource<AssetInitializationResult>();
			tcs.SetResult(new AssetInitializationResult(this, AssetInitializationResult.AssetResultCode.Success));
			return await tcs.Task;
		}
	}
}
