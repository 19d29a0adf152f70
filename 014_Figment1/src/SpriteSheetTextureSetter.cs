/*
 * Shows one cell of an xAmount by yAmount sprite sheet by setting the material's texture scale and
 * offset, for a fixed or a random cell; with setOnEveryLoad it is applied after each save load
 * instead of at Start.
 */
using UnityEngine;
using ZaldeLix.Utility;

public sealed class SpriteSheetTextureSetter : MonoBehaviour
{
    public Renderer renderer;
    public string textureProperty = "_MainTex";
    public bool random;

    [Optional("random")]
    public bool setOnEveryLoad;

    public int xAmount = 1;
    public int yAmount = 1;

    [Optional("random", reversed = true)]
    public Vector2 selected;

    private void Start()
    {
        if (setOnEveryLoad)
        {
            SaveManager.OnPostLoad += HandlePostLoad;
        }
        else
        {
            SetTexture();
        }
    }

    private void HandlePostLoad()
    {
        SetTexture();
    }

    [ContextMenu("Set Texture")]
    private void SetTexture()
    {
        if (renderer == null)
            return;

        Vector2 spriteSize = new Vector2(1f / xAmount, 1f / yAmount);
        renderer.material.SetTextureScale(textureProperty, spriteSize);

        if (random)
        {
            selected = new Vector2(Random.Range(0, xAmount), Random.Range(0, yAmount));
        }

        // For a 4 by 2 sheet, cell (3, 1) gives scale (0.25, 0.5) and offset (0.75, 0.5);
        // Random.Range excludes its upper bound, so random cells stay in range.
        Vector3 offset = Vector3.Scale(selected, spriteSize);

        renderer.material.SetTextureOffset(textureProperty, offset);
    }
}
