/*
 * Positions an orthographic camera each frame by blending a priority queue of camera behaviours, a
 * combined weighted target and a default behaviour. LateUpdate first moves the camera and sets its
 * size (and a child UI camera's size) from whichever source answers first, then places an audio
 * listener target by spherecasting forward. Callers add or remove queued behaviours; the first
 * queue entry becomes the current behaviour and supplies move, zoom and time settings, falling
 * back to the default. Shake, death, spin-charge and final-attack zooms are layered on top of the
 * base position and size. GetState and SetState save and restore the queue and interpolation
 * progress.
 */
using System.Collections.Generic;
using ZaldeLix.LegacyManagers;
using ZaldeLix.State;
using ZaldeLix.Utility;
using ZaldeLix.Identifiable;
using UnityEngine;

/// <summary>
/// Controls and sets the behaviour of the camera. 
/// </summary>
[RequireComponent(typeof(Camera))]
public sealed class CameraController : ErrorLessStateBehaviour
{
	/// <summary>
	/// When false, LateUpdate skips position, size and audio listener updates, but post-move
	/// subscribers are still invoked every frame.
	/// </summary>
	public bool isActive = true;

	/// <summary>
	/// Subscribers get the camera after each LateUpdate move, whether or not the controller is
	/// active.
	/// </summary>
	public event System.Action<Camera> OnPostMove
	{
		add
		{
			onPostMove.Subscribe(value);
		}
		remove
		{
			onPostMove.Unsubscribe(value);
		}
	}

	public CameraBehaviour DefaultBehaviour
	{
		get
		{
			return prioritizedTargets.DefaultBehaviour;
		}
	}
	
	private OrderedList<QueuedCameraTarget> CameraTargetQueue
	{
		get
		{
			return prioritizedTargets.Queue;
		}
	}
	private CombinedCameraTarget CombinedTarget
	{
		get
		{
			return prioritizedTargets.CombinedTarget;
		}
	}

	/// <summary>
	/// Yields each queued target's sender in queue order; the combined and default targets
	/// contribute nothing.
	/// </summary>
	public IEnumerable<Object> Affectors
	{
		get
		{
			for (int i = 0; i < CameraTargetQueue.Count; i++)
			{
				yield return CameraTargetQueue[i].Sender;
			}
		}
	}

	/// <summary>
	/// Fallback for every setting the current behaviour leaves unset, and the last source consulted
	/// by the prioritized lookups.
	/// </summary>
	public CameraBehaviour defaultBehaviour = new CameraBehaviour()
	{
		target = new CameraTarget()
		{
			targetOffsetHasValue = true,
			targetOffset = new Vector3(-20.6f, 15.49f, -20.6f),
			orthoGraphicSizeHasValue = true,
			orthographicSize = 5.00f,
			includePlayerInTargets = true
		},

		moveModeHasValue = true,
		moveMode = TargetMode.MoveTowards,
		
		moveSpeedHasValue = true,
		moveSpeed = 8,
		
		moveSmoothTime = 0.5f,
		moveSmoothTimeHasValue = true,

		moveInterpolationHasValue = true,
		moveInterpolation = Interpolation.Linear,
		moveDurationHasValue = true,
		moveDuration = 1.2f,

		zoomModeHasValue = true,
		zoomMode = TargetMode.MoveTowards,
		
		zoomSpeedHasValue = true,
		zoomSpeed = 8,
		
		zoomSmoothTimeHasValue = true,
		zoomSmoothTime = 0.1f,
		
		zoomInterpolationHasValue = true,
		zoomInterpolation = Interpolation.Linear,
		
		zoomDurationHasValue = true,
		zoomDuration = 0.125f,

		ignoreTimeScale = false
	};

	/// <summary>
	/// Added after scaling in GetOrthographicSize: 4.5 / 16 is 0.28125 world units.
	/// </summary>
	[Tooltip("The orthographic size will be increased by this constant amount.")]
	public float orthographicSizeAddition = 4.5f / 16f;

	[Header("Death Zoom")]
	[Tooltip("Interpolation used for zoom effect when player dies.")]
	public ExtendedCurve deathZoomInterpolation;
	[Tooltip("Duration in seconds for the zoom effect to complete.")]
	public float deathZoomDuration = 1f;
	[Tooltip("Orthographic offset the zoom effect will move towards.")]
	public float deathZoomOrthographicOffset = 5f;
	/// <summary>
	/// Positive infinity means no death zoom is playing; PlayDeathZoom sets it to the current time.
	/// </summary>
	private float deathZoomStartTime;

	[Header("Spin Charge Zoom")]
	public float spinChargeZoomOrthographicOffset = 2f;

	public ExtendedCurve spinChargeZoomInterpolationForward = new ExtendedCurve(Interpolation.EaseOut);
	public float spinChargeZoomDurationForward = 1.3f;
	public ExtendedCurve spinChargeZoomInterpolationBack = new ExtendedCurve(Interpolation.Linear);
	public float spinChargeZoomDurationBackHard = 0.1f;
	public float spinChargeZoomDurationBackSoft = 1f;
	/// <summary>
	/// Back duration chosen by StopSpinChargeZoom: the hard or soft value.
	/// </summary>
	private float spinChargeZoomDurationCurrentBack;
	/// <summary>
	/// Current progress from 0 to 1 and the value it moves toward; at 1 the full spin-charge offset
	/// applies.
	/// </summary>
	private float spinChargeZoomT = 0;
	private float spinChargeZoomTargetT = 0;

