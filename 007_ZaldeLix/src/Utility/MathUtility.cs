using UnityEngine;
using UnityEngine.Internal;

namespace ZaldeLix.Utility
{
	public static class MathUtility
	{
		public const float ANGLE_360 = 360f;
		
		/// <summary>
		/// The tolerance is inclusive: a difference equal to tolerance counts as equal.
		/// </summary>
		public static bool Approximately(this float a, float b, float tolerance = 0.0001f)
		{
			return Mathf.Abs(b - a) <= tolerance;
		}

		public static float InverseLerp(this double a, double b, double value)
		{
			// Equal endpoints return 0 rather than dividing by zero; the result is clamped to [0,
			// 1].
			if (a != b) return Clamp01((float) ((value - a) / (b - a)));

			return 0f;
		}
        
		public static float UnsignedDeltaAngle(float a, float b)
		{
			// Magnitude of the shortest angular gap, in [0, 180]. Example: 350 and 10 give 340 %
			// 360 = 340, then 360 - 340 = 20.
			float d = Mathf.Abs(a - b) % ANGLE_360;
			return d > 180.0f ? ANGLE_360 - d : d;
		}

		public static float SignedDeltaAngle(this float a, float b)
		{
			// Signed shortest turn from a to b in [-180, 180). Example: a = 350, b = 10 gives
			// Repeat(200, 360) - 180 = 20.
			return Mathf.Repeat(b - a + 180f, ANGLE_360) - 180f;
		}
		
		/// <summary> Changes angle from an arbitrary amount of rotation to ±180 degrees. </summary>
		/// <param name="angle">[-inf, inf]</param>
		/// <returns>[-180, 180]</returns>
		public static float NormalizeSignedAngle(float angle)
		{
			// Keeps exactly 180 as 180; the Repeat form below would map it to -180.
			if (angle == 180f)
				return 180f;
			return Mathf.Repeat(angle + 180f, ANGLE_360) - 180f;
		}
		
		/// <returns>[0, 360]</returns>
		public static float DeltaPositiveAngle(this float current, float target)
		{
			return ModAngle(target - current);
		}


		/// <returns>[-360, 0]</returns>
		public static float DeltaNegativeAngle(this float current, float target)
		{
            // Example: current 0, target 90 gives (90 - 360) % 360 = -270. When the positive delta
            // is 0 the result is 0.
            return (DeltaPositiveAngle(current, target) - ANGLE_360) % ANGLE_360;
		}


		#region Interpolate

		#region SmoothDampAngle

		public static float SmoothDampAngle(float current, float target, ref float currentVelocity, float smoothTime, float maxSpeed, Clock updateMode)
		{
			return SmoothDampAngle(current, target, ref currentVelocity, smoothTime, maxSpeed, updateMode.GetDeltaTime());
		}

		public static float SmoothDampAngle(float current, float target, ref float currentVelocity, float smoothTime, float maxSpeed, float deltaTime)
		{
			// Infinity becomes float.MaxValue here, so an infinite smoothTime still counts as
			// positive and damps rather than snapping.
			smoothTime = Safe(smoothTime);
			if (smoothTime > 0f)
			{
				return SafeSmoothDampAngle(current, target, ref currentVelocity, smoothTime, maxSpeed, deltaTime);
			}
			else
			{
				// A zero or negative smooth time would break Mathf.SmoothDampAngle, so it falls
				// back to constant-speed movement at maxSpeed.
				return MoveTowardsAngle(current, target, maxSpeed, deltaTime);
			}
		}


		private static float SafeSmoothDampAngle(float current, float target, ref float currentVelocity, float smoothTime, float maxSpeed, float deltaTime)
		{
			// Both angles are wrapped into [0, 360) before damping, so the returned value is also
			// near that range rather than continuing from the caller's unwrapped angle.
			current = ModAngle(current);
			target = ModAngle(target);
			return Mathf.SmoothDampAngle(current, target, ref currentVelocity, smoothTime, Safe(maxSpeed), Safe(deltaTime));
		}

		#endregion


		#region MoveTowardsAngle

		public static float MoveTowardsAngle(float current, float target, float speed, Clock updateMode)
		{
			return MoveTowardsAngle(current, target, speed, updateMode.GetDeltaTime());
		}


