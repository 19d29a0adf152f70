/*
 * Controls a touch-driven camera for screenshots. On enable it registers a camera target seeded
 * from the current camera's offset and size. One finger pans the screen offset toward a smoothed
 * target, and two fingers pinch-zoom the orthographic size around a focus weighted by finger
 * movement. After a single finger lifts, the remaining pan velocity decays. All smoothing uses
 * unscaled time and the target ignores time scale, so it keeps working while the game is paused.
 * Each frame the offset is clamped to a range that widens as the camera zooms in.
 */
using UnityEngine;

public class ScreenshotCamera : MonoBehaviour {
	
	[SerializeField] private CameraBehaviour cameraControlBehaviour;
	[SerializeField] private float maxCameraOffset;
	[SerializeField] private float smoothTime;
	[SerializeField] private float zoomSmoothTime;
	[SerializeField] private float panDecelerationTime = 0.5f;
	[SerializeField] private float maxOrthographicScale = 1f;
	[SerializeField] private float minOrthographicScale = 0.5f;
	[SerializeField] private float minResidualVelocity;
	
	private float panDeceleration = 0.1f;
	private float baseOrthographicSize, maxOrthographicSize, minOrthographicSize;
	private float zoomVelocity;
	private Vector2 panVelocity;
	private Vector2 panTarget;
	private float zoomTarget;

	private int previousTouchCount;

	private void OnEnable() {
		// The controller's addition is removed so the zoom range is relative to the plain size,
		// e.g. base 5 with scales 0.5 and 1 gives 2.5 to 5.
		baseOrthographicSize = CameraManager.CameraController.GetOrthographicSize() - CameraManager.CameraController.orthographicSizeAddition;
		maxOrthographicSize = baseOrthographicSize * maxOrthographicScale;
		minOrthographicSize = baseOrthographicSize * minOrthographicScale;
		
		cameraControlBehaviour.Target.targetOffsetHasValue = true;
		cameraControlBehaviour.Target.targetOffset = CameraManager.CameraController.GetTargetOffset();
		cameraControlBehaviour.Target.screenOffsetHasValue = true;
		cameraControlBehaviour.Target.screenOffset = Vector2.zero;
		cameraControlBehaviour.Target.orthographicScaleHasValue = false;
		cameraControlBehaviour.ignoreTimeScale = true;
		
		cameraControlBehaviour.Target.orthoGraphicSizeHasValue = true;
		cameraControlBehaviour.Target.orthographicSize = baseOrthographicSize;
		
		CameraManager.CameraController.AddCameraTarget(this, cameraControlBehaviour, -1f);
		
		panTarget = Vector2.zero;
		zoomTarget = baseOrthographicSize;
	}

	private void OnDisable() {
		CameraManager.CameraController.RemoveCameraTarget(cameraControlBehaviour);
	}

