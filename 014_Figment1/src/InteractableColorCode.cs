/*
 * At start, tints the first material of model's renderer with colorCode. When useDropDown is set,
 * colorCode is first replaced with a preset for the chosen ColorCodes value.
 */
using UnityEngine;

public sealed class InteractableColorCode : MonoBehaviour {
   
    
    public ColorCodes colors;
    public Color32 colorCode;
    public Transform model;
    public bool useDropDown = true;

    private Renderer cachedRenderer;
    void Start () {
        if (useDropDown) {
            // Values without a case leave the colorCode set in the inspector unchanged.
            switch (colors) {
                case ColorCodes.Red:
                    colorCode = new Color(0.94f, 0.32f, 0.17f, 1f);
                    break;
                case ColorCodes.Green:
                    colorCode = new Color(0.2f, 0.72f, 0.58f, 1f);
                    break;
                case ColorCodes.Blue:
                    colorCode = new Color(0.12f, 0.51f, 0.54f, 1f);
                    break;
                case ColorCodes.Orange:
                    colorCode = new Color(80f, 0.5f, 0.11f, 1f);
                    break;
                default:
                    break;
            }
        }

        cachedRenderer = model.GetComponent<Renderer>();
        // materials returns this renderer's own material instances, so only this object's color
        // changes.
        cachedRenderer.materials[0].SetColor("_Color", colorCode);
    }
}
