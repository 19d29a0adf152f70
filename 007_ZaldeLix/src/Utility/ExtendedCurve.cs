using System;
using UnityEngine;

namespace ZaldeLix.Utility
{
	[Serializable]
	public class ExtendedCurve
	{
		[System.Flags]
		public enum AnimationCurveSettings
		{
			StretchValue = 1 << 0,
			StretchTime = 1 << 1,
		}

		public Interpolation interpolation;
		public bool useAnimationCurve;
		public AnimationCurve animationCurve;
		/// <summary>
		/// All flags are on by default, so curves are stretched in both time and value unless
		/// settings say otherwise.
		/// </summary>
		[EnumFlagAttribute] public AnimationCurveSettings animationCurveSettings = (AnimationCurveSettings)~0;

		Keyframe[] keyFrames;
		public Keyframe[] KeyFrames
		{
			get
			{
				// Cached on first read. Later edits to animationCurve are not seen unless set
				// through this property.
				if (keyFrames == null)
				{
					keyFrames = animationCurve.keys;
					if (keyFrames.Length == 0)
					{
						// An empty curve is read as a linear ramp from (0,0) to (1,1).
						keyFrames = new Keyframe[2];
						keyFrames[0] = new Keyframe(0, 0);
						keyFrames[1] = new Keyframe(1, 1);
					}
				}
				return keyFrames;
			}
			set 
			{
				keyFrames = value;
				largestKeyFrame = null;
				animationCurve.keys = value;
			}
		}

		float? largestKeyFrame;
		float LargestKeyFrame
		{
			get 
			{
				if (!largestKeyFrame.HasValue)
				{
					Keyframe firstKeyFrame = KeyFrames[0];
					Keyframe lastKeyFrame = KeyFrames[KeyFrames.Length - 1];
					float keyFrameValue = lastKeyFrame.value;
					// When the first and last values are equal, the end values give no span, so
					// the largest value of any key is used instead. An example is a curve from 0
					// up to 1 and back to 0.
					if (lastKeyFrame.value == firstKeyFrame.value)
					{
						// This loop reads the backing field, which has already been filled by the
						// KeyFrames reads above.
						foreach (Keyframe keyFrame in keyFrames)
						{
							if (keyFrame.value > keyFrameValue)
							{
								keyFrameValue = keyFrame.value;
							}
						}
					}
					largestKeyFrame = keyFrameValue;
				}
				return largestKeyFrame.Value;
			}
		}

		public ExtendedCurve() { }
		public ExtendedCurve(AnimationCurve animationCurve)
		{
			this.animationCurve = animationCurve;
			useAnimationCurve = true;
		}
		public ExtendedCurve(AnimationCurve animationCurve, AnimationCurveSettings animationCurveSettings)
		{
			this.animationCurve = animationCurve;
			this.animationCurveSettings = animationCurveSettings;
			useAnimationCurve = true;
		}
		public ExtendedCurve(Interpolation interpolation)
		{
			this.interpolation = interpolation;
		}

