/*
 * Each frame, publishes this UI element's bottom-left corner, width and height as fractions of the
 * screen size in the global shader vector _MASKCOORDS.
 */
using UnityEngine;
using UnityEngine.UI;

public sealed class UIScreenSpaceMask : MonoBehaviour
{
	private RectTransform rectTransform;
	private Vector3[] worldCorners = new Vector3[4];

	void Start()
	{
		rectTransform = GetComponent<RectTransform>();
	}

	void Update()
	{
		Shader.SetGlobalVector("_MASKCOORDS", GetScreenCoordinates(rectTransform));
	}

	public Vector4 GetScreenCoordinates(RectTransform uiElement)
	{
		uiElement.GetWorldCorners(worldCorners);
		
		// Corner 0 is bottom-left and corner 2 is top-right. Dividing by the screen size gives 0
		// to 1 fractions only when world units equal pixels, as on a screen-space overlay canvas.
		return new Vector4(worldCorners[0].x/Screen.width, worldCorners[0].y/Screen.height, 
		                   (worldCorners[2].x-worldCorners[0].x)/Screen.width, (worldCorners[2].y-worldCorners[0].y)/Screen.height);
	}
}