	[Header("Final Attack Zoom")]
	public float finalAttackZoomOrthographicOffset = -1f;
	public ExtendedCurve finalAttackZoomInterpolationForward = new ExtendedCurve(Interpolation.Linear);
	public float finalAttackZoomDurationForward = 0.05f;
	public ExtendedCurve finalAttackZoomInterpolationBack = new ExtendedCurve(Interpolation.EaseInBack);
	public float finalAttackZoomDurationBack = 1f;

	/// <summary>
	/// Same 0 to 1 progress scheme as the spin-charge zoom, driven by PlayFinalAttackZoom and
	/// StopFinalAttackZoom.
	/// </summary>
	private float finalAttackZoomT = 0;
	private float finalAttackZoomTargetT = 0;

	[Tooltip("The factor that the camera will zoom out by on low aspect ratios")]
	[SerializeField]
	private float lowAspectRatioScaleFactor = 1.25f;

	[Tooltip("Surfaces taken into consideration when finding the position of the audio listener.")]
	public LayerMask audioListenerTargetCollisions; 

	[Header("Audio Listener")]
	[Tooltip("Radius of spherecast used for placing audio listener.")]
	public float audiolistenerRadius = 3.5f;

	[Tooltip("Maximum depth change when moving the audio listener in meters per second.")]
	public float audioListenerTargetSpeed = 10;

	/// <summary>
	/// Presents the queue, combined target and default target as one indexed sequence for the Get*
	/// lookups.
	/// </summary>
	private PrioritizedTargetsList prioritizedTargets;
	/// <summary>
	/// Queue entry whose behaviour is in force; null means DefaultBehaviour applies. UpdateTarget
	/// keeps it equal to the queue's first entry.
	/// </summary>
	private QueuedCameraTarget currentQueuedTarget;

	private Camera cachedCamera;
	private Camera cachedUICamera;
	
	/// <summary>
	/// World direction the camera looks along; UpdatePosition snaps motion along it instead of
	/// smoothing it.
	/// </summary>
	private Vector3 cameraForward;

	/// <summary>
	/// Start time and start position of an Interpolate-mode move, set in UpdateTarget when the
	/// current target changes.
	/// </summary>
	private float moveStartTime;
	private Vector3 moveStartPosition;
	private Vector3 movePosition;

	/// <summary>
	/// Base zoom before the death, spin-charge and final-attack offsets are added; smoothing and
	/// interpolation work on this value.
	/// </summary>
	private float zoomSize;
	private float zoomStartTime;
	private float zoomStartPosition;

	private bool isShaking;
	private ShakeTarget shakeTarget;

	private SafeAction<Camera> onPostMove = new SafeAction<Camera>();

	private Transform audioListenerTarget;
	private float audioListenerDistance;

	private Vector3SmoothDamp positionSmoothing;
	private FloatSmoothDamp zoomSmoothing;

	/// <summary>
	/// Builds the target list before any other method reads it, and seeds movePosition and zoomSize
	/// from the camera's current state so the first frame starts where the camera is. Reading
	/// CachedCamera here also fills the cachedCamera field that UpdateByTarget passes to
	/// subscribers.
	/// </summary>
	private void Awake()
	{
		Identifier = -110;
		prioritizedTargets = new PrioritizedTargetsList(new OrderedList<QueuedCameraTarget>(), new CombinedCameraTarget(), defaultBehaviour);
		audioListenerTarget = CachedTransform.FindChildWithName("AudioListenerTarget");
		
		movePosition = CachedTransform.position;
		zoomSize = CachedCamera.orthographicSize;
		deathZoomStartTime = float.PositiveInfinity;

		positionSmoothing = new Vector3SmoothDamp(1f / 120f);
		zoomSmoothing = new FloatSmoothDamp(1f / 120f);
	}

	/// <summary>
	/// Computes cameraForward from the manager's rotation and hands the audio listener child to
	/// AudioListenerManager.
	/// </summary>
	protected override void Start()
	{
		base.Start();
		cameraForward = CameraManager.Rotation * Vector3Utility.forward;
		CameraManager.Instance.Register(CachedCamera);
		AudioListenerManager.Target = audioListenerTarget;
	}

	/// <summary>
	/// Moves the camera first, then places the audio listener from the new camera position.
	/// </summary>
	private void LateUpdate()
	{
		UpdateByTarget();
		UpdateAudioListenerTarget();
	}

	/// <summary>
	/// Moves the listener along the camera's local z toward where the spherecast hits; with no hit
	/// it stays where it was.
	/// </summary>
	private void UpdateAudioListenerTarget()
	{
		if (!isActive)
			return;

		RaycastHit hit;
		if (Physics.SphereCast(CachedTransform.position, audiolistenerRadius, CachedTransform.forward, out hit, float.PositiveInfinity, audioListenerTargetCollisions))
		{
			// The listener aims for the hit distance plus the radius. Example: radius 3.5 and hit
			// at 10 give 13.5; at speed 10 and a 0.02 s frame it moves 0.2 toward that.
			audioListenerDistance = Mathf.MoveTowards(audioListenerDistance, hit.distance + audiolistenerRadius, DeltaTime * audioListenerTargetSpeed);
			audioListenerTarget.localPosition = audioListenerTarget.localPosition.ReplaceZ(audioListenerDistance);
		}
	}

