/*
 * Builds two 160 by 560 Alpha8 textures from one interleaved byte table, with repeat wrapping,
 * point filtering and no mipmaps. The even byte of each pair goes into alphaTex and the odd byte
 * into luminTex, each scaled from 0–255 to 0–1.
 */
using UnityEngine;

public sealed class AreaTexture
{
    private const int AREA_TEX_WIDTH = 160;
    private const int AREA_TEX_HEIGHT = 560;
    
    private static readonly byte[] areaTexBytes;
    
    public Texture2D alphaTex;
    public Texture2D luminTex;
    
    public AreaTexture()
    {
        alphaTex = new Texture2D(AREA_TEX_WIDTH, AREA_TEX_HEIGHT, TextureFormat.Alpha8, false);
        alphaTex.wrapMode = TextureWrapMode.Repeat;
        alphaTex.anisoLevel = 0;
        alphaTex.filterMode = FilterMode.Point;
        
        luminTex = new Texture2D(AREA_TEX_WIDTH, AREA_TEX_HEIGHT, TextureFormat.Alpha8, false);
        luminTex.wrapMode = TextureWrapMode.Repeat;
        luminTex.anisoLevel = 0;
        luminTex.filterMode = FilterMode.Point;

        // Pixels are stored row by row, so the table needs 2 × 160 × 560 = 179200 bytes; for
        // example, i = 161 gives x = 1 and y = 1 and reads bytes 322 and 323.
        for (int i = 0; i < AREA_TEX_WIDTH * AREA_TEX_HEIGHT; i++)
        {
            int x = i % AREA_TEX_WIDTH;
            int y = i / AREA_TEX_WIDTH;
            float alpha = areaTexBytes[i * 2] / 255f;
            float lumin = areaTexBytes[i * 2 + 1] / 255f;
            alphaTex.SetPixel(x, y, new Color(0f, 0f, 0f, alpha));
            luminTex.SetPixel(x, y, new Color(0f, 0f, 0f, lumin));
        }
        // SetPixel only edits the CPU copy, and Apply uploads the pixels so the GPU textures hold
        // the data.
        alphaTex.Apply();
        luminTex.Apply();
    }
}
