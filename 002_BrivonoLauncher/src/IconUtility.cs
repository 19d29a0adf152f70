/*
 * Static icon lookup shared across the launcher. Both getters wait until Initialize has loaded the
 * root's icon table. They then download the matching remote visual, or return null when the key is
 * absent.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

namespace Brivono.Launcher
{
	internal sealed class IconUtility : IDisposable
	{
		private static WebHelper _webHelper;
		private static Dictionary<string, RemoteValue<Visual>> _icons = new();
		private static TaskCompletionSource<bool> _initialized = new();

		/// <summary>
		/// Runs at subsystem registration so the static state starts fresh and the getters block
		/// again until Initialize runs.
		/// </summary>
		[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
		private static void Reset()
		{
			_initialized = new();
			_webHelper = null;
			_icons = new();
		}
		
		public static async Task<Visual> GetIcon(string key)
		{
			await _initialized.Task;
			if (_icons.TryGetValue(key, out var visuals))
			{
				return await visuals.Download();
			}

			return null;
		}

		public static async Task<Visual> GetIcon(IDownloadable downloadable)
		{
			await _initialized.Task;
			// An explicit Icon wins. Otherwise the key is the second element of the tuple from
			// parsing the link.
			var iconKey = downloadable?.Icon ?? _webHelper.ParseLink(downloadable?.Link).Item2;
			if (_icons.TryGetValue(iconKey, out var visuals))
			{
				return await visuals.Download();
			}

			return null;
		}

		public async Task Initialize(LauncherModel model)
		{
			var root = await model.GetRoot();
			_webHelper = model.WebHelper;
			_icons = root.Assets.Icons;
			_initialized.TrySetResult(true);
		}

		public void Dispose()
		{
			_webHelper = null;
			_icons = null;
			_initialized = null;
		}
	}
}
