/*
 * Adds a background sprite behind a touch button once the button's own sprite exists, scaled so
 * its height matches the button's idle sprite. After that, it copies the button renderer's color
 * to the background every frame, so the background follows the button's tint and fades.
 */
using UnityEngine;

[RequireComponent(typeof(InControl.TouchButtonControl))]
public class AddTouchButtonBackground : MonoBehaviour
{
    [SerializeField] private Sprite backgroundSprite;

    private InControl.TouchButtonControl button;
    private SpriteRenderer backgroundRenderer;

    private void Awake()
    {
        button = GetComponent<InControl.TouchButtonControl>();
    }

    private void Update()
    {
        // The button's renderer is only usable once it reports Ready. The null check on
        // backgroundRenderer makes sure the background is created at most once.
        if (button.button.Ready && backgroundRenderer == null)
        {
            AddBackground(button.button.spriteRenderer);
        }

        if (backgroundRenderer != null)
        {
            backgroundRenderer.color = button.button.spriteRenderer.color;
        }
    }

    private void AddBackground(SpriteRenderer buttonRenderer)
    {
        float currentSpriteHeight = button.button.IdleSprite.rect.height / button.button.IdleSprite.pixelsPerUnit;
        float newSpriteHeight = backgroundSprite.rect.height / backgroundSprite.pixelsPerUnit;

        // Scale factor is the ratio of world heights. For example, an idle sprite of 128 px at 100
        // ppu is 1.28 units and a background of 64 px at 100 ppu is 0.64 units, giving a uniform
        // scale of 2.
        var height = currentSpriteHeight / newSpriteHeight;

        var go = new GameObject("Background");
        backgroundRenderer = go.AddComponent<SpriteRenderer>();
        backgroundRenderer.transform.parent = buttonRenderer.transform;
        backgroundRenderer.transform.localPosition = Vector3.zero;
        backgroundRenderer.transform.localScale = new Vector3(height, height, height);
        backgroundRenderer.gameObject.layer = buttonRenderer.gameObject.layer;
        backgroundRenderer.sprite = backgroundSprite;
        // One below the button's sorting order, so the background draws behind it while sharing
        // its layer and material.
        backgroundRenderer.sortingOrder = buttonRenderer.sortingOrder - 1;
        backgroundRenderer.sharedMaterial = buttonRenderer.sharedMaterial;
    }
}
