/*
 * A serializable set of optional camera settings plus transforms to frame, used as a camera
 * target. Each optional value has a HasValue flag, and its nullable getter returns null when the
 * flag is off. The framed transforms are the targets array, optionally joined with the player
 * transform without copying. Position is their mean, and zoom is the largest half-extent around
 * that mean in camera space.
 */
using UnityEngine;
using ZaldeLix.Utility;

[System.Serializable]
public sealed class CameraTarget : ICameraTarget {
	public bool enabled;

	public bool includePlayerInTargets;
	public Transform[] targets;

	public bool targetOffsetHasValue;
	public Vector3 targetOffset;
	

	public bool screenOffsetHasValue;
	public Vector2 screenOffset;
	

	public bool orthoGraphicSizeHasValue;
	public float orthographicSize;


	public bool orthographicScaleHasValue;
	public float orthographicScale;


	public bool useMaxTargetZoomHasValue;
	public bool useMaxTargetZoom;

	private Transform[] playerTargets;

	private CombinedArray<Transform>? combinedTargets;

	CombinedArray<Transform> CombinedTargets {
		get {
			// Built on first use and then reused, so later changes to targets or
			// includePlayerInTargets are not picked up.
			if (!combinedTargets.HasValue) {
				combinedTargets = includePlayerInTargets ? new CombinedArray<Transform>(targets, PlayerTargets) : new CombinedArray<Transform>(targets);
			}
			return combinedTargets.Value;
		}
	}

	public Transform[] TargetTransforms {
		get {
			return targets;
		}
	}

	public bool? UseMaxTargetZoom {
		get {
			if (useMaxTargetZoomHasValue) {
				return useMaxTargetZoom;
			}
			return null;
		}
	}

	public Vector3? PositionOffset {
		get {
			if (targetOffsetHasValue) {
				return targetOffset;
			}
			return null;
		}
	}

	public float? OrthographicSize {
		get {
			if (orthoGraphicSizeHasValue) {
				return orthographicSize;
			}
			return null;
		}
	}

	public float? OrthographicScale {
		get {
			if (orthographicScaleHasValue) {
				return orthographicScale;
			}
			return null;
		}
	}

	Transform[] PlayerTargets {
		get {
			// Cached on first access; if no player transform exists at that moment, an empty array
			// is cached and the player is never added.
			if (playerTargets == null) {
				if (PlayerManager.Transform != null) {
					playerTargets = new Transform[] { PlayerManager.Transform };
				}
				else {
					playerTargets = new Transform[0];
				}
			}

			return playerTargets;
		}
	}

	/// <summary>
	/// The default position is ignored; the result is null when there are no transforms.
	/// </summary>
	public Vector3? GetTargetPosition(Vector3 defaultPosition) {
		return GetTargetPosition();
	}

	Vector3? GetTargetPosition() {
		var targets = CombinedTargets;

		if (targets.Length < 1) return null;

		var position = Vector3Utility.zero;

		for (int i = 0; i < targets.Length; i++) {
			var t = targets[i];
			position += t.position;
		}

		// E.g. transforms at (0,0,0) and (4,2,0) average to (2,1,0).
		return position / targets.Length;
	}


	public Vector3? GetTargetOffset(Vector3 offset) {
		Vector3? finalOffset = null;

		if (targetOffsetHasValue) {
			finalOffset = targetOffset;
		}

		// The screen offset is rotated into world space by the camera rotation, then added to
		// targetOffset if that is set, otherwise to the passed-in offset. E.g. screen offset
		// (1,0), identity rotation, no targetOffset and an offset of (0,0,-10) give (1,0,-10).
		// With neither flag set the result is null.
		if (screenOffsetHasValue) {
			Vector3 newScreenOffset = CameraManager.Rotation * new Vector3(screenOffset.x, screenOffset.y);
			if(finalOffset != null){
				finalOffset += newScreenOffset;
			}else{
				finalOffset = offset + newScreenOffset;
			}
		}

		return finalOffset;
	}

	public float? GetOrthographicSize(float defaultSize) {
		return OrthographicSize;
	}

	public float? GetOrthographicScale() {
		return OrthographicScale;
	}

	public float? GetTargetZoom() {
		var targets = CombinedTargets;

		if (targets.Length < 1) return null;
		// A single transform needs no framing, so the zoom is 0.
		if(targets.Length < 2) return 0f;

		var targetPos = GetTargetPosition();
		if (targetPos == null) return null;
		
		var myPos = (Vector2)(CameraManager.InverseRotation * targetPos.Value );

		var minPos = new Vector2(float.PositiveInfinity, float.PositiveInfinity);
		var maxPos = new Vector2(float.NegativeInfinity, float.NegativeInfinity);

		for (int i = 0; i < targets.Length; i++) {
			var t = targets[i];
			var pos = (Vector2)(CameraManager.InverseRotation * t.position) ;

			minPos = new Vector2(Mathf.Min(minPos.x, pos.x), Mathf.Min(minPos.y, pos.y));
			maxPos = new Vector2(Mathf.Max(maxPos.x, pos.x), Mathf.Max(maxPos.y, pos.y));
		}

		var bounds = new Vector2(Mathf.Max(Mathf.Abs(myPos.x - minPos.x), Mathf.Abs(myPos.x - maxPos.x)),
								 Mathf.Max(Mathf.Abs(myPos.y - minPos.y), Mathf.Abs(myPos.y - maxPos.y)));

		// The horizontal extent is scaled by height over width so it can be compared with the
		// vertical one. E.g. transforms at x -4 and 4 on a 1920x1080 screen give 4 * 1080 / 1920 =
		// 2.25.
		return Mathf.Max(bounds.x * Screen.height / Screen.width, bounds.y);
	}

	/// <summary>
	/// A read-only view of several arrays as one sequence. Length is summed at construction, and
	/// the indexer walks the arrays in order, so with lengths 2 and 1, index 2 maps to the second
	/// array's first element. An index past the end returns null.
	/// </summary>
	struct CombinedArray<T> where T : class {
		T[][] arrays;

		int count;

		public int Length {
			get {
				return count;
			}
		}

		public CombinedArray(params T[][] arrays) {
			this.arrays = arrays;
			count = 0;
			for (int i = 0; i < arrays.Length; i++) {
				count += arrays[i].Length;
			}
		}

		public T this[int index] {
			get {
				int offset = 0;
				for (int i = 0; i < arrays.Length; i++) {
					if (index < offset + arrays[i].Length) {
						return arrays[i][index - offset];
					}
					offset += arrays[i].Length;
				}
				return null;
			}
		}


	}
}
