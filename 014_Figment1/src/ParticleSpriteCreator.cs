/*
 * Renders a particle system frame by frame into a horizontal strip of sprites saved as a PNG, run
 * from the component's context menu. GetTextures restarts the system, simulates it to each frame's
 * time, waits for the end of the frame and captures through GetTexture, then lays the frames side
 * by side. GetTexture renders the main camera over white and over black and rebuilds colour and
 * alpha from the difference.
 */
using System.Collections;
using System.IO;
using ZaldeLix.Utility;
using UnityEngine;

public sealed class ParticleSpriteCreator : MonoBehaviour
{
    public ParticleSystem particles;
    public int frameRate;
    public Bounds bounds;
    public string outputPath;

    [ContextMenu("Make Texture")]
    public void MakeTexture()
    {
        StartCoroutine(GetTextures());
    }

    private IEnumerator GetTextures()
    {
        ParticleSystemHelper.StopNonAlloc(particles, true, ParticleSystemStopBehavior.StopEmitting);
        ParticleSystemHelper.PlayNonAlloc(particles, true);

        // Truncated, so 2 s at 12 fps gives 24 frames sampled at times 0, 1/12, up to 23/12.
        int frames = (int)(particles.duration * frameRate);
        Texture2D[] pics = new Texture2D[frames];
        for (int i = 0; i < frames; i++)
        {
            float t = ((float)i) / ((float)frameRate);
            ParticleSystemHelper.SimulateNonAlloc(particles, t, false, true, true);
            yield return new WaitForEndOfFrame();
            pics[i] = GetTexture();
        }

        // With fewer than one frame nothing is written.
        if (pics.Length == 0)
            yield break;

        int width = pics[0].width;
        int height = pics[0].height;
        Texture2D final = new Texture2D(width * frames, height, TextureFormat.ARGB32, false);
        for (int i = 0; i < pics.Length; i++)
        {
            int index = i * width;
            final.SetPixels(index, 0, width, height, pics[i].GetPixels(), 0);
        }

        final.Apply(false);

        string path = Path.Combine(Application.dataPath, outputPath);
        byte[] pngBytes = final.EncodeToPNG();
        File.WriteAllBytes(path, pngBytes);
    }

    public Texture2D GetTexture()
    {
        Camera cam = Camera.main;
        Vector3 min = cam.WorldToScreenPoint(bounds.min + transform.position);
        Vector3 size = cam.WorldToScreenPoint(bounds.max + transform.position) - min;

        Texture2D white = new Texture2D((int)size.x, (int)size.y, TextureFormat.ARGB32, false);
        Texture2D black = new Texture2D((int)size.x, (int)size.y, TextureFormat.ARGB32, false);
        Texture2D output = new Texture2D((int)size.x, (int)size.y, TextureFormat.ARGB32, false);


        cam.backgroundColor = Color.white;
        cam.Render();
        white.ReadPixels(new Rect(min.x, min.y, size.x, size.y), 0, 0);
        white.Apply();
        cam.backgroundColor = Color.black;
        cam.Render();
        black.ReadPixels(new Rect(min.x,min.y, size.x, size.y), 0, 0);
        black.Apply();

        for (int y = 0; y < output.height; y++)
        {
            for (int x = 0; x < output.width; x++)
            {
                // Only red is used: an opaque pixel looks the same on both backgrounds, giving
                // alpha 1, and an empty one differs by 1, giving alpha 0; white 1.0 over black 0.2
                // gives alpha 0.2.
                float alpha = white.GetPixel(x, y).r - black.GetPixel(x, y).r;
                alpha = 1.0f - alpha;
                Color color;

                if(alpha == 0)
                {
                    color = Color.clear;
                }
                else
                {
                    // Over black the captured colour is colour times alpha, so dividing restores
                    // it: 0.3 at alpha 0.5 gives 0.6.
                    color = black.GetPixel(x, y) / alpha;
                }

                color.a = alpha;

                output.SetPixel(x, y, color);
            }
        }

        return output;
    }

    private void OnDrawGizmos()
    {
        Color c = Gizmos.color;
        Gizmos.color = new Color(1f, 1f, 1f, 0.2f);
        Gizmos.DrawCube(this.transform.position + bounds.center, bounds.size);
        Gizmos.color = c;
    }
}