	public void RegisterWeightedCameraTarget(IWeightedCameraTarget target)
	{
		CombinedTarget.Add(target);
	}

	public void UnRegisterWeightedCameraTarget(IWeightedCameraTarget target)
	{
		CombinedTarget.Remove(target);
	}
	
	/// <summary>
	/// Seeds with the default offset, then asks each prioritized source in order, passing that
	/// seed; the first non-null answer wins, else the seed is returned.
	/// </summary>
	public Vector3 GetTargetOffset()
	{
		Vector3 value = DefaultBehaviour.GetTargetOffset(Vector3Utility.zero) ?? Vector3Utility.zero;

		for (int i = 0; i < prioritizedTargets.Count; i++)
		{
			Vector3? offset = prioritizedTargets[i].GetTargetOffset(value);

			if (offset != null)
			{
				return offset.Value;
			}
		}

		return value;
	}

	/// <summary>
	/// Same first-non-null scan as GetTargetOffset, but for the point the camera follows.
	/// </summary>
	private Vector3 GetTargetPosition()
	{
		Vector3 value = DefaultBehaviour.GetTargetPosition(Vector3Utility.zero) ?? Vector3Utility.zero;

		for (int i = 0; i < prioritizedTargets.Count; i++)
		{
			Vector3? position = prioritizedTargets[i].GetTargetPosition(value);

			if (position != null)
			{
				return position.Value;
			}
		}

		return value;
	}

	/// <summary>
	/// Clears isShaking once elapsed time passes the shake's run time, so the shake ends on its
	/// own. The curve's x and y are rotated into camera space.
	/// </summary>
	private Vector3 GetShakeOffset()
	{
		if (!isShaking)
		{
			return Vector3.zero;
		}

		float elapsed = Time - shakeTarget.shakeStartTime;
		if (elapsed > shakeTarget.RunTime)
		{
			isShaking = false;
			return Vector3.zero;
		}

		return CameraManager.Rotation * (Vector3)shakeTarget.shake.Evaluate(elapsed);
	}

	/// <summary>
	/// Only one shake is kept; a new call replaces any running shake and restarts its clock.
	/// </summary>
	public void SetCameraShake(CameraShake shake, Object sender)
	{
		isShaking = true;
		shakeTarget = new ShakeTarget(shake, sender, this);
	}

	/// <summary>
	/// Ends the shake only if the given sender started it, so one sender cannot cancel another's
	/// shake.
	/// </summary>
	public void RemoveShake(Object sender)
	{
		if (shakeTarget.sender == sender)
		{
			isShaking = false;
		}
	}

	/// <summary>
	/// First source with a non-null flag decides; if none gives one the answer is false.
	/// </summary>
	private bool GetUseMaxTargetZoom()
	{
		for (int i = 0; i < prioritizedTargets.Count; i++)
		{
			bool? value = prioritizedTargets[i].UseMaxTargetZoom;
			if (value != null)
			{
				return value.Value;
			}
		}

		return false;
	}

	/// <summary>
	/// Without the max flag, the first non-null zoom is returned. With it, all non-null zooms are
	/// scanned and the largest kept, starting from 0. Example: zooms 1.5 and 3 give 3; only -2
	/// gives 0. No answer at all gives 0.
	/// </summary>
	private float GetTargetZoom(bool useMaxTargetZoom)
	{
		float value = 0;
		for (int i = 0; i < prioritizedTargets.Count; i++)
		{
			float? target = prioritizedTargets[i].GetTargetZoom();

			if (target != null)
			{
				if (!useMaxTargetZoom)
				{
					return target.Value;
				}

				value = Mathf.Max(value, target.Value);
			}
		}

		return value;
	}

	/// <summary>
	/// Default size seeds the scan; the first non-null size is scaled and offset. Example: size 5,
	/// scale 1 on 16:9 gives 5.28125; on 4:3 the scale becomes 1.25 and the result 6.53125.
	/// </summary>
	public float GetOrthographicSize()
	{
		float value = DefaultBehaviour.GetOrthographicSize(0).GetValueOrDefault();
		for (int i = 0; i < prioritizedTargets.Count; i++)
		{
			float? size = prioritizedTargets[i].GetOrthographicSize(value);

			if (size != null)
			{
				return size.Value * GetOrthographicScale() + orthographicSizeAddition;
			}
		}

		// Reached only when no source gives a size; the base is then zero and no scale is applied.
		return 0 + orthographicSizeAddition;
	}

	/// <summary>
	/// First non-null scale wins, else 1; a width/height ratio at or below 1.4 then multiplies it
	/// by lowAspectRatioScaleFactor.
	/// </summary>
	private float GetOrthographicScale()
	{
		float value = 1;

		for (int i = 0; i < prioritizedTargets.Count; i++)
		{
			float? size = prioritizedTargets[i].GetOrthographicScale();
			if (size != null)
			{
				value = size.Value;
				break;
			}
		}

		//adjust camera on low aspect ratios (<1.4 ratios)
		if ((float)Screen.width / Screen.height <= 1.4)
		{
			value *= lowAspectRatioScaleFactor;
		}

		return value;
	}

