/*
 * Extends the streaming-assets handler so that a bundle with no local file at its runtime path is
 * fetched from ServerPath plus the bundle name. In-flight downloads are kept in
 * downloadOperations, keyed by name equality, so repeat requests for one mapping await the same
 * TaskCompletionSource. Status switches to Active when a download starts and back to Idle once the
 * last one finishes. When a request fails, OnFailure decides between retrying into the same
 * completion source and aborting, which resolves waiters with null.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ZaldeLix.Utility;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Scripting;
using Object = UnityEngine.Object;

namespace ZaldeLix.Assets
{
    public class DownloadAssetHandler : StreamingAssetsAssetHandler
    {
        /// <summary>
        /// Pairs the completion source handed to waiters with the Unity operation that feeds it.
        /// </summary>
        private struct DownloadOperation
        {
            public TaskCompletionSource<AssetBundle> tcs;
            public UnityWebRequestAsyncOperation operation;
        }

        public string ServerPath { get; }

        public enum ErrorAction
        {
            Retry = 0, Abort = 1,
        }
        public enum DownloadStatus
        {
            Idle = 0, Active = 1
        }
        public struct ErrorData
        {
            public UnityWebRequestAsyncOperation operation;
            public BundleMapping bundleMapping;
            public UnityWebRequest Request;

            public ErrorData(BundleMapping bundleMapping, UnityWebRequest request, UnityWebRequestAsyncOperation operation)
            {
                this.operation = operation;
                this.bundleMapping = bundleMapping;
                Request = request;
            }
        }

        private DownloadStatus status;
        /// <summary>
        /// OnStatusChange fires only on an actual change and runs before the new value is stored,
        /// so a handler reading Status still sees the old value.
        /// </summary>
        public DownloadStatus Status
        {
            get => status;
            private set
            {
                if (value != status)
                {
                    OnStatusChange?.Invoke(value);
                }

                status = value;
            }
        }

        public event Action<DownloadStatus> OnStatusChange;
        /// <summary>
        /// By default every failed download is aborted.
        /// </summary>
        public Func<ErrorData, ValueTask<ErrorAction>> OnFailure { get; set; } = async (d) => ErrorAction.Abort;
        Dictionary<BundleMapping, DownloadOperation> downloadOperations = new Dictionary<BundleMapping, DownloadOperation>();
        
        public DownloadAssetHandler(AssetManagerData data, string serverPath, Func<ErrorData, ValueTask<ErrorAction>> failureHandler) : this(data, serverPath)
        {
            OnFailure = failureHandler;
        }
        public DownloadAssetHandler(AssetManagerData data, string serverPath) : base(data)
        {
            ServerPath = serverPath;
            
            // On application quit, each pending web request is aborted and its URL logged.
            Application.quitting += () =>
            {
                foreach (DownloadOperation download in downloadOperations.Values)
                {
                    BedLog.Log(this, "Aborting " + download.operation.webRequest.url);
                    download.operation.webRequest.Abort();
                }
            };
            
            Updater.UpdateEvent += Update;
        }

        /// <summary>
        /// Checks in this order: a running download, then a non-null bundle already in the shared
        /// data, then a local file loaded through the base handler, and only then a new download.
        /// </summary>
        public override async ValueTask<AssetBundle> LoadAssetBundle(BundleMapping bundleMapping)
        {
            if (downloadOperations.TryGetValue(bundleMapping, out var download))
            {
                return await download.tcs.Task;
            }

            if (data.AssetBundles.TryGetValue(bundleMapping, out AssetBundle existingBundle) && existingBundle != null)
            {
                return await new ValueTask<AssetBundle>(existingBundle);
            }
            
            string path = bundleMapping.Path;
            if (FileExists(path))
            {
                return await base.LoadAssetBundle(bundleMapping);
            }
            
            return await new ValueTask<AssetBundle>(StartDownload(new TaskCompletionSource<AssetBundle>(), bundleMapping));

        }

        /// <summary>
        /// Registers the download before hooking its completion so concurrent callers find it, and
        /// returns the task that the completion resolves.
        /// </summary>
        private async Task<AssetBundle> StartDownload(TaskCompletionSource<AssetBundle> tcs, BundleMapping bundleMapping)
        {
            string path = ServerPath + "/" + bundleMapping.Name;
            var req = MakeRequest(path, bundleMapping.Name);
            var operation = req.Item2.SendWebRequest();
            operation.allowSceneActivation = true;

            DownloadOperation downloadOperation = new DownloadOperation()
            {
                tcs = tcs,
                operation = operation
            };

            BedLog.Log(this, "Downloading " + path, bundleMapping);
            downloadOperations[bundleMapping] = downloadOperation;
            Status = DownloadStatus.Active;

            async ValueTask OnDownloadCompleted()
            {
                // The entry is removed before the failure handler runs, so a retry can register
                // itself again under the same mapping.
                downloadOperations.Remove(bundleMapping);
                if (downloadOperations.Count == 0)
                {
                    Status = DownloadStatus.Idle;
                }
                // On Retry the same tcs is passed to a fresh request, so anyone awaiting the first
                // attempt receives the retry's outcome; the error is logged whichever action is
                // chosen.
                if (req.Item2.isNetworkError || req.Item2.isHttpError)
                {
                    ErrorAction errorAction = await OnFailure(new ErrorData(bundleMapping, req.Item2, operation));
                    switch (errorAction)
                    {
                        case ErrorAction.Retry:
                            StartDownload(tcs, bundleMapping);
                            break;
                        case ErrorAction.Abort:
                            tcs.SetResult(null);
                            break;
                    }

                    BedLog.LogError(this, $"{req.Item2.error}: ({req.Item2.uri})", bundleMapping);
                }
                else
                {
                    // Success records the downloaded byte count on the mapping and hands the
                    // handler's bundle to every waiter.
                    bundleMapping.FileSize = (long)req.Item2.downloadedBytes;
                    tcs.SetResult(req.Item1.assetBundle);
                }

                // Both the handler and the request are disposed after the result is set, on
                // success and failure alike.
                req.Item1.Dispose();
                req.Item2.Dispose();
            }

            operation.completed += o => OnDownloadCompleted();

            return await tcs.Task;
        }

        /// <summary>
        /// Returns the handler along with the request so the completion code can read the bundle
        /// from one and the error state from the other.
        /// </summary>
        private (DownloadHandlerAssetBundle, UnityWebRequest) MakeRequest(string path, string name)
        {
            Hash128 hash128 = new Hash128(0, 0, 0, 0);
            DownloadHandlerAssetBundle dh = new DownloadHandlerAssetBundle(path, name, hash128, 0);
            UnityWebRequest req = new UnityWebRequest(path, UnityWebRequest.kHttpVerbGET, dh, null);
            return (dh, req);
        }
        

        private void Update()
        {
            
        }
    }
}
