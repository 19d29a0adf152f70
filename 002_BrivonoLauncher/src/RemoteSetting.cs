/*
 * Resolves the launcher's server path and tag set from Unity Remote Settings, retrying with forced
 * updates before falling back to a fixed path. All callers of Create share one static task, so the
 * first completed lookup is every caller's result until Reset runs.
 */
using System.Threading.Tasks;
using UnityEngine;

namespace Brivono.Launcher
{
  public class RemoteSetting
  {
    const string PATH_KEY = "brivono-launcher-path";
    const string TAGS_KEY = "brivono-launcher-tags";
    const string FALLBACK_PATH = "http://storage.example/v2";
    const int MAX_RETRY_ATTEMPTS = 4;
    static TaskCompletionSource<RemoteSetting> tcs = new TaskCompletionSource<RemoteSetting>();
    static int attempts;

    /// <summary>
    /// Runs at startup, before scenes load, so the shared task and attempt count begin fresh each
    /// run.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    static void Reset()
    {
      tcs = new TaskCompletionSource<RemoteSetting>();
      attempts = 0;
    }

    public string ServerPath { get; private set; }
    public static Task<RemoteSetting> Create(string pathKey = PATH_KEY, string tagsKey = TAGS_KEY, string fallbackPath = FALLBACK_PATH)
    {
      if(tcs == null) {
        tcs = new TaskCompletionSource<RemoteSetting>();
      }
      GetServer(pathKey, tagsKey, fallbackPath);

      return tcs.Task;
    }

    static void GetServer(string pathKey, string tagsKey, string fallbackPath)
    {
      attempts++;
      Utils.Log($"Attempt: {attempts}");
      var path = RemoteSettings.GetString(pathKey, default);
      if (string.IsNullOrEmpty(path)) {
        // With an empty path, attempts 1 to 4 each force a refresh and retry when it completes.
        // The fifth empty read uses the fallback path.
        if (attempts <= MAX_RETRY_ATTEMPTS) {
          SubscribeAndForceUpdate(pathKey, tagsKey, fallbackPath);
          return;
        }
        Utils.Log("Using fallback path");
        path = fallbackPath;
      }

      OnReadyToCreate(path, tagsKey);
    }

    static void OnReadyToCreate(string serverPath, string tagsKey)
    {
      var setting = new RemoteSetting {ServerPath = serverPath };
      Utils.Log("Path: " + serverPath);
      // Tags are separated by ';'. An empty setting yields a single empty-string tag, and repeats
      // collapse in the set.
      setting.Tags.UnionWith(RemoteSettings.GetString(tagsKey, "").Split(';'));
      // TrySetResult ignores later results, so the first resolved setting stands.
      tcs.TrySetResult(setting);
    }

    static void SubscribeAndForceUpdate(string pathKey, string tagsKey, string fallbackPath)
    {
      RemoteSettings.Completed -= OnCompletedHandler;
      RemoteSettings.Completed += OnCompletedHandler;
      RemoteSettings.ForceUpdate();

      void OnCompletedHandler(bool _, bool __, int ___)
      {
        GetServer(pathKey, tagsKey, fallbackPath);
      }
    }

    public System.Collections.Generic.HashSet<string> Tags { get; } = new System.Collections.Generic.HashSet<string>();
  }
}