	/// <summary>
	/// Position and size are updated every frame, and the target counts as reached only when both
	/// report done.
	/// </summary>
	private void UpdateByTarget()
	{
		if (isActive)
		{
			bool targetPositionReached = UpdatePosition();
			bool targetValueReached = UpdateCameraSize();

			UpdateTargetReached(targetPositionReached & targetValueReached);
		}
		
		onPostMove.Invoke(cachedCamera);
	}

	/// <summary>
	/// Called each frame; while both are reached the current target is notified again on every
	/// frame.
	/// </summary>
	private void UpdateTargetReached(bool targetValuesReached)
	{
		if (currentQueuedTarget != null && targetValuesReached)
		{
			currentQueuedTarget.CameraTarget.ReachedTargetOrLostFocus(this);
		}
	}

	/// <summary>
	/// Combines the prioritized position and offset into one goal, then either interpolates from
	/// the recorded start or chases the goal. It writes the result through the shake offset and
	/// reports whether the goal is reached.
	/// </summary>
	private bool UpdatePosition()
	{
		Vector3 origin = GetTargetPosition();
		Vector3 offset = GetTargetOffset();
		
		Vector3 target = origin + offset;
		bool reached;

		if (MoveMode == TargetMode.Interpolate)
		{
			// Example: duration 1.2 s with 0.6 s elapsed gives t 0.5. The epsilon floor keeps t
			// above zero on the first frame, and t is clamped by the interpolation range.
			float t = Mathf.Max(Time - moveStartTime, float.Epsilon) / MoveDuration;
			movePosition = Interpolate.Get(moveStartPosition, target, t, MoveInterpolation, Interpolate.Range.Clamped);

			reached = t >= 1;
		}
		else
		{
			//offset of player to current camera target
			Vector3 playerDifference = target - movePosition;
			//project onto camera forward. only move up/down relative to camera
			Vector3 playerVerticalDifference = cameraForward * Vector3.Dot(playerDifference, cameraForward);
			
			//only move up/down relative to camera
			movePosition += playerVerticalDifference;
			// The depth component was already applied to movePosition, so only the sideways part
			// is left for smoothing.
			target -= playerVerticalDifference; //remove vertical for smooth/move towards

			Vector3 maybeMoveTo = positionSmoothing.SmoothDamp(movePosition, target, MoveSmoothTime, MoveSpeed, DeltaTime);

			// A smooth time of zero switches to constant-speed MoveTowards; the SmoothDamp result
			// is then discarded.
			if (MoveSmoothTime > 0)
			{
				movePosition = maybeMoveTo;
			}
			else
			{
				movePosition = Vector3.MoveTowards(movePosition, target, MoveSpeed * DeltaTime);
			}

			reached = Approximately(movePosition, target);
		}

		SetPositionByMovePosition(movePosition);
		return reached;
	}
	
	/// <summary>
	/// Shake offsets the shown position only; movePosition itself stays unshaken so smoothing is
	/// not disturbed.
	/// </summary>
	private void SetPositionByMovePosition(Vector3 movePosition)
	{
		Vector3 shake = GetShakeOffset();
		SetPosition(movePosition - (CachedTransform.right * shake.x - CachedTransform.up * shake.y));
	}
	
	/// <summary>
	/// A NaN position is ignored, leaving the camera where it was.
	/// </summary>
	private void SetPosition(Vector3 position)
	{
		if (!position.IsNan())
		{
			CachedTransform.position = position;
		}
	}

	/// <summary>
	/// Snaps straight to the target position and size, clearing smoothing velocities so no leftover
	/// motion carries on. The death, spin-charge and final-attack offsets are not added here.
	/// </summary>
	public void Warp()
	{
		if (isActive)
		{
			positionSmoothing.Velocity = Vector3Utility.zero;
			zoomSmoothing.Velocity = 0;

			movePosition = GetTargetPosition() + GetTargetOffset();
			SetPositionByMovePosition(movePosition);
			zoomSize = GetTargetZoom(GetUseMaxTargetZoom()) + GetOrthographicSize();
			CachedCamera.orthographicSize = zoomSize;
			CachedUICamera.orthographicSize = CachedCamera.orthographicSize;
		}
	}

	/// <summary>
	/// Each axis must be within 0.01; the move and zoom reached checks both use this tolerance.
	/// </summary>
	private bool Approximately(Vector3 a, Vector3 b)
	{
		return Approximately(a.x, b.x) && Approximately(a.y, b.y) && Approximately(a.z, b.z);
	}

	private bool Approximately(float a, float b)
	{
		return Mathf.Abs(a - b) <= 0.01f;
	}

	/// <summary>
	/// Returns progress per second. Example: forward duration 1.3 gives about 0.77, so t climbs
	/// from 0 to 1 in 1.3 s. Any target other than 1 uses the back duration.
	/// </summary>
	private float GetZoomSpeed(float targetT, float durationForward, float durationBack)
	{
		if (targetT == 1)
			return 1 / durationForward;

		return 1 / durationBack;
	}

	/// <summary>
	/// Elapsed time over duration is the curve's t. When stopped, the start time is positive
	/// infinity, so elapsed time is negative infinity.
	/// </summary>
	private float GetDeathZoom()
	{
		float timeInSeconds = Time - deathZoomStartTime;
		return deathZoomInterpolation.Get(0.0f, deathZoomOrthographicOffset, timeInSeconds / deathZoomDuration);
	}

