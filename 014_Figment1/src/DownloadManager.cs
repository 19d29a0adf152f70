/*
 * Supplies the failure callback for asset downloads. Each failure increments a static counter
 * shared by every download and answers Retry, logging the attempt. Once the count goes past five
 * it answers Abort. The counter is public and nothing here resets it, so the sixth failure overall
 * aborts.
 */
using System.Threading.Tasks;
using ZaldeLix.Assets;
using UnityEngine;

public static class DownloadManager
{ 
    private const int MAX_ATTEMPTS = 5;
    public static int attempts = 0;

    public static async ValueTask<DownloadAssetHandler.ErrorAction> OnDownloadFailed(DownloadAssetHandler.ErrorData error)
    {
        attempts++;

        if (attempts > MAX_ATTEMPTS)
        {
            return DownloadAssetHandler.ErrorAction.Abort;
        }

        ZaldeLix.BedLog.LogError(string.Format("Retrying download for {0}. Total attempts: {1}", error.bundleMapping, attempts));
        return DownloadAssetHandler.ErrorAction.Retry;
    }
}