		/// <summary>
		/// Returns Color between from and to with t to determine distance (Uses normalized value of t)
		/// </summary>
		public Color Get(Color from, Color to, float t, Interpolate.Range range)
		{
			t = Get(t, range);
			return Lerp(from, to, t);
		}
		/// <summary>
		/// Returns Color between from and to with t to determine distance (Uses normalized value of t)
		/// </summary>
		public Color Get(Color from, Color to, float t)
		{
			t = Get(t);
			return Lerp(from, to, t);
		}
		/// <summary>
		/// Returns Quaternion between from and to with t to determine distance (Uses normalized value of t)
		/// </summary>
		public Quaternion Get(Quaternion from, Quaternion to, float t, Interpolate.Range range)
		{
			t = Get(t, range);
			return Lerp(from, to, t);
		}
		/// <summary>
		/// Returns Quaternion between from and to with t to determine distance (Uses normalized value of t)
		/// </summary>
		public Quaternion Get(Quaternion from, Quaternion to, float t)
		{
			t = Get(t);
			return Lerp(from, to, t);
		}
		/// <summary>
		/// Returns Vector4 between from and to with t to determine distance (Uses normalized value of t)
		/// </summary>
		public Vector4 Get(Vector4 from, Vector4 to, float t, Interpolate.Range range)
		{
			t = Get(t, range);
			return Lerp(from, to, t);
		}
		/// <summary>
		/// Returns Vector4 between from and to with t to determine distance (Uses normalized value of t)
		/// </summary>
		public Vector4 Get(Vector4 from, Vector4 to, float t)
		{
			t = Get(t);
			return Lerp(from, to, t);
		}
		/// <summary>
		/// Returns Vector3 between from and to with t to determine distance (Uses normalized value of t)
		/// </summary>
		public Vector3 Get(Vector3 from, Vector3 to, float t, Interpolate.Range range)
		{
			t = Get(t, range);
			return Lerp(from, to, t);
		}
		/// <summary>
		/// Returns Vector3 between from and to with t to determine distance (Uses normalized value of t)
		/// </summary>
		public Vector3 Get(Vector3 from, Vector3 to, float t)
		{
			t = Get(t);
			return Lerp(from, to, t);
		}
		/// <summary>
		/// Returns Vector2 between from and to with t to determine distance (Uses normalized value of t)
		/// </summary>
		public Vector2 Get(Vector2 from, Vector2 to, float t, Interpolate.Range range)
		{
			t = Get(t, range);
			return Lerp(from, to, t);
		}
		/// <summary>
		/// Returns Vector2 between from and to with t to determine distance (Uses normalized value of t)
		/// </summary>
		public Vector2 Get(Vector2 from, Vector2 to, float t)
		{
			t = Get(t);
			return Lerp(from, to, t);
		}
		/// <summary>
		/// Returns integer between from and to with t to determine distance (Uses normalized value of t)
		/// </summary>
		public int Get(int from, int to, float t, Interpolate.Range range)
		{
			t = Get(t, range);
			return Lerp(from, to, t);
		}
		/// <summary>
		/// Returns integer between from and to with t to determine distance (Uses normalized value of t)
		/// </summary>
		public int Get(int from, int to, float t)
		{
			t = Get(t);
			return Lerp(from, to, t);
		}
		/// <summary>
		/// Returns float between from and to with t to determine distance (Uses normalized value of t)
		/// </summary>
		public float Get(float from, float to, float t, Interpolate.Range range)
		{
			t = Get(t, range);
			return Lerp(from, to, t);
		}
		/// <summary>
		/// Returns float between from and to with t to determine distance (Uses normalized value of t)
		/// </summary>
		public float Get(float from, float to, float t)
		{
			t = Get(t);
			return Lerp(from, to, t);
		}
		/// <summary>
		/// Converts normalized value of t into Curve Value
		/// </summary>
		public float Get(float t)
		{
			return Get(t, Interpolate.Range.Clamped);
		}
		/// <summary>
		/// Converts normalized value of t into Curve Value
		/// </summary>
		public float Get(float t, Interpolate.Range range)
		{
			if (useAnimationCurve)
			{
				return GetAnimationCurve(t, range);
			}
			return Interpolate.Get(t, interpolation, range);
		}
		/// <summary>
		/// Returns Value based on normalized time.
		/// See: https://forum.unity.com/threads/gettimeatframe-returns-value-outside-of-keyframes-time-values.1177795/
		/// </summary>
		private float GetAnimationCurve(float t, Interpolate.Range range)
		{
			Keyframe firstKeyFrame = KeyFrames[0];
			Keyframe lastKeyFrame = KeyFrames[KeyFrames.Length - 1];
			if (range == Interpolate.Range.Clamped)
			{
				t = Mathf.Clamp01(t);
			}
			if ((animationCurveSettings & AnimationCurveSettings.StretchTime) != 0)
			{
				// Maps t from 0 to 1 onto the curve's own time span. For example, keys at 2 and 4
				// turn t = 0.5 into 3.
				t = Lerp(firstKeyFrame.time, lastKeyFrame.time, t);
			}
			float value = animationCurve.Evaluate(t);
			
			if((animationCurveSettings & AnimationCurveSettings.StretchValue) != 0)
			{
				// Rescales value so the first key maps to about 0 and LargestKeyFrame maps to
				// about 1. float.Epsilon keeps a flat curve from dividing by zero. For example,
				// with keys from 2 to 6, a value of 4 maps to 0.5.
				value = (value - firstKeyFrame.value + float.Epsilon) / (LargestKeyFrame - firstKeyFrame.value + float.Epsilon);
			}
			return value;
		}

		private static float Lerp(float from, float to, float t)
		{
			return (1f - t) * from + t * to;
		}
		private static Quaternion Lerp(Quaternion from, Quaternion to, float t)
		{
			return Quaternion.Lerp(from,to,t);
		}
		private static Vector2 Lerp(Vector2 from, Vector2 to, float t)
		{
			return new Vector2(from.x + (to.x - from.x) * t,from.y + (to.y - from.y) * t);
		}
		private static Vector3 Lerp(Vector3 from, Vector3 to, float t)
		{
			return new Vector3(from.x + (to.x - from.x) * t,from.y + (to.y - from.y) * t,from.z + (to.z - from.z) * t);
		}
		private static Vector4 Lerp(Vector4 from, Vector4 to, float t)
		{
			return new Vector4(from.x + (to.x - from.x) * t,from.y + (to.y - from.y) * t,from.z + (to.z - from.z) * t,from.w + (to.w - from.w) * t);
		}
		private static Color Lerp(Color from, Color to, float t)
		{
			return Color.Lerp(from,to,t);
		}
		private static int Lerp(int from, int to, float t)
		{
			// Rounds to the nearest integer, so the result equals the end values only when t
			// reaches them.
			return Mathf.RoundToInt(Mathf.Lerp((float)from,(float)to,t));
		}
	}
}
