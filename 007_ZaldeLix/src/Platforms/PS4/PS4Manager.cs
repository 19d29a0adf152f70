using System;
using System.Threading.Tasks;
using ZaldeLix.Assets;
using ZaldeLix.CoreEnvironment;
using ZaldeLix.Utility;
using UnityEngine;
using UnityEngine.Scripting;
namespace ZaldeLix.Platforms.PS4
{
	/// <summary>
	/// PS4-specific functionality of the game.
	/// </summary>
	[DefaultNiceness(+10)]
	[Preserve]
	public sealed class PS4Manager : IAssetInitializer
	{
		#region Properties and Events
		/// <summary>
		/// SafeAction holds the subscribers; the event only forwards add and remove to it.
		/// </summary>
		private static SafeAction<bool> onFocusStateChange = new SafeAction<bool>();
		/// <summary>
		/// Called when the Resume Request Application Status state has changed.
		/// </summary>
		public static event Action<bool> OnFocusStateChange
		{
			add => onFocusStateChange.Subscribe(value);
			remove => onFocusStateChange.Unsubscribe(value);
		}
		#endregion
#pragma warning disable 1998

		public async Task<AssetInitializationResult> Initialize(AssetManagerData data)
		{
			// Returns a completed Success result; warning 1998 is turned off because the method
			// has no real asynchronous work.
			var tcs = new TaskCompletionSource<AssetInitializationResult>();
			var result = new AssetInitializationResult(this, AssetInitializationResult.AssetResultCode.Success);
			tcs.SetResult(result);
			return await tcs.Task;
		}
#pragma warning restore 1998

		/// <summary>
		/// Resets the color of the controller light bar.
		/// </summary>
		/// <param name="id">The controller ID.</param>
		public static void ResetControllerLight(int id)
		{
			
		}

		/// <summary>
		/// Sets the controller light bar to the specified color.
		/// </summary>
		/// <param name="id">The controller ID.</param>
		/// <param name="color">The color to set the light bar to.</param>
		/// <remarks>Pulses will break if too rapid.</remarks>
		public static void SetControllerLight(int id, Color32 color)
		{
			
		}
	}
}