	/// <summary>
	/// At rest at 0 or 1 it returns the end value without advancing. Otherwise it steps t toward
	/// the target and reads the forward curve when heading to 1 and the back curve when heading to
	/// 0.
	/// </summary>
	private float GetSpinChargeZoom()
	{
		if (spinChargeZoomT == spinChargeZoomTargetT)
		{
			if (spinChargeZoomTargetT == 0)
				return 0;
			if (spinChargeZoomTargetT == 1)
				return spinChargeZoomOrthographicOffset;
		}

		float zoomSpeed = GetZoomSpeed(spinChargeZoomTargetT, spinChargeZoomDurationForward, spinChargeZoomDurationCurrentBack);

		spinChargeZoomT = Mathf.MoveTowards(spinChargeZoomT, spinChargeZoomTargetT, DeltaTime * zoomSpeed);

		var curve = spinChargeZoomTargetT == 1 ? spinChargeZoomInterpolationForward : spinChargeZoomInterpolationBack;

		return curve.Get(0f, spinChargeZoomOrthographicOffset, spinChargeZoomT);
	}

	/// <summary>
	/// Same scheme as GetSpinChargeZoom, with its own offset, curves and durations.
	/// </summary>
	private float GetFinalAttackZoom()
	{
		if (finalAttackZoomT == finalAttackZoomTargetT)
		{
			if (finalAttackZoomTargetT == 0)
				return 0;
			if (finalAttackZoomTargetT == 1)
				return finalAttackZoomOrthographicOffset;
		}

		float zoomSpeed = GetZoomSpeed(finalAttackZoomTargetT, finalAttackZoomDurationForward, finalAttackZoomDurationBack);

		finalAttackZoomT = Mathf.MoveTowards(finalAttackZoomT, finalAttackZoomTargetT, DeltaTime * zoomSpeed);

		var curve = finalAttackZoomTargetT == 1 ? finalAttackZoomInterpolationForward : finalAttackZoomInterpolationBack;

		return curve.Get(0f, finalAttackZoomOrthographicOffset, finalAttackZoomT);
	}


	/// <summary>
	/// The goal size is the prioritized zoom plus the orthographic size. Only the base zoomSize is
	/// checked for reaching; the temporary zoom offsets are added to the camera size after that
	/// check and are mirrored to the UI camera.
	/// </summary>
	private bool UpdateCameraSize()
	{
		float targetSize = GetTargetZoom(GetUseMaxTargetZoom());
		float orthographicSize = GetOrthographicSize();

		float target = targetSize + orthographicSize;

		if (ZoomMode == TargetMode.Interpolate)
		{
			// Same t formula as the position interpolation, measured from zoomStartTime recorded
			// in UpdateTarget.
			float t = Mathf.Max(Time - zoomStartTime, float.Epsilon) / ZoomDuration;
			zoomSize = Interpolate.Get(zoomStartPosition, target, t, ZoomInterpolation, Interpolate.Range.Clamped);
			
			CachedCamera.orthographicSize = zoomSize + GetDeathZoom() + GetSpinChargeZoom() + GetFinalAttackZoom();
			CachedUICamera.orthographicSize = CachedCamera.orthographicSize;
			return t >= 1;
		}
		else
		{
			float maybeZoomSize = zoomSmoothing.SmoothDamp(zoomSize, target, ZoomSmoothTime, ZoomSpeed, DeltaTime);
			// A smooth time of exactly zero uses constant-speed MoveTowards instead of the damped
			// value.
			zoomSize = ZoomSmoothTime == 0 ? Mathf.MoveTowards(zoomSize, target, DeltaTime * ZoomSpeed) : maybeZoomSize;

			CachedCamera.orthographicSize = zoomSize + GetDeathZoom() + GetSpinChargeZoom() + GetFinalAttackZoom();
			CachedUICamera.orthographicSize = CachedCamera.orthographicSize;
			return Approximately(zoomSize, target);
		}
	}

	/// <summary>
	/// Forwards to AddCameraTarget with the same arguments.
	/// </summary>
	public void AddCameraTargetOneShot(Object sender, CameraBehaviour target, float priority)
	{
		AddCameraTarget(sender, target, priority);
	}

	/// <summary>
	/// A null behaviour is rejected with an error. Otherwise the entry is queued and UpdateTarget
	/// decides whether it becomes current.
	/// </summary>
	public void AddCameraTarget(Object sender, CameraBehaviour target, float priority)
	{
		if (target == null)
		{
			this.Error("Target may not be null.");
			return;
		}

		AddTarget(new QueuedCameraTarget(sender, target, priority));
		UpdateTarget();
	}

	/// <summary>
	/// Returns false and leaves the current target alone when the behaviour is not queued.
	/// </summary>
	public bool RemoveCameraTarget(CameraBehaviour target)
	{
		if (RemoveTarget(target) != null)
		{
			UpdateTarget();
			return true;
		}

		return false;
	}

	/// <summary>
	/// Restarts the death zoom from its beginning even if it is already playing.
	/// </summary>
	public void PlayDeathZoom()
	{
		deathZoomStartTime = Time;
	}

	public void StopDeathZoom()
	{
		deathZoomStartTime = float.PositiveInfinity;
	}

	/// <summary>
	/// Only sets the goal; GetSpinChargeZoom advances toward it each frame.
	/// </summary>
	public void PlaySpinChargeZoom()
	{
		spinChargeZoomTargetT = 1;
	}

