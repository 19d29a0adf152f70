/*
 * Rescales a quad to the view of an orthographic camera each time the camera controller reports a
 * move. For example, size 5 and aspect 16/9 give a view 17.78 by 10. Fill uses 17.78 for both
 * axes, Fit uses 10 for both, and Stretch uses 17.78 by 10. Each result is multiplied by
 * scaleFactor.
 */
using UnityEngine;

public sealed class QuadScaleToOrthographicCamera : MonoBehaviour
{
	public Camera cachedCamera;
	public Mode mode;
	public float scaleFactor = 1f;

	private void Start()
	{
		CameraManager.CameraController.OnPostMove += HandleCameraPostMove;
	}

	private void HandleCameraPostMove(Camera camera)
	{
		cachedCamera = camera;
		HandleMode(camera);
	}

	private void HandleMode(Camera c)
	{
		switch (mode)
		{
			case Mode.Fill:
				Fill();
				break;
			case Mode.Fit:
				Fit();
				break;
			// Stretch and any value outside the enum both land here.
			default:
				Stretch();
				break;
		}
	}
	
	private void Fill()
	{
		Vector2 cameraScale = GetCameraScale();
		float s = Mathf.Max(cameraScale.x, cameraScale.y);
		SetQuadScale(s, s);
	}

	private void OnDestroy()
	{
		Camera.onPreCull -= HandleMode;
	}

	private void Fit()
	{
		Vector2 cameraScale = GetCameraScale();
		float s = Mathf.Min(cameraScale.x, cameraScale.y);
		SetQuadScale(s, s);
	}

	private void Stretch()
	{
		Vector2 cameraScale = GetCameraScale();
		SetQuadScale(cameraScale.x, cameraScale.y);
	}

	private Vector2 GetCameraScale()
	{
		// An orthographic size is half the view height, so it is doubled.
		float height = cachedCamera.orthographicSize * 2;
		return new Vector2(height * cachedCamera.aspect, height) * scaleFactor;
	}

	private void SetQuadScale(float x, float y)
	{
		transform.localScale = new Vector3(x, y, 1);
	}

	public enum Mode
	{
		Fill = 0,
		Fit = 1,
		Stretch = 2
	}
}
