/*
 * Shows a cloud activity icon while asset downloads run. When the asset handler is a download
 * handler, the icon fades in on the Active status and out on any other, and every download failure
 * is answered with Abort; otherwise the object hides itself.
 */
using System.Threading.Tasks;
using ZaldeLix.Assets;
using UnityEngine;

public sealed class CloudUI : MonoBehaviour
{
    public bool debug;
    public CanvasGroupFader activeIcon;
    private DownloadAssetHandler handler;

    private void Start()
    {
        IAssetHandler assetHandler = AssetManager.Data.AssetHandler;

        if (!(assetHandler is DownloadAssetHandler downloadAssetHandler))
        {
            gameObject.SetActive(false);
            return;
        }

        activeIcon.canvasGroup.alpha = 0f;
        handler = downloadAssetHandler;
        // Assignment replaces any failure handler already set, unlike the status event, which is
        // added to.
        handler.OnFailure = OnFailure;
        handler.OnStatusChange += OnStatusChange;
    }

    private void OnStatusChange(DownloadAssetHandler.DownloadStatus status)
    {
        if (status == DownloadAssetHandler.DownloadStatus.Active)
        {
            activeIcon.FadeIn();
        }
        else
        {
            activeIcon.FadeOut();
        }
    }

    private async ValueTask<DownloadAssetHandler.ErrorAction> OnFailure(DownloadAssetHandler.ErrorData data)
    {
        return DownloadAssetHandler.ErrorAction.Abort;
    }
}