	/// <summary>
	/// Skips while already heading back to 0 and not yet there, so a later stop cannot change the
	/// back duration mid-return.
	/// </summary>
	public void StopSpinChargeZoom(bool hard)
	{
		//we need to reset the back value even if the target isnt 0 and nothing changed.
		//if that value wasnt zero we wont call this anymore unless we did something else
		//-> and then the current back time would be whatever we did last
		if (spinChargeZoomTargetT == 0 && spinChargeZoomT != spinChargeZoomTargetT)
			return;

		spinChargeZoomDurationCurrentBack = hard ? spinChargeZoomDurationBackHard : spinChargeZoomDurationBackSoft;
		spinChargeZoomTargetT = 0;
	}

	public void PlayFinalAttackZoom()
	{
		finalAttackZoomTargetT = 1;
	}

	public void StopFinalAttackZoom()
	{
		finalAttackZoomTargetT = 0;
	}

	private void AddTarget(QueuedCameraTarget target)
	{
		CameraTargetQueue.Add(target);
	}

	/// <summary>
	/// Queue element 0, or null for an empty queue.
	/// </summary>
	private QueuedCameraTarget FirstCameraTarget
	{
		get
		{
			if (CameraTargetQueue.Count > 0)
			{
				return CameraTargetQueue.First;
			}

			return null;
		}
	}

	private bool IsCorrectTarget
	{
		get
		{
			return currentQueuedTarget == FirstCameraTarget;
		}
	}

	/// <summary>
	/// Switches the current target only when the queue's first entry changed. It tells the outgoing
	/// behaviour it lost focus, then records the start time, position and size for any
	/// interpolation.
	/// </summary>
	private void UpdateTarget()
	{
		if (IsCorrectTarget)
		{
			return;
		}

		// Cleared before notifying so a callback that re-enters sees no current target.
		QueuedCameraTarget target = currentQueuedTarget;
		currentQueuedTarget = null;

		if (target != null)
		{
			target.CameraTarget.ReachedTargetOrLostFocus(this);
		}

		//test again if we unpacked it in the above step
		if (IsCorrectTarget)
		{
			return;
		}

		// Interpolation starts from the camera's actual position and size, not from the goal.
		currentQueuedTarget = FirstCameraTarget;

		zoomStartTime = Time;
		zoomStartPosition = CachedCamera.orthographicSize;

		moveStartTime = Time;
		moveStartPosition = CachedTransform.position;

		// Smoothing velocity is cleared only for modes that interpolate.
		if (MoveMode == TargetMode.Interpolate)
		{
			positionSmoothing.Velocity = Vector3Utility.zero;
		}

		if (ZoomMode == TargetMode.Interpolate)
		{
			zoomSmoothing.Velocity = 0f;
		}
	}

	/// <summary>
	/// Removes only the first entry holding this behaviour and returns it, or null when none
	/// matches.
	/// </summary>
	private QueuedCameraTarget RemoveTarget(CameraBehaviour target)
	{
		foreach (QueuedCameraTarget queuedCameraTarget in CameraTargetQueue)
		{
			if (queuedCameraTarget.CameraTarget == target)
			{
				CameraTargetQueue.Remove(queuedCameraTarget);
				return queuedCameraTarget;
			}
		}

		return null;
	}

	/// <summary>
	/// Queue entry tying a behaviour to its sender and priority; comparison is by priority.
	/// </summary>
	private class QueuedCameraTarget : System.IComparable<QueuedCameraTarget>
	{
		public Object Sender { get; private set; }
		public CameraBehaviour CameraTarget { get; private set; }
		public Priority Priority { get; private set; }

		public QueuedCameraTarget(Object sender, CameraBehaviour cameraTarget, float priority)
		{
			Sender = sender;
			this.CameraTarget = cameraTarget;
			this.Priority = new Priority(priority);
		}

		/// <summary>
		/// Same reference gives 0; a null sorts after any non-null entry; otherwise the priorities
		/// decide.
		/// </summary>
		public static int CompareTo(QueuedCameraTarget a, QueuedCameraTarget b)
		{
			if (a == b)
			{
				return 0;
			}

			if (a == null)
			{
				return 1;
			}

			if (b == null)
			{
				return -1;
			}

			return a.Priority.CompareTo(b.Priority);
		}

		public int CompareTo(QueuedCameraTarget other)
		{
			return CompareTo(this, other);
		}
	}

	private struct ShakeTarget
	{
		public CameraShake shake;
		public float shakeStartTime;
		public Object sender;
		private float runTime;

		public float RunTime
		{
			get
			{
				return runTime;
			}
		}

		/// <summary>
		/// Run time is the later of the last x and y keyframe times, or 0 if both curves are empty.
		/// Example: x ends at 0.4 and y at 0.6 gives 0.6.
		/// </summary>
		public ShakeTarget(CameraShake shake, Object sender, CameraController controller)
		{
			this.shake = shake;
			shakeStartTime = controller.Time;
			this.sender = sender;
			runTime = 0;

			Keyframe[] keyframes = shake.xCurve.keys;
			if (keyframes != null && keyframes.Length > 0)
			{
				runTime = Mathf.Max(runTime, keyframes[keyframes.Length - 1].time);
			}

			keyframes = shake.yCurve.keys;
			if (keyframes != null && keyframes.Length > 0)
			{
				runTime = Mathf.Max(runTime, keyframes[keyframes.Length - 1].time);
			}
		}
	}

