/*
 * Blends the settings of all registered weighted camera targets into one camera target. Each
 * getter asks every target for its value and Weight and sums value times weight. When the weights
 * total more than 1, it divides by the total; otherwise the passed-in default fills the remaining
 * weight. Null values and negative weights are skipped, and an empty list gives null.
 */
using System.Collections.Generic;
using ZaldeLix.Utility;
using UnityEngine;

public sealed class CombinedCameraTarget : ICameraTarget {

	List<IWeightedCameraTarget> targets;

	/// <summary>
	/// True as soon as any target asks for it; false when none do, even if all return null; null
	/// only when there are no targets.
	/// </summary>
	public bool? UseMaxTargetZoom {
		get {
			if (targets.Count < 1) return null;
			for (int i = 0; i < targets.Count; i++) {
				var use = targets[i].UseMaxTargetZoom;
				if(use != null) {
					if(use.Value == true) {
						return true;
					}
				}
			}
			return false;
		}
	}

	public CombinedCameraTarget() {
		targets = new List<IWeightedCameraTarget>();
	}

	public void Add(IWeightedCameraTarget target) {
		targets.Add(target);
	}

	public void Remove(IWeightedCameraTarget target) {
		targets.Remove(target);
	}

	public Vector3? GetTargetPosition(Vector3 defaultPosition) {
		if (targets.Count < 1) return null;

		bool hasValue = false;
		var target = Vector3Utility.zero;
		float totalWeight = 0f;

		for (int i = 0; i < targets.Count; i++) {
			var t = targets[i];
			var targetPosition = t.GetTargetPosition(defaultPosition);
			var weight = t.Weight;

			// Zero weights still count as a value here, so if every target has zero weight the
			// result is the default alone.
			if (targetPosition != null && weight >= 0) {
				target += (targetPosition.Value * weight);
				totalWeight += weight;
				hasValue = true;
			}
		}

		if (!hasValue) return null;

		// E.g. one target at (10,0,0) with weight 0.25 and a default of (0,0,0) gives 2.5 on x.
		// Two targets at x 0 and 10 with weight 1 each total 2 and are halved to 5, and the
		// default gets Clamp01(-1) = 0.
		var weightFactor = totalWeight > 1 ? 1 / totalWeight : 1;

		return target * weightFactor + defaultPosition * Mathf.Clamp01(1 - totalWeight);
	} 

	public Vector3? GetTargetOffset(Vector3 defaultOffset) {
		if (targets.Count < 1) return null;

		bool hasValue = false;
		var target = Vector3Utility.zero;
		float totalWeight = 0f;

		for (int i = 0; i < targets.Count; i++) {
			var t = targets[i];
			var targetOffset = t.GetTargetOffset(defaultOffset);
			var weight = t.Weight;

			if (targetOffset != null && weight >= 0) {
				target += (targetOffset.Value * weight);
				totalWeight += weight;
				hasValue = true;
			}
		}

		if (!hasValue) return null;

		var weightFactor = totalWeight > 1 ? 1 / totalWeight : 1;

		return target * weightFactor + defaultOffset * Mathf.Clamp01(1 - totalWeight);

	}

	public float? GetOrthographicSize(float defaultSize) {
		if (targets.Count < 1) return null;

		bool hasValue = false;
		float size = 0;
		float totalWeight = 0f;

		for (int i = 0; i < targets.Count; i++) {
			var t = targets[i];
			var s = t.GetOrthographicSize(defaultSize);
			var weight = t.Weight;

			// Unlike position and offset, size and scale skip zero weights, so if every target has
			// zero weight the result is null.
			if (s != null && weight > 0) {
				size += (s.Value * weight);
				totalWeight += weight;
				hasValue = true;
			}
		}

		if (!hasValue) return null;

		var weightFactor = totalWeight > 1 ? 1 / totalWeight : 1;

		return size * weightFactor + defaultSize * Mathf.Clamp01(1 - totalWeight);
	}

	public float? GetOrthographicScale() {
		if (targets.Count < 1) return null;

		bool hasValue = false;
		float scale = 0;
		float totalWeight = 0f;

		for (int i = 0; i < targets.Count; i++) {
			var t = targets[i];
			var s = t.GetOrthographicScale();
			var weight = t.Weight;

			if (s != null && weight > 0) {
				scale += (s.Value * weight);
				totalWeight += weight;
				hasValue = true;
			}
		}

		if (!hasValue) return null;

		var weightFactor = totalWeight > 1 ? 1 / totalWeight : 1;

		// The remaining weight is filled with a scale of 1 rather than with a passed-in default.
		return scale * weightFactor + Mathf.Clamp01(1 - totalWeight);
	}

	public float? GetTargetZoom() {
		if (targets.Count < 1) return null;

		bool hasValue = false;
		float zoom = 0;
		float totalWeight = 0f;

		for (int i = 0; i < targets.Count; i++) {
			var t = targets[i];
			var z = t.GetTargetZoom();
			var weight = t.Weight;

			if (z != null && weight >= 0) {
				zoom += (z.Value * weight);
				totalWeight += weight;
				hasValue = true;
			}
		}

		if (!hasValue) return null;

		var weightFactor = totalWeight > 1 ? 1 / totalWeight : 1;

		// No default is blended in, so with total weight below 1 the zoom shrinks toward 0: a zoom
		// of 4 at weight 0.5 gives 2.
		return zoom * weightFactor;
	}
}
