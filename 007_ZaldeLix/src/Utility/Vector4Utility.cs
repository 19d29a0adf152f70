/*
 * Smooths, steps and scales Vector4 values. SmoothDamp runs a damped spring when the smooth time
 * is positive and otherwise steps at a constant maxSpeed through MoveTowards. The Clock overloads
 * only supply the delta time, and currentVelocity is the caller's state between frames.
 */
using UnityEngine;

namespace ZaldeLix.Utility
{
	public static class Vector4Utility
	{
		#region Static
		/// <summary>
		/// zero
		/// </summary>
		public static readonly Vector4 zero = Vector4.zero;
		/// <summary>
		/// one
		/// </summary>
		public static readonly Vector4 one = Vector4.one;
		#endregion

		#region Methods
		public static Vector4 SmoothDamp(Vector4 current, Vector4 target, ref Vector4 currentVelocity, float smoothTime, float maxSpeed, Clock updateMode)
		{
			return SmoothDamp(current, target, ref currentVelocity, smoothTime, maxSpeed, updateMode.GetDeltaTime());
		}
		public static Vector4 SmoothDamp(Vector4 current, Vector4 target, ref Vector4 currentVelocity, float smoothTime, float maxSpeed, float deltaTime)
		{
			smoothTime = MathUtility.Safe(smoothTime);
			return smoothTime > 0
				? SmoothDampInternal(current, target, ref currentVelocity, smoothTime, maxSpeed, deltaTime)
				: MoveTowards(current, target, maxSpeed, deltaTime);
		}
		private static Vector4 SmoothDampInternal(Vector4 current, Vector4 target, ref Vector4 currentVelocity, float smoothTime, float maxSpeed, float deltaTime)
		{
			// Based on Game Programming Gems 4 Chapter 1.10
			smoothTime = Mathf.Max(0.0001f, smoothTime);
			float omega = 2f / smoothTime;

			float x = omega * deltaTime;
			// A polynomial approximation of e^-x, the spring's decay over one step. Example:
			// smoothTime 0.5 gives omega 4; with deltaTime 0.02, x is 0.08 and exp is about 0.923.
			float exp = 1f / (1f + x + 0.48f * x * x + 0.235f * x * x * x);
			Vector4 change = current - target;
			Vector4 originalTo = target;

			// Clamp maximum speed
			float maxChange = maxSpeed * smoothTime;
			// Limiting the offset to maxSpeed * smoothTime caps how hard the spring can pull. The
			// target is then moved to match the clamped offset.
			change = ClampMagnitude(change, maxChange);
			target = current - change;

			Vector4 temp = (currentVelocity + omega * change) * deltaTime;
			currentVelocity = (currentVelocity - omega * temp) * exp;
			Vector4 output = target + (change + temp) * exp;

			// Prevent overshooting
			if (Vector4.Dot(originalTo - current, output - originalTo) > 0)
			{
				// A positive dot means the output has passed the original target in the direction
				// of travel, so it is snapped there. The velocity becomes zero because output
				// minus originalTo is the zero vector.
				output = originalTo;
				currentVelocity = (output - originalTo) / deltaTime;
			}

			return output;
		}

		private static Vector4 ClampMagnitude(Vector4 vector, float maxLength)
		{
			// Squared lengths are compared so the common case needs no square root.
			if (vector.sqrMagnitude > maxLength * maxLength)
				return vector.normalized * maxLength;
			return vector;
		}

		public static Vector4 MoveTowards(Vector4 current, Vector4 target, float speed, Clock updateMode)
		{
			return MoveTowards(current, target, speed, updateMode.GetDeltaTime());
		}
		public static Vector4 MoveTowards(Vector4 current, Vector4 target, float speed, float deltaTime)
		{
			return Vector4.MoveTowards(current, target, speed * deltaTime);
		}

		/// <summary>
		/// Returns inversely scaled by (a * (1/b))
		/// </summary>
		public static Vector4 InverseScale(Vector4 a, Vector4 b)
		{
			return Vector4.Scale(a, Inverse(b));
		}
		public static Vector4 Inverse(Vector4 a)
		{
			return new Vector4(
				MathUtility.Inverse(a.x),
				MathUtility.Inverse(a.y),
				MathUtility.Inverse(a.z),
				MathUtility.Inverse(a.w));
		}

		public static float SquaredDistance(Vector4 a, Vector4 b)
		{
			return (b - a).sqrMagnitude;
		}
		#endregion
	}
}