		public static float MoveTowardsAngle(float current, float target, float speed, float deltaTime)
		{
            current = ModAngle(current);
			target = ModAngle(target);
			// ZeroCheckingMultiply returns 0 when either factor is 0, so a speed of float.MaxValue
			// with zero time cannot yield an infinite or NaN product.
			return MoveTowardsAngle(current, target, ZeroCheckingMultiply(Safe(speed), deltaTime));
		}


		public static float MoveTowardsAngle(float current, float target, float maxDelta)
		{
			// Negative steps are clamped to 0 so the angle never moves away from the target.
			maxDelta = Mathf.Clamp(Safe(maxDelta),0, Mathf.Infinity);
			return Mathf.MoveTowardsAngle(current, target, maxDelta);
		}

		#endregion


		#region SmoothDamp

		/// <summary>Damps a value smoothly from current to target over time using a specified update mode.</summary>
		/// <param name="current">Current value.</param>
		/// <param name="target">Target value.</param>
		/// <param name="currentVelocity">Current velocity of interpolated value.</param>
		/// <param name="smoothTime">Smoothing factor (seconds).</param>
		/// <param name="maxSpeed">Maximum velocity the value can move towards target. [0, inf)</param>
		/// <param name="updateMode">The clock in which the function is called.</param>
		public static float SmoothDamp(this float current, float target, ref float currentVelocity, float smoothTime, float maxSpeed, Clock updateMode)
		{
			return SmoothDamp(current, target, ref currentVelocity, smoothTime, maxSpeed, updateMode.GetDeltaTime());
		}


		/// <summary>Damps a value smoothly from current to target over time using a specified update mode.</summary>
		/// <param name="current">Current value.</param>
		/// <param name="target">Target value.</param>
		/// <param name="currentVelocity">Current velocity of interpolated value.</param>
		/// <param name="smoothTime">Smoothing factor (seconds).</param>
		/// <param name="maxSpeed">Maximum velocity the value can move towards target. [0, inf)</param>
		/// <param name="deltaTime">Time contribution to the dampening (seconds).</param>
		public static float SmoothDamp(this float current, float target, ref float currentVelocity, float smoothTime, float maxSpeed, float deltaTime)
		{
			smoothTime = Safe(smoothTime);
			// A non-positive smooth time switches to linear movement, where maxSpeed is used as a
			// constant speed rather than a cap.
			if (smoothTime > 0f)
			{
				return Mathf.SmoothDamp(current, target, ref currentVelocity, smoothTime, Safe(maxSpeed), Safe(deltaTime));
			}
			else
			{
				return MoveTowards(current, target, maxSpeed, deltaTime);
			}
		}

		#endregion


		#region MoveTowards

		public static float MoveTowards(this float current, float target, float speed, Clock updateMode)
		{
			return MoveTowards(current, target, speed, updateMode.GetDeltaTime());
		}

		public static float MoveTowards(float current, float target, float speed, float time)
		{
			return MoveTowards(current, target, ZeroCheckingMultiply(Safe(speed), time));
		}

		public static float MoveTowards(float current, float target, float maxDelta)
		{
			// Clamping keeps the step non-negative; Mathf.MoveTowards would otherwise step away
			// from the target.
			maxDelta = Mathf.Clamp(Safe(maxDelta), 0f, Mathf.Infinity);
			return Mathf.MoveTowards(current, target, Safe(maxDelta));
		}

		#endregion

		#endregion



		public static float Clamp(float value, float minimum, float maximum)
		{
			return Mathf.Clamp(Safe(value), Safe(minimum), Safe(maximum));
		}

		public static float ClampPositiveOrZero(this float value)
		{
			return Mathf.Clamp(Safe(value), 0f, Mathf.Infinity);
		}
		public static int ClampPositiveOrZero(int value)
		{
			return Mathf.Max(value, 0);
		}

		public static float Clamp01(this float value)
		{
			return Mathf.Clamp01(Safe(value));
		}

		public static bool IsPositive(this float value)
		{
			return Safe(value) > 0f;
		}