	/// <summary>
	/// Follows the current behaviour's ignoreTimeScale, so the clock can change when the current
	/// target changes.
	/// </summary>
	private float Time
	{
		get
		{
			return CurrentBehaviour.ignoreTimeScale ? UnityEngine.Time.unscaledTime : UnityEngine.Time.time;
		}
	}

	private float DeltaTime
	{
		get
		{
			return CurrentBehaviour.ignoreTimeScale ? UnityEngine.Time.unscaledDeltaTime : UnityEngine.Time.deltaTime;
		}
	}

	/// <summary>
	/// Reads in the same order GetState writes: count byte, identifiers, two mode flags, optional
	/// move and zoom start data, then both smoothing states.
	/// </summary>
	public override void SetState(IReader reader)
	{
		CameraTargetQueue.Clear();

		// Unresolvable identifiers yield null and are skipped, so the rebuilt queue can be shorter
		// than the count.
		int count = reader.ReadByte();
		for (int i = 0; i < count; i++)
		{
			QueuedCameraTarget value = GetQueuedCameraTarget(reader.ReadInt16());

			if (value != null)
			{
				CameraTargetQueue.Add(value);
			}
		}

		// Set directly rather than through UpdateTarget, so no focus callback fires on restore.
		currentQueuedTarget = FirstCameraTarget;

		BooleanReader booleanReader = new BooleanReader(reader);
		bool moveInterpolationMode = booleanReader.Read();
		bool zoomInterpolationMode = booleanReader.Read();

		if (moveInterpolationMode)
		{
			moveStartPosition = reader.ReadVector3();
			// Saved times are offsets from the clock at save time; adding the current time
			// rebuilds an absolute start.
			moveStartTime = reader.ReadSingle() + Time;
		}

		if (zoomInterpolationMode)
		{
			zoomStartPosition = reader.ReadSingle();
			zoomStartTime = reader.ReadSingle() + Time;
		}

		positionSmoothing.SetState(reader);
		zoomSmoothing.SetState(reader);

		isShaking = false;

		// Any running shake is dropped, and the camera snaps to the restored target.
		Warp();
	}

	/// <summary>
	/// Accepts only the two behaviour kinds that carry a camera target and priority; anything else
	/// is logged and yields null.
	/// </summary>
	private QueuedCameraTarget GetQueuedCameraTarget(short identifier)
	{
		var behaviour = IdentifiableManager.Get<ErrorLessStateBehaviour>(identifier);

		var cameraBehaviourPingable = behaviour as CameraBehaviourPingable;
		if (cameraBehaviourPingable != null)
		{
			return GetQueuedCameraTarget(cameraBehaviourPingable);
		}

		CameraBehaviourActivatable cameraBehaviourActivatable = behaviour as CameraBehaviourActivatable;
		if (cameraBehaviourActivatable != null)
		{
			return GetQueuedCameraTarget(cameraBehaviourActivatable);
		}

		this.Error("Unknown object {0} from identifier {1}.", behaviour, identifier);
		return null;
	}

	private QueuedCameraTarget GetQueuedCameraTarget(CameraBehaviourPingable cameraBehaviourPingable)
	{
		return new QueuedCameraTarget(cameraBehaviourPingable, cameraBehaviourPingable.cameraTarget, cameraBehaviourPingable.priority);
	}

	private QueuedCameraTarget GetQueuedCameraTarget(CameraBehaviourActivatable cameraBehaviourActivatable)
	{
		return new QueuedCameraTarget(cameraBehaviourActivatable, cameraBehaviourActivatable.cameraTarget, cameraBehaviourActivatable.priority);
	}

	/// <summary>
	/// The count is written before the identifiers, so both loops apply the same filter: senders
	/// that are state behaviours and don't ignore their identifier.
	/// </summary>
	public override void GetState(IWriter writer)
	{
		int targetIdCount = 0;
		for (int i = 0; i < CameraTargetQueue.Count; i++)
		{
			var target = CameraTargetQueue[i];

			ErrorLessStateBehaviour stateBehaviour = target.Sender as ErrorLessStateBehaviour;

			if (stateBehaviour != null && !stateBehaviour.IgnoreIdentifier())
			{
				targetIdCount++;
			}
		}

		writer.WriteByte(targetIdCount);

		for (int i = 0; i < CameraTargetQueue.Count; i++)
		{
			var target = CameraTargetQueue[i];

			ErrorLessStateBehaviour stateBehaviour = target.Sender as ErrorLessStateBehaviour;

			if (stateBehaviour != null && !stateBehaviour.IgnoreIdentifier())
			{
				writer.Write(stateBehaviour.Identifier);
			}
		}


		// The flags reflect the current modes, and SetState reads the optional blocks according to
		// them.
		bool hasInterpolatePosition = MoveMode == TargetMode.Interpolate;
		bool hasInterpolateZoom = ZoomMode == TargetMode.Interpolate;

		BooleanWriter booleanWriter = new BooleanWriter(writer);

		booleanWriter.Write(hasInterpolatePosition);
		booleanWriter.Write(hasInterpolateZoom);

		booleanWriter.Close();

		if (hasInterpolatePosition)
		{
			writer.Write(moveStartPosition);
			// Stored relative to the current time; SetState adds its own current time back.
			writer.Write(moveStartTime - Time);
		}

		if (hasInterpolateZoom)
		{
			writer.Write(zoomStartPosition);
			writer.Write(zoomStartTime - Time);
		}

		positionSmoothing.GetState(writer);
		zoomSmoothing.GetState(writer);
	}

