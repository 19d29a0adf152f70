using UnityEngine;

/// <summary>
/// Component that tries to apply catapult colors when started.
/// </summary>
/// <remarks>
/// Requires specific shaders, game objects, and assignments to run. This is for a game that is not currently complete.
/// </remarks>
public sealed class CatapultColor : MonoBehaviour {
    /// <summary>
    /// List of colors.
    /// </summary>
    public ColorList colors;

    /// <summary>
    /// Symbol renderer group materials.
    /// </summary>
    public Material symbolMat1, symbolMat2, symbolMat3, symbolMat4;

    /// <summary>
    /// Symbol renderers.
    /// </summary>
    public Renderer[] symbol1Renderers, symbol2Renderers, symbol3Renderers, symbol4Renderers;
    
    /// <summary>
    /// Non-enum
    /// </summary>
    private Color color;

	/// <summary>
	/// One color, chosen by the colors field, is applied to all four symbol groups.
	/// </summary>
	private void Start () {
		GetColor();
		// Assign materials and colors
		SetMaterialAndColors(symbol1Renderers, symbolMat1, color);
		SetMaterialAndColors(symbol2Renderers, symbolMat2, color);
		SetMaterialAndColors(symbol3Renderers, symbolMat3, color);
		SetMaterialAndColors(symbol4Renderers, symbolMat4, color);
	}
	
	/// <summary>
	/// Any value outside the four listed leaves the default color, which is transparent black.
	/// </summary>
	private void GetColor () {
        switch (colors) {
            case ColorList.red:
                color = new Color(239/255f, 81/255f, 44/255f);
                break;
            case ColorList.green:
                color = new Color(51/255f, 184/255f, 81/255f);
                break;
            case ColorList.orange:
                color = new Color(204/255f, 127/255f, 29/255f);
                break;
            case ColorList.blue:
                color = new Color(31/255f, 131/255f, 137/255f);
                break;
        }
    }

	private void SetMaterialAndColors (Renderer[] renderers, Material mat, Color color) {
		for (int i = 0; i < renderers.Length; i++) {
            // A missing material skips that whole group.
            if (mat == null) { return; }
			renderers[i].material = mat;
			// Setting .material makes a per-renderer instance, so the color does not change the
			// shared material asset.
			renderers[i].material.SetColor("_Color2", color);
		}
	}
}
