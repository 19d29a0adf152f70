/*
 * Compares rotations and turns one rotation toward another, either at a fixed angular speed or
 * with damping on the remaining angle. The Clock overloads only fetch the delta time and pass it
 * to the float overloads.
 */
using UnityEngine;

namespace ZaldeLix.Utility
{
	public static class QuaternionUtility
	{
		#region Constants
		/// <summary>
		/// Default threshold for Approximately: a cosine of 0.99 allows about 8 degrees between the
		/// two rotations.
		/// </summary>
		private const float MIN_DOT = 0.99f;
		#endregion

		#region Static
		/// <summary>
		/// Same as quaternion.identity, which in Unity is equal to Quaternion(0,0,0,1)
		/// </summary>
		public static readonly Quaternion identity = Quaternion.identity;
		#endregion

		#region Methods
		public static bool Approximately(this Quaternion a, Quaternion b, float minDot = MIN_DOT)
		{
			// The full rotations are compared: 2 * dot * dot - 1 is the cosine of the angle between
			// them, and q and -q count as the same rotation.
			float dot = Quaternion.Dot(a, b);
			return 2f * dot * dot - 1f >= minDot;
		}

		public static Quaternion SmoothTowards(Quaternion from, Quaternion to, ref float rotateVelocity, float rotationSmoothTime, float rotationSpeed, Clock updateMode)
		{
			return SmoothTowards(from, to, ref rotateVelocity, rotationSmoothTime, rotationSpeed, updateMode.GetDeltaTime());
		}
		public static Quaternion SmoothTowards(Quaternion from, Quaternion to, ref float rotateVelocity, float rotationSmoothTime, float rotationSpeed, float deltaTime)
		{
			rotationSmoothTime = MathUtility.Safe(rotationSmoothTime);
			if (rotationSmoothTime > 0)
			{
				float angle = Quaternion.Angle(from, to);
				float newAngle = MathUtility.SmoothDampAngle(angle, 0, ref rotateVelocity, rotationSmoothTime, rotationSpeed, deltaTime);
				// The remaining angle is damped toward zero, and the rotation turns by however
				// much it shrank. For example, an angle of 30 damped to 24 turns 6 degrees.
				// rotateVelocity carries the damping state from one call to the next.
				return Quaternion.RotateTowards(from, to, angle - newAngle);
			}
			else
			{
				return RotateTowards(from, to, rotationSpeed, deltaTime);
			}
		}

		public static Quaternion RotateTowards(Quaternion from, Quaternion to, float rotationSpeed, Clock updateMode)
		{
			return RotateTowards(from, to, rotationSpeed, updateMode.GetDeltaTime());
		}
		public static Quaternion RotateTowards(Quaternion from, Quaternion to, float rotationSpeed, float deltaTime)
		{
			rotationSpeed = MathUtility.Safe(rotationSpeed);
			return Quaternion.RotateTowards(from, to, rotationSpeed * deltaTime);
		}
		#endregion
	}
}
