using System;
using System.Threading.Tasks;
using ZaldeLix.Assets;
using ZaldeLix.CoreEnvironment;
using ZaldeLix.Utility;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Scripting;
#pragma warning disable 67
#pragma warning disable 1066

namespace ZaldeLix.Platforms.GoogleStadia
{
	/// <summary>
	/// Provides platform-specific methods and settings to manage the Google Stadia Platform instance of the game.
	/// </summary>
	[Preserve]
	public sealed class GoogleStadiaManager : IAssetInitializer
	{
		/// <summary>
		/// Whether the current stream was opened with a physical attachment for a keyboard.
		/// </summary>
		/// <remarks>
		/// Only for use with native keyboards, and will only provide input when the window is focused.
		/// </remarks>
		public static bool IsKeyboardConnected { get; private set; }

		/// <summary>
		/// Called when the current stream has been suspended.
		/// </summary>
		public static event Action<bool> OnStreamSuspended;

		/// <summary>
		/// This field is never assigned; Initialize uses a local of the same name.
		/// </summary>
		private TaskCompletionSource<AssetInitializationResult> tcs;

		public async Task<AssetInitializationResult> Initialize(AssetManagerData data)
		{
			// Finishes at once with Success.
			var tcs = new TaskCompletionSource<AssetInitializationResult>();
			tcs.SetResult(new AssetInitializationResult(this, AssetInitializationResult.AssetResultCode.Success));
			return await tcs.Task;
		}
	}
}
