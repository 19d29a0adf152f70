/*
 * Each frame, moves seven parallax layers by scaling the world origin's camera-local position with
 * per-layer factors, keeping each layer's own z. The context-menu entry runs the same placement
 * outside play.
 */
using UnityEngine;

public sealed class BackgroundLayers : MonoBehaviour
{

	public Transform mainCamera;
	
	public Transform foreLayer;
	public Transform foreLayer2;
	public Transform foreLayer3;
	public Transform nearNearLayer;
	public Transform nearLayer;
	public Transform middleLayer;
	public Transform farLayer;

    public Vector4 LayerSpeeds = new Vector4(.9f, 0.8f, 0.5f, 0.2f);
	
	public Vector4 LayerSpeeds2 = new Vector4(1.5f, 2f, 0, 0);
    private Vector2 viewCamPos;
	
	void Start () {
		if (mainCamera == null) {
			mainCamera = CameraManager.Camera.transform;
		}
	}
	
	void Update () {
		PositionLayers();
	}

	void PositionLayers()
	{
		// This is the world origin seen from the camera. With an unrotated camera moved to x = 10,
		// this is x = -10, so a layer with factor 0.5 goes to x = -5.
		viewCamPos = mainCamera.InverseTransformPoint(0, 0, 0).xy();
		
		// Foreground layers use LayerSpeeds2. Its default z is 0, so foreLayer3 stays at 0 in x
		// and y.
		foreLayer.localPosition = new Vector3(viewCamPos.x * LayerSpeeds2.x, viewCamPos.y * LayerSpeeds2.x, foreLayer.localPosition.z);
		foreLayer2.localPosition = new Vector3(viewCamPos.x * LayerSpeeds2.y, viewCamPos.y * LayerSpeeds2.y, foreLayer2.localPosition.z);
		foreLayer3.localPosition = new Vector3(viewCamPos.x * LayerSpeeds2.z, viewCamPos.y * LayerSpeeds2.z, foreLayer3.localPosition.z);

		// Background layers use LayerSpeeds x through w, from nearest to farthest.
		nearNearLayer.localPosition = new Vector3(viewCamPos.x * LayerSpeeds.x, viewCamPos.y * LayerSpeeds.x, nearNearLayer.localPosition.z);
		nearLayer.localPosition = new Vector3(viewCamPos.x * LayerSpeeds.y, viewCamPos.y * LayerSpeeds.y, nearLayer.localPosition.z);
		middleLayer.localPosition = new Vector3(viewCamPos.x * LayerSpeeds.z, viewCamPos.y * LayerSpeeds.z, middleLayer.localPosition.z);
		farLayer.localPosition = new Vector3(viewCamPos.x * LayerSpeeds.w, viewCamPos.y * LayerSpeeds.w, farLayer.localPosition.z);
	}
	
	[ContextMenu("Update Parallax")]
	void UpdateParallax()
	{
		PositionLayers();
	}
}
