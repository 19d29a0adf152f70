/*
 * Downloads and caches remote text, YAML content descriptors, images, videos and audio. Relative
 * links are resolved against the bridge's server path. Separate dictionaries for visuals, audio,
 * text and raw data map each resolved uri to a task, so repeated requests share one download. Web
 * requests finish through callbacks that settle a TaskCompletionSource, and failures resolve to
 * null or a visual without a texture instead of faulting the task. The constructor publishes
 * itself as Instance. Dispose flags the helper so most getters return null at once, logs pending
 * downloads, destroys loaded audio clips and clears Instance.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Video;
using Object = UnityEngine.Object;

namespace Brivono.Launcher
{
	internal class WebHelper : IDisposable
	{
		private const int TIMEOUT = 15;

		private readonly Dictionary<string, Task<Visual>> _urlToVisual = new();
		private readonly Dictionary<string, Task<AudioClip>> _urlToAudio = new();
		private readonly Dictionary<string, Task<string>> _urlToText = new();
		private readonly Dictionary<string, Task<RawData?>> _urlToRawData = new();

		private readonly ILinkParser _linkParser;
		private readonly HashSet<string> _tags;
		private readonly CultureInfo _language;
		private readonly GameObject _gameObject;
		private readonly string _serverPath;
		
		public static WebHelper Instance { get; private set; }

		/// <summary>
		/// Clears Instance at subsystem registration, before scenes load.
		/// </summary>
		[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
		private static void Reset() => Instance = null;

		public WebHelper(GameObject componentHolder, ILauncherBridge bridge)
		{
			_gameObject = componentHolder;
			_tags = bridge.Tags;
			_serverPath = bridge.ServerPath;
			_linkParser = bridge.LinkParser ?? new DefaultLinkParser();
			Instance = this;
		}
		
		private bool _isDisposing = false;

		public async Task<RawData?> GetRawData(string uri, params string[] extraTags)
		{
			if (_isDisposing) return null;
			uri = CreateUri(uri);
			var contentUri = uri + "/content.yml";
			if (_urlToRawData.TryGetValue(uri, out var task))
			{
				return await task;
			}
			
			var tcs = new TaskCompletionSource<RawData?>();
			// Registered before awaiting, so concurrent calls for the same uri await this download
			// instead of starting another.
			_urlToRawData[uri] = tcs.Task;
			var data = await GetText(contentUri ?? "");
			// A failed text download completes tcs with null, so later callers of the same uri get null too.
			if (data == null) { tcs.TrySetResult(null); return null; }
			
			var descriptors = Utils.Deserialize<List<RawData>>(data);
			if (!descriptors.Any())
			{
				tcs.TrySetResult(null);
				return null;
			}
			
			// The first descriptor is the fallback when none has a tag found in the bridge tags or
			// extraTags. Otherwise the first match wins, compared case-insensitively.
			var raw = descriptors.FirstOrDefault();
			foreach (var d in descriptors)
			{
				if (_tags.Contains(d.tag, StringComparer.InvariantCultureIgnoreCase) || extraTags.Contains(d.tag, StringComparer.InvariantCultureIgnoreCase))
				{
					raw = d;
					break;
				}
			}

			// Stamps the resolved uri on the chosen descriptor before completing the shared task.
			raw.uri = uri;
			tcs.TrySetResult(raw);
			return raw;
		}

		public Task<Visual> GetVideo(string uri)
		{
			if (_isDisposing) return Task.FromResult((Visual)null);
			uri = CreateUri(uri);

			if (_urlToVisual.TryGetValue(uri, out var task))
			{
				// A cached video is reused while it is still loading or once it has content. A
				// finished one without content is disposed and loaded again.
				if (!task.IsCompleted || task.Result.HasContent) return task;
				task.Result?.Dispose();
				_urlToVisual.Remove(uri);
			}

			var tcs = new TaskCompletionSource<Visual>();
			// Each new video adds its own VideoPlayer to the holder object, and that player is
			// kept inside the resulting Visual.
			var videoPlayer = _gameObject.AddComponent<VideoPlayer>();
			videoPlayer.sendFrameReadyEvents = true;
			// APIOnly exposes frames through videoPlayer.texture without a camera or render
			// target. Audio is disabled and muted.
			videoPlayer.renderMode = VideoRenderMode.APIOnly;
			videoPlayer.waitForFirstFrame = true;
			videoPlayer.url = uri;
			videoPlayer.skipOnDrop = false;
			videoPlayer.isLooping = true;
			videoPlayer.EnableAudioTrack(0, false);
			videoPlayer.SetDirectAudioMute(0, true);
			// On the first ready frame, events stop and playback pauses, so the texture holds that
			// first frame.
			videoPlayer.frameReady += (source, frameIdx) =>
			{
				videoPlayer.sendFrameReadyEvents = false;
				source.Pause();
				tcs.TrySetResult(new(videoPlayer, videoPlayer.texture));
			};
			videoPlayer.errorReceived += (_, __) =>
			{
				Debug.LogError("Failed to retrieve visuals at path " + uri);
				// Errors still resolve the task, with a null texture, so callers awaiting it are
				// not left waiting.
				tcs.TrySetResult(new(videoPlayer, null));
			};
			videoPlayer.Play();
			
			task = tcs.Task;
			_urlToVisual[uri] = task;
			return task;
		}

		public Task<Visual> GetVisual(string uri)
		{
			if (_isDisposing) return Task.FromResult((Visual)null);
			uri = CreateUri(uri);
			// The extension is the text after the last dot, lower-cased, so "clip.MP4" takes the
			// video path. Unknown extensions return a null Task, not a task with a null result.
			var extension = uri.Split('.').LastOrDefault()?.ToLower();
			if (extension == null) return null;
			switch (extension)
			{
				case "mp4":
				case "avi":
				case "m4v":
				case "mkv":
				case "mov":
				case "3gp":
				case "ts":
				case "webm":
					return GetVideo(uri);
				case "jpg":
				case "jpeg":
				case "png":
				case "gif":
					return GetTexture(uri);
				default:
					return null;
			}
		}

		public Task<Visual> GetTexture(string uri)
		{
			uri = CreateUri(uri);
			// Shares _urlToVisual with GetVideo, so a uri already cached by either method returns
			// that task.
			if (_urlToVisual.TryGetValue(uri, out var task)) return task;

			var tcs = new TaskCompletionSource<Visual>();

			var uwr = UnityWebRequestTexture.GetTexture(uri);
			uwr.timeout = TIMEOUT;
			uwr.SendWebRequest().completed += a => {
				try
				{
					// Any exception while reading the texture becomes a null result, and the
					// request is disposed either way.
					tcs.TrySetResult(new(DownloadHandlerTexture.GetContent(uwr)));
				}
				catch (Exception e)
				{
					Debug.LogError($"({e}) Failed to retrieve visuals at path {uri}");
					tcs.TrySetResult(null);
				}
				finally
				{
					uwr.Dispose();
				}
			};
			
			task = tcs.Task;
			_urlToVisual[uri] = task;
			return task;
		}

		public Task<AudioClip> GetAudio(string uri)
		{
			if (_isDisposing) return Task.FromResult((AudioClip)null);
			uri = CreateUri(uri);
			if (_urlToAudio.TryGetValue(uri, out var task)) return task;
			var audioType = AudioType.UNKNOWN;
			var extension = uri.Split('.').LastOrDefault()?.ToLower();
			if (extension == null) return null;
			switch (extension)
			{
				case "ogg":
					audioType = AudioType.OGGVORBIS;
					break;
				case "aiff":
					audioType = AudioType.AIFF;
					break;
				case "mp3":
					audioType = AudioType.MPEG;
					break;
				case "s3m":
					audioType = AudioType.S3M;
					break;
				case "xm":
					audioType = AudioType.XM;
					break;
				case "xma":
					audioType = AudioType.XMA;
					break;
				case "acc":
					audioType = AudioType.ACC;
					break;
				case "it":
					audioType = AudioType.IT;
					break;
				case "vag":
					audioType = AudioType.VAG;
					break;
				case "wav":
					audioType = AudioType.WAV;
					break;
			}

			var tcs = new TaskCompletionSource<AudioClip>();

			var uwr = UnityWebRequestMultimedia.GetAudioClip(uri, audioType);
			uwr.timeout = TIMEOUT;
			uwr.SendWebRequest().completed += a => {
				try
				{
					tcs.TrySetResult(DownloadHandlerAudioClip.GetContent(uwr));
				}
				catch (Exception e)
				{
					Debug.LogError($"({e}) Failed to retrieve visuals at path {uri}");
					tcs.TrySetResult(null);
				}
				finally
				{
					uwr.Dispose();
				}
			};
			
			task = tcs.Task;
			_urlToAudio[uri] = task;
			return task;
		}

		public Task<string> GetText(string uri)
		{
			if (_isDisposing) return Task.FromResult((string)null);
			
			uri = CreateUri(uri);
			if (_urlToText.TryGetValue(uri, out var task)) return task;
			
			var tcs = new TaskCompletionSource<string>();
			var uwr = UnityWebRequest.Get(uri);
			uwr.timeout = TIMEOUT;
			var req = uwr.SendWebRequest();
			req.completed += _ =>
			{
				try
				{
					// Network and HTTP errors resolve to null, which GetRawData treats as missing
					// content.
					if (req.webRequest.isNetworkError || req.webRequest.isHttpError)
					{
						Debug.LogError($"({req.webRequest.error})");
						tcs.SetResult(null);
					}
					else
					{
						tcs.SetResult(req.webRequest.downloadHandler.text);
					}
				}
				catch (Exception e)
				{
					Debug.LogError($"({e}) Failed to retrieve visuals at path {uri}");
					tcs.TrySetResult(null);
				}
				finally
				{
					uwr.Dispose();
				}
			};
			task = tcs.Task;
			_urlToText[uri] = task;
			return task;
		}

		/// <summary>
		/// Delegates to the bridge's parser, or to DefaultLinkParser when the bridge supplies none.
		/// </summary>
		public (LinkType type, string icon, Action action) ParseLink(string uri) => _linkParser.Parse(uri);

		public void Dispose()
		{
			_isDisposing = true;
			
			var unresolved = new List<string>();
			// Pending downloads are only logged; their tasks are neither cancelled nor completed.
			unresolved.AddRange(_urlToVisual.Where(u => !u.Value.IsCompleted).Select(u => u.Key));
			unresolved.AddRange(_urlToAudio.Where(u => !u.Value.IsCompleted).Select(u => u.Key));
			unresolved.AddRange(_urlToText.Where(u => !u.Value.IsCompleted).Select(u => u.Key));
			unresolved.AddRange(_urlToRawData.Where(u => !u.Value.IsCompleted).Select(u => u.Key));
			
			foreach (var u in unresolved) $"Failed to load [{u}]".Log();
			
			
			// Only completed audio clips are destroyed; cached visuals are not touched here.
			foreach (var a in _urlToAudio.Values.Where(t => t.IsCompleted))
			{
				Object.Destroy(a?.Result);
			}

			Instance = null;
		}

		private string CreateUri(string link)
		{
			// Any link not starting with "http" (a check that also matches https) is treated as
			// relative to the server path.
			if (!link.StartsWith("http")) return _serverPath + "/" + link;
			return link;
		}

		public void RemoveVisual(string url)
		{
			// Only a finished visual is disposed and evicted; a pending one stays cached. The key
			// must already be the resolved uri, because this method does not call CreateUri.
			if (_urlToVisual.TryGetValue(url, out var taskVisual) && taskVisual.IsCompleted)
			{
				taskVisual.Result?.Dispose();
				_urlToVisual.Remove(url);
			}
		}
	}
}