	/// <summary>
	/// The current queued behaviour, or the default when nothing is queued.
	/// </summary>
	public CameraBehaviour CurrentBehaviour
	{
		get
		{
			return currentQueuedTarget == null ? DefaultBehaviour : currentQueuedTarget.CameraTarget;
		}
	}

	#region Current Behaviour

	/// <summary>
	/// These getters take the current behaviour's value only if it is set and belongs to its mode,
	/// else the default. Example: a current behaviour in Interpolate mode gets MoveSpeed 8 from the
	/// default even if it sets a speed.
	/// </summary>
	public TargetMode MoveMode
	{
		get
		{
			return CurrentBehaviour.MoveMode ?? DefaultBehaviour.moveMode;
		}
	}

	public float MoveSpeed
	{
		get
		{
			return (CurrentBehaviour.MoveMode == TargetMode.MoveTowards ? CurrentBehaviour.MoveSpeed : null) ?? DefaultBehaviour.moveSpeed;
		}
	}
	
	public float MoveSmoothTime
	{
		get
		{
			return (CurrentBehaviour.MoveMode == TargetMode.MoveTowards ? CurrentBehaviour.MoveSmoothTime : null) ?? DefaultBehaviour.moveSmoothTime;
		}
	}
	
	public Interpolation MoveInterpolation
	{
		get
		{
			return (CurrentBehaviour.MoveMode == TargetMode.Interpolate ? CurrentBehaviour.MoveInterpolation : null) ?? DefaultBehaviour.moveInterpolation;
		}
	}
	
	public float MoveDuration
	{
		get
		{
			return (CurrentBehaviour.MoveMode == TargetMode.Interpolate ? CurrentBehaviour.MoveDuration : null) ?? DefaultBehaviour.moveDuration;
		}
	}

	public TargetMode ZoomMode
	{
		get
		{
			return CurrentBehaviour.ZoomMode ?? DefaultBehaviour.zoomMode;
		}
	}

	public float ZoomSpeed
	{
		get
		{
			return (CurrentBehaviour.ZoomMode == TargetMode.MoveTowards ? CurrentBehaviour.ZoomSpeed : null) ?? DefaultBehaviour.zoomSpeed;
		}
	}

	public float ZoomSmoothTime
	{
		get
		{
			return (CurrentBehaviour.ZoomMode == TargetMode.MoveTowards ? CurrentBehaviour.ZoomSmoothTime : null) ?? DefaultBehaviour.zoomSmoothTime;
		}
	}

	public Interpolation ZoomInterpolation
	{
		get
		{
			return (CurrentBehaviour.ZoomMode == TargetMode.Interpolate ? CurrentBehaviour.ZoomInterpolation : null) ?? DefaultBehaviour.zoomInterpolation;
		}
	}

	public float ZoomDuration
	{
		get
		{
			return (CurrentBehaviour.ZoomMode == TargetMode.Interpolate ? CurrentBehaviour.ZoomDuration : null) ?? DefaultBehaviour.zoomDuration;
		}
	}

	/// <summary>
	/// Lazily fetched from this object; Awake reads it first, which fills the field.
	/// </summary>
	private Camera CachedCamera
	{
		get
		{
			if (cachedCamera == null)
			{
				cachedCamera = GetComponent<Camera>();
			}
			return cachedCamera;
		}
	}

	/// <summary>
	/// Found as a child named UICamera; its size is kept equal to the main camera's.
	/// </summary>
	private Camera CachedUICamera
	{
		get
		{
			if (cachedUICamera == null)
			{
				cachedUICamera = transform.Find("UICamera").GetComponent<Camera>();
			}
			return cachedUICamera;
		}
	}

	/// <summary>
	/// Read-only view over the queue, combined target and default target used by every prioritized
	/// lookup.
	/// </summary>
	private class PrioritizedTargetsList
	{
		public OrderedList<QueuedCameraTarget> Queue { get; private set; }
		public CombinedCameraTarget CombinedTarget { get; private set; }
		public CameraBehaviour DefaultBehaviour { get; private set; }

		public int Count
		{
			get
			{
				// Two more than the queue: the combined and default targets always follow the
				// queued ones.
				return Queue.Count + 2;
			}
		}
		
		public bool IsReadOnly
		{
			get
			{
				return true;
			}
		}
		
		/// <summary>
		/// Example with two queued entries: indices 0 and 1 are their targets, 2 is the combined
		/// target, and 3 or above the default target. Setting does nothing.
		/// </summary>
		public ICameraTarget this[int index]
		{
			get
			{
				if (index < Queue.Count)
				{
					return Queue[index].CameraTarget.target;
				}

				if (index == Queue.Count)
				{
					return CombinedTarget;
				}

				return DefaultBehaviour.Target;
			}
			set { }
		}

		public PrioritizedTargetsList(OrderedList<QueuedCameraTarget> queue, CombinedCameraTarget combinedTarget, CameraBehaviour defaultBehaviour)
		{
			Queue = queue;
			CombinedTarget = combinedTarget;
			DefaultBehaviour = defaultBehaviour;
		}
	}

	#endregion Current Behaviour
}
