///Add this script to any scene in your application and also a visible camera in your scene that will capture the render.
///Press 'q' on your keyboard and a 'PixelPerfectScreen.png' image file will be written to your computer.

using UnityEngine;
using System.IO;


/// <summary>
/// Renders the camera offscreen at 16:9 when Q is pressed. The height is orthographicSize × 300 ×
/// sizeMultiplier.
/// </summary>
public sealed class PixelPerfectScreenshot : MonoBehaviour
{
    Camera cam;

    int scSizeH;
    int scSizeW;

    [Range(1,4)]
    public float sizeMultiplier = 1;
	void Start ()
    {
        cam = GetComponent<Camera>();
    }

    void Update ()
    {
		if(Input.GetKeyDown(KeyCode.Q))
        {
            scSizeH = Mathf.RoundToInt(cam.orthographicSize * 300 * sizeMultiplier);
            // For example, size 5 with multiplier 1 gives 1500 high and 2667 wide.
            scSizeW = Mathf.RoundToInt(cam.orthographicSize * 300 *sizeMultiplier / 9 * 16);
            byte[] bytes = RTImage(cam).EncodeToPNG();
            // The PNG is written next to the data folder and overwrites any earlier one.
            System.IO.File.WriteAllBytes(Application.dataPath + "/../" + "PixelPerfectScreen.png", bytes);
        }
	}
    ///Function to get a Texture2D from a RenderTexture
    Texture2D RTImage(Camera cam)
    {
        // The Render Texture in RenderTexture.active is the one
        // that will be read by ReadPixels.
        var currentRT = RenderTexture.active;

        // Render the camera's view.
        cam.targetTexture = new RenderTexture(scSizeW, scSizeH, 24);
        RenderTexture.active = cam.targetTexture;
        cam.Render();

        // Make a new texture and read the active Render Texture into it.
        var image = new Texture2D(scSizeW, scSizeH);
        image.ReadPixels(new Rect(0, 0, scSizeW, scSizeH), 0, 0);
        image.Apply();

        // Replace the original active Render Texture.
        RenderTexture.active = currentRT;
        cam.targetTexture = null;
        return image;
    }
}
