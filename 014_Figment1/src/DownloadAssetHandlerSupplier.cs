using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

using ZaldeLix.Assets;

using UnityEngine;
using UnityEngine.Scripting;

/// <summary>
///     Sets and Initializes the AssetHandler.  This gets the values for the handler from Remote Settings.  
///         This is repeated if Remote Settings fail to load on the first pass.
/// </summary>
[Preserve]
[DefaultNiceness(1)]
public class DownloadAssetHandlerSupplier : IAssetInitializer
{
    private const string REMOTE_BUNDLE_PATH_KEY = "download_assetbundles_path";

    private const int MAX_ATTEMPTS = 5;

    int attempt = 0;
    AssetManagerData data;
    TaskCompletionSource<AssetInitializationResult> tcs;

    /// <summary>
    /// Completes only when RetrievePath sets the task result, possibly after several remote
    /// settings refreshes.
    /// </summary>
    public async Task<AssetInitializationResult> Initialize(AssetManagerData data)
    {
        this.data = data;
        tcs = new TaskCompletionSource<AssetInitializationResult>();

        RetrievePath();
        return await tcs.Task;
    }

    /// <summary>
    ///     Gets the path of the download server for assets
    /// </summary>
    private void RetrievePath()
    {
        //   gets the server path for DownloadAssetHandler
        var serverPath = RemoteSettings.GetString(REMOTE_BUNDLE_PATH_KEY);
        if (!string.IsNullOrEmpty(serverPath))
        {
            data.AssetHandler = new DownloadAssetHandler(data, ParsePath(serverPath), DownloadManager.OnDownloadFailed);
            tcs.SetResult(new AssetInitializationResult(this, AssetInitializationResult.AssetResultCode.Success));
        }
        else
        {
            // Up to five refreshes are requested; after that initialization reports AttemptFailed
            // instead of waiting forever.
            if (attempt < MAX_ATTEMPTS)
            {
                attempt += 1;
                // Handler is removed again in OnRemoteSettingsComplete so each refresh triggers
                // one retry only.
                RemoteSettings.Completed += OnRemoteSettingsComplete;
                RemoteSettings.ForceUpdate();
            }
            else
            {
                tcs.SetResult(new AssetInitializationResult(this, AssetInitializationResult.AssetResultCode.Failure));
            }
        }
    }

    /// <summary>
    ///     When the RemoteSettings have loaded then attempt to retreive the path again.
    /// </summary>
    private void OnRemoteSettingsComplete(bool wasUpdatedFromServer, bool settingsChanged, int response)
    {
        RemoteSettings.Completed -= OnRemoteSettingsComplete;
        RetrievePath();
    }

    /// <summary>
    ///     A path often needs modified values the platform and compky names.  
    ///         These are replaced here.
    /// </summary>
    private string ParsePath(string serverPath)
    {
        // Unescape runs first so escaped characters in the remote string become literal before
        // placeholders are replaced.
        return Regex.Unescape(serverPath)
            .Replace("%PLATFORM%", string.Format("{0}", Application.platform).ToLowerInvariant())
            .Replace("%PRODUCT_NAME%", (Application.productName ?? "").ToLowerInvariant())
            .Replace("%COMPANY_NAME%", (Application.companyName ?? "").ToLowerInvariant());
    }
}
