using System.IO;
using UnityEngine;

/// <summary>
/// Capture screenshot on a transparent background instead of a black background, for pictures suitable for 
/// online profile pictures.
/// </summary>
public sealed class CaptureScreenShotWithAlpha : MonoBehaviour {
    private Camera cam;
    
    private void Start() {
        cam = GetComponent<Camera>();
    }

    private void Update() {
        if (Input.GetKeyDown(KeyCode.A)) {
            // Requires the camera to have a target texture; it renders into that and reads it
            // back.
            byte[] bytes = RTImage(cam).EncodeToPNG();
            // Written one folder above the data path and overwritten on each press.
            File.WriteAllBytes(Application.dataPath + "/../SavedScreen.png", bytes);
        }
    }

    Texture2D RTImage(Camera cam)
    {
        // The active render texture is saved and restored so other rendering is not left pointing
        // at this camera's target.
        RenderTexture currentRT = RenderTexture.active;
        RenderTexture.active = cam.targetTexture;

        cam.Render();

        // The default texture format includes alpha, keeping the transparent background in the
        // PNG.
        Texture2D image = new Texture2D(cam.targetTexture.width, cam.targetTexture.height);
        image.ReadPixels(new Rect(0, 0, cam.targetTexture.width, cam.targetTexture.height), 0, 0);
        image.Apply();
        RenderTexture.active = currentRT;
        return image;
    }
}