		public static float Inverse(this float value)
		{
			value = Safe(value);
			// Zero maps to positive infinity rather than raising or giving signed infinity, so -0
			// also gives +Infinity.
			if (value == 0f)
				return Mathf.Infinity;
			return 1f / value;
		}

		public static float ZeroCheckingMultiply(float a, float b)
		{
			if (a == 0f || b == 0f)
				return 0f;
			return a * b;
		}

		public static float Safe(float value)
		{
			// Infinities are mapped to the largest finite float so that later arithmetic stays
			// finite; NaN is logged but returned unchanged.
			if (float.IsPositiveInfinity(value)) return float.MaxValue;
			if (float.IsNegativeInfinity(value)) return float.MinValue;
			else if (float.IsNaN(value)) Debug.LogError("Value is NaN.");
			return value;
		}
		
		public static int UniqueRandom(int current, int min, int max)
		{
			return min + UniqueRandom(current - min, max - min);
		}

		public static int UniqueRandom(int current, int max)
		{
			// Adds an offset in [1, max - 1], so the result is never equal to current when current
			// is in [0, max). max must be above 1, or no different value exists.
			return (current + Random.Range(1, max)) % max;
		}
		
		public static float ModAngle(float angle)
		{
			return Mod(angle, ANGLE_360);
		}

		public static float Mod(this float a, float n)
		{
			float r = a % n;
			// r * n < 0 means the remainder has the opposite sign to n, so adding n moves it into
			// the range of n. Example: Mod(-30, 360) gives -30 + 360 = 330.
			return ((r * n) < 0 ? r + n : r);
		}
		
		/// <summary> Checks whether angle a is approximately equal to b. </summary>
		/// <param name="a">[-180, 180]</param>
		/// <param name="b">[-180, 180]</param>
		public static bool IsApproxDegrees(this float a, float b)
		{
			return IsApproxDegrees(a, b, 0.5f);
		}

		/// <summary> Checks whether angle a is approximately equal to b within the given range. </summary>
		/// <param name="a">[-180, 180]</param>
		/// <param name="b">[-180, 180]</param>
		/// <param name="maxDifference">The maximum difference between angles that still qualifies them as approximately equal. [0, 180]</param>
		public static bool IsApproxDegrees(float a, float b, float maxDifference)
		{
			// Mathf.DeltaAngle wraps, so 179 and -179 differ by 2 degrees and match at the default
			// 0.5 only if closer than that.
			return Mathf.Abs(Mathf.DeltaAngle(a, b)) <= maxDifference;
		}
		
		/// <summary>Map a value in one range to be between other limits.</summary>
		/// <param name="value">The input value to convert.</param>
		/// <param name="valueMin">Minimum of the input value range.</param>
		/// <param name="valueMax">Maximum of the input value range.</param>
		/// <param name="newMin">Minimum of the output range.</param>
		/// <param name="newMax">Maximum of the output range.</param>
		public static float MapToRange(float value, float valueMin, float valueMax, float newMin, float newMax)
		{
			// The input is clamped first, so the output stays between newMin and newMax. valueMin
			// equal to valueMax divides by zero.
			return ((Mathf.Clamp(value, valueMin, valueMax) - valueMin) / (valueMax - valueMin) * (newMax - newMin)) + newMin;
		}

		public static Vector2 RandomOnUnitCircle()
		{
			var radians = Random.Range(0f, Mathf.PI * 2f);

			// Sine on x and cosine on y, so the angle is measured from +Y; the distribution over
			// the circle is still uniform.
			return new Vector2(Mathf.Sin(radians), Mathf.Cos(radians));
		}
		
		/// <param name="baseDir">The vector to compare against.</param>
		/// <param name="relativeDir">The vector to compare with.</param>
		/// <param name="upwards">Which direction is considered upwards.</param>
		/// <returns>[-1, 1]. 1 if relativeDir is left of baseDir, -1 if right, and 0 if inline.</returns>
		public static int IsLeftOrRightOf(Vector3 baseDir, Vector3 relativeDir, [DefaultValue("Vector3.up")] Vector3 upwards)
		{
			Vector3 cross = Vector3.Cross(baseDir, relativeDir);
			float side = Vector3.Dot(cross, upwards);

			if (side > 0f)
				return 1;
			if (side < 0f)
				return -1;
			return 0;
		}
	}
}