	private void Update() {
		
		// TouchCountChanged also updates previousTouchCount, so it runs once per change.
		if (previousTouchCount != Input.touchCount) {
			TouchCountChanged(Input.touchCount);
		}

		//If no touches and moving, gradually decelerate
		if (Input.touchCount == 0 && panVelocity.sqrMagnitude > 0f) {
			// Once this frame's deceleration step reaches the squared speed, velocity is zeroed.
			// Otherwise the velocity shrinks along its direction and the offset drifts by it.
			if(panDeceleration * Time.unscaledDeltaTime >= panVelocity.sqrMagnitude) {
				panVelocity = Vector2.zero;
			} else {
				panVelocity -= panDeceleration * Time.unscaledDeltaTime * panVelocity.normalized;
				cameraControlBehaviour.target.screenOffset += panVelocity * Time.unscaledDeltaTime;
				// panTarget follows the drift so a new touch starts from where the camera ended
				// up.
				panTarget = cameraControlBehaviour.target.screenOffset;
			}
		}

		if (Input.touchCount == 1) {
			//Panning
			//Take the per-frame moment as the pan momentum
			var deltaPosition = Input.touches[0].deltaPosition;
			// The pixel delta is scaled to world units and subtracted. SmoothDamp then writes
			// panVelocity, which becomes the drift velocity after release.
			panTarget -= deltaPosition * GetPixelToUnitFactor();
			panTarget = ConstrainPosition(panTarget);

			cameraControlBehaviour.target.screenOffset = Vector2.SmoothDamp(
				cameraControlBehaviour.target.screenOffset,
				panTarget,
				ref panVelocity,
				smoothTime,
				float.MaxValue,
				Time.unscaledDeltaTime
			);
		}

		if (Input.touchCount == 2) {
			//Zooming
			var touch0 = Input.touches[0];
			var touch1 = Input.touches[1];
			
			var currentTouchDist = Vector2.Distance(touch0.position, touch1.position);
			var previousTouchDist = Vector2.Distance(touch0.position - touch0.deltaPosition, touch1.position - touch1.deltaPosition);
			// This equals 2 minus the distance ratio: spreading fingers from 100 to 120 px gives
			// 0.8, shrinking the size by 20 percent; pinching to 80 px gives 1.2.
			var deltaTouchDist = 1 + (1 - currentTouchDist / previousTouchDist);

			var currentZoom = zoomTarget;
			
			//Calculate zoom focus
			var touch0Position = touch0.position;
			var touch1Position = touch1.position;

			var touch0Magnitude = touch0.deltaPosition.magnitude;
			var touch1Magnitude = touch1.deltaPosition.magnitude;

			var zoomFocus = touch0Position;

			if (touch0Magnitude > 0f || touch1Magnitude > 0f) {
				// This is touch0's share of the movement. If touch0 moves 3 px and touch1 moves 1
				// px, the share is 0.75 and the focus sits three quarters of the way toward
				// touch1. When neither finger moved, the focus stays at touch0.
				var totalMagnitude = touch0Magnitude / (touch0Magnitude + touch1Magnitude);
				//0 = touch0, 1 = touch1, 0.5 = middle

				zoomFocus = touch0Position + (touch1Position - touch0Position) * totalMagnitude;
			}

			// Gives the focus relative to screen centre, each axis in -0.5..0.5.
			var zoomFocusNormal = new Vector2(zoomFocus.x / Screen.width - 0.5f, zoomFocus.y / Screen.height - 0.5f);

			zoomTarget = Mathf.Clamp(currentZoom * deltaTouchDist, minOrthographicSize, maxOrthographicSize);

			var orthographicSizeBefore = cameraControlBehaviour.Target.orthographicSize;

			cameraControlBehaviour.Target.orthographicSize = Mathf.SmoothDamp(
				cameraControlBehaviour.Target.orthographicSize,
				zoomTarget,
				ref zoomVelocity,
				zoomSmoothTime,
				float.MaxValue,
				Time.unscaledDeltaTime
			);

			// Relative size change for this frame, e.g. 5 to 4.5 gives -0.1. The focus offset
			// scaled by it is subtracted, shifting the view toward the pinch point as it zooms in.
			var relZoomChange = cameraControlBehaviour.Target.orthographicSize / orthographicSizeBefore - 1f;

			var zoomOffset = new Vector2(zoomFocusNormal.x * Screen.width * relZoomChange, zoomFocusNormal.y * Screen.height * relZoomChange);
			zoomOffset *= GetPixelToUnitFactor();
			cameraControlBehaviour.target.screenOffset -= zoomOffset;
			panTarget = cameraControlBehaviour.target.screenOffset;
		}

		// The clamp runs every frame, whatever the touch count.
		cameraControlBehaviour.target.screenOffset = ConstrainPosition(cameraControlBehaviour.target.screenOffset);
	}

	private void TouchCountChanged(int newTouchCount) {
		//If there's no more touches and 1 was removed, start decelerating
		if (newTouchCount == 0 && previousTouchCount == 1) {
			var velocityMagnitude = panVelocity.magnitude;
			if (velocityMagnitude > minResidualVelocity) {
				panDeceleration = velocityMagnitude / panDecelerationTime;
			} else {
				panVelocity = Vector2.zero;
				panDeceleration = 0;
			}
		}

		previousTouchCount = newTouchCount;
	}
	
	private float GetPixelToUnitFactor() {
		// World units per pixel, since orthographic size is half the view height, e.g. height 1080
		// and size 5 give 5/540.
		return 1f / (Screen.height / 2f / CameraManager.Camera.orthographicSize);
	}
	
	private Vector2 ConstrainPosition(Vector2 position) {
		var constrainedPosition = new Vector2();
		// Allowed offset grows as the camera zooms in, e.g. maxCameraOffset 2, max size 5 and
		// current size 4 give 3 vertically, scaled by aspect horizontally.
		var maxOffset = maxCameraOffset + maxOrthographicSize - CameraManager.Camera.orthographicSize;
		var horizontalMaxOffset = maxOffset * CameraManager.Camera.aspect;

		constrainedPosition.y = Mathf.Max(-maxOffset, Mathf.Min(position.y, maxOffset));
		constrainedPosition.x = Mathf.Max(-horizontalMaxOffset, Mathf.Min(position.x, horizontalMaxOffset));

		return constrainedPosition;
	}
}
