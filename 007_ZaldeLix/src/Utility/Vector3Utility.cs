using System.Collections.Generic;
using UnityEngine;

namespace ZaldeLix.Utility
{
	/// <summary>
	/// Common usefe tools for Vector3 struct.
	/// </summary>
	public static class Vector3Utility
	{
		#region Static
		/// <summary>
		/// Blank (0,0,0)
		/// </summary>
		public static readonly Vector3 zero = Vector3.zero;
		/// <summary>
		/// (1,1,1)
		/// </summary>
		public static readonly Vector3 one = Vector3.one;
		/// <summary>
		/// (0,1,0)
		/// </summary>
		public static readonly Vector3 up = Vector3.up;
		/// <summary>
		/// (0,-1,0)
		/// </summary>
		public static readonly Vector3 down = Vector3.down;
		/// <summary>
		/// (-1,0,0)
		/// </summary>
		public static readonly Vector3 left = Vector3.left;
		/// <summary>
		/// (1,0,0)
		/// </summary>
		public static readonly Vector3 right = Vector3.right;
		/// <summary>
		/// (0,0,1)
		/// </summary>
		public static readonly Vector3 forward = Vector3.forward;
		/// <summary>
		/// (0,0,-1)
		/// </summary>
		public static readonly Vector3 back = Vector3.back;
		#endregion
		#region Methods
		/// <summary>
		/// Angle is unsigned, so the sign comes from which side of planeNormal the cross product of
		/// from and to points; a zero cross product gives a positive sign.
		/// </summary>
		public static float SignedDeltaAngle(Vector3 from, Vector3 to, Vector3 planeNormal)
		{
			float unsignedAngle = Vector3.Angle(from, to);
			float sign = Mathf.Sign(Vector3.Dot(planeNormal, Vector3.Cross(from, to)));
			return sign * unsignedAngle;
		}
		public static Vector3 SmoothDamp(Vector3 current, Vector3 target, ref Vector3 currentVelocity, float smoothTime, float maxSpeed, Clock updateMode)
		{
			return SmoothDamp(current, target, ref currentVelocity, smoothTime, maxSpeed, updateMode.GetDeltaTime());
		}
		public static Vector3 SmoothDamp(Vector3 current, Vector3 target, ref Vector3 currentVelocity, float smoothTime, float maxSpeed, float deltaTime)
		{
			// A smooth time that is not positive after MathUtility.Safe falls back to moving at a
			// constant maxSpeed.
			smoothTime = MathUtility.Safe(smoothTime);
			return smoothTime > 0
				? Vector3.SmoothDamp(current, target, ref currentVelocity, smoothTime, maxSpeed, deltaTime)
				: MoveTowards(current, target, maxSpeed, deltaTime);
		}

		public static Vector3 MoveTowards(Vector3 current, Vector3 target, float speed, Clock updateMode)
		{
			return MoveTowards(current, target, speed, updateMode.GetDeltaTime());
		}
		public static Vector3 MoveTowards(Vector3 current, Vector3 target, float speed, float deltaTime)
		{
			// Speed is in units per second, so it is scaled by deltaTime into the step for this
			// frame.
			return Vector3.MoveTowards(current, target, speed * deltaTime);
		}

		/// <summary>
		/// Returns inversely scaled by (a * (1/b))
		/// </summary>
		public static Vector3 InverseScale(Vector3 a, Vector3 b)
		{
			// Each component of b is inverted through MathUtility.Inverse, so a zero component
			// follows whatever rule that helper uses.
			return Vector3.Scale(a, Inverse(b));
		}

		public static Vector3 Inverse(Vector3 a)
		{
			return new Vector3(
				MathUtility.Inverse(a.x),
				MathUtility.Inverse(a.y),
				MathUtility.Inverse(a.z));
		}

		public static float SquaredDistance(Vector3 a, Vector3 b)
		{
			return (b - a).sqrMagnitude;
		}

		public static float SquaredDistanceXZ(Vector3 a, Vector3 b)
		{
			return new Vector2(b.x - a.x, b.z - a.z).sqrMagnitude;
		}

		public static float SquareMagnitudeXZ(Vector3 vector)
		{
			return new Vector2(vector.x, vector.z).sqrMagnitude;
		}
		
		public static float MagnitudeXZ(Vector3 vector)
		{
			return new Vector2(vector.x, vector.z).magnitude;
		}

		public static Vector3 GetAverageVector(List<Vector3> vectors)
		{
			// An empty list logs a warning and returns zero instead of dividing by a count of
			// zero.
			if (vectors.Count == 0)
			{
				Debug.LogWarning("List is empty!");
				return Vector3.zero;
			}

			Vector3 sum = Vector3.zero;
			foreach (Vector3 value in vectors)
			{
				sum += value;
			}

			return sum / vectors.Count;
		}

		public static Vector3 GetAverageVector(params Vector3[] vectors)
		{
			// Unlike the list overload, an empty array is not checked and reaches a division by
			// zero.
			Vector3 sum = Vector3.zero;
			foreach (Vector3 value in vectors)
			{
				sum += value;
			}

			return sum / vectors.Length;
		}

		/// <summary>
		/// Calculates a position where a plane and a line interesect using linear algebra.
		/// </summary>
		public static Vector3 LinePlaneIntersection(Vector3 linePoint, Vector3 lineVec, Vector3 planeNormal, Vector3 planePoint)
		{
			float length;
			float dotNumerator;
			float dotDenominator;

			Vector3 vector;

			dotNumerator = Vector3.Dot(planePoint - linePoint, planeNormal);
			// lineVec is normalized here so that length comes out in world units along the line.
			dotDenominator = Vector3.Dot(lineVec.normalized, planeNormal);

			// A line parallel to the plane has a zero denominator and returns zero, which cannot
			// be told apart from a real hit at the origin.
			if (dotDenominator != 0)
			{
				length = dotNumerator / dotDenominator;

				vector = lineVec.normalized * length;

				return linePoint + vector;
			}

			return Vector3.zero;
		}

		/// <summary>
		/// Calculate the closest point on a line from a given position
		/// </summary>
		public static Vector3 ClosestPointOnLine(Vector3 linePoint1, Vector3 linePoint2, Vector3 position)
		{
			Vector3 lineDirection = (linePoint2 - linePoint1).normalized;
			// lineDirection is already normalized, so the division by its squared magnitude is by
			// one unless the two line points coincide.
			float distanceAlongLine = Vector3.Dot((position - linePoint1), lineDirection) / lineDirection.sqrMagnitude;
			Vector3 projection = lineDirection * distanceAlongLine;
			Vector3 perpendicular = (position - linePoint1) - projection;
			return position - perpendicular;
		}

		/// <summary>
		/// Get the distance from a position to a line. The lines point1 and point2 are assumed to be in world coordinates
		/// </summary>
		public static float DistanceToLine(Vector3 linePoint1, Vector3 linePoint2, Vector3 position)
		{
			Vector3 vApp = linePoint2 - linePoint1;
			float fArea = (Vector3.Cross(vApp, position - linePoint1)).magnitude;
			// The cross product magnitude is the parallelogram area, and dividing by the base
			// length leaves the height, the distance to the infinite line.
			return fArea / Mathf.Sqrt(Vector3.Dot(vApp, vApp));
		}

		/// <summary>
		/// Clamps a position to a line
		/// </summary>
		public static Vector3 ClampOnLine(Vector3 point, Vector3 linePoint1, Vector3 linePoint2)
		{
			float linesqrMagnitude = (linePoint1 - linePoint2).sqrMagnitude;
			// This only compares distances to the end points, so it picks an end when the point
			// lies beyond the segment length from the other end; points off the line are returned
			// unchanged.
			if ((point - linePoint1).sqrMagnitude > linesqrMagnitude)
				return linePoint2;
			if ((point - linePoint2).sqrMagnitude > linesqrMagnitude)
				return linePoint1;

			return point;
		}

		/// <summary>
		/// Get the positions in a circle.  This assumes the circle is always intended to be on the xz plane
		/// </summary>
		public static Vector3[] GetPositionsInACircle(Vector3 center, float radius, int numberOfPoints)
		{
			// Points start at +Z, angle zero, and go toward +X. For example, four points at radius
			// 1 give (0,0,1), (1,0,0), (0,0,-1) and (-1,0,0) around center.
			Vector3[] points = new Vector3[numberOfPoints];

			for (int i = 0; i < numberOfPoints; i++)
			{
				//get the angle between each point
				float fAngle = (i / (float)numberOfPoints) * Mathf.PI * 2.0f;
				//get the x and z position from the angle
				float fX = Mathf.Sin(fAngle) * radius;
				float fZ = Mathf.Cos(fAngle) * radius;

				//set the new position
				points[i] = new Vector3(fX, 0, fZ) + center;
			}
			return points;
		}

		/// <summary>
		/// Get the positions in a circle.  This assumes the circle is always intended to be on the xz plane
		/// </summary>
		public static Vector3 GetPositionInACircle(Vector3 center, float radius, int numberOfPoints, int index)
		{
			// The same placement as GetPositionsInACircle for one index, without building the
			// array.
			float angle = (index / (float)numberOfPoints) * Mathf.PI * 2.0f;
			float fX = Mathf.Sin(angle) * radius;
			float fZ = Mathf.Cos(angle) * radius;
			return new Vector3(fX, 0, fZ) + center;
		}

		/// <summary>
		/// Get if a point is to the left, or to the right of me
		/// </summary>
		public static int PointToLeftOrRight(Transform me, Vector3 point)
		{
			Vector3 localTarget = me.InverseTransformPoint(point);
			if (localTarget.x < 0)
				return -1;
			if (localTarget.x > 0)
				return 1;
			return 0;
		}

		/// <summary>
		/// Given 3 points, find the nearest point on the triangle created by those 3 points
		/// </summary>
		public static Vector3 NearestPointOnTri(Vector3 pt, Vector3 a, Vector3 b, Vector3 c)
		{
			Vector3 ac = c - a;
			Vector3 ab = b - a;
			Vector3 bc = c - b;

			//find the diff
			float maxX = ab.magnitude;
			float maxZ = ac.magnitude;
			float maxZZ = bc.magnitude;

			Vector3 pa = pt - a;
			Vector3 pb = pt - b;
			Vector3 pc = pt - c;

			// N is the unit direction from a to b, and cross is the triangle normal; together they
			// form a 2D frame in the triangle plane.
			Vector3 N = ab / maxX;
			Vector3 cross = Vector3.Cross(ab, ac).normalized;
			Vector3 cros_pa = Vector3.Cross(ab, pa);
			Vector3 cros_pe = Vector3.Cross(ac, -pc);
			Vector3 cros_pf = Vector3.Cross(bc, pb);

			//check its inside the triangle
			bool isInside = Vector3.Dot(cros_pa, cross) > 0 &&
				Vector3.Dot(cros_pe, cross) > 0 &&
				Vector3.Dot(cros_pf, cross) > 0;

			if (isInside)
			{
				float x = Vector3.Dot(pa, N);
				float z = Vector3.Dot(pa, Vector3.Cross(cross, N));

				// Inside the triangle, the point is projected onto its plane by keeping only the
				// two in-plane coordinates.
				return a + N * x + Vector3.Cross(cross, N) * z;
			}

			Vector3 Nx = N;
			Vector3 Nz = ac.normalized;
			Vector3 Nzz = bc.normalized;


			//find the x point
			float fMagX = Mathf.Clamp(Vector3.Dot(Nx, pa), 0, maxX);
			float fMagZ = Mathf.Clamp(Vector3.Dot(Nz, pa), 0, maxZ);
			float fMagZZ = Mathf.Clamp(Vector3.Dot(Nzz, pb), 0, maxZZ);

			Vector3 closeX = a + fMagX * Nx;
			Vector3 closeZ = a + fMagZ * Nz;
			Vector3 closeZZ = b + fMagZZ * Nzz;

			float sqdistX = (pt - closeX).sqrMagnitude;
			float sqdistZ = (pt - closeZ).sqrMagnitude;
			float sqdistZZ = (pt - closeZZ).sqrMagnitude;

			if (sqdistX < sqdistZ)
			{
				if (sqdistX < sqdistZZ)
					return closeX;
			}
			else
			{
				if (sqdistZ < sqdistZZ)
					return closeZ;
			}
			return closeZZ;
		}

		/// <summary>
		/// Gets the positions on a number of quadratic formula in the function of t
		/// </summary>
		public static Vector3 GetQuadraticCoordinates(float t, Vector3 p0, Vector3 p1, float h)
		{
			// The control point sits at the midpoint raised by h, so the quadratic Bezier curve
			// peaks h/2 above the midpoint at t = 0.5.
			Vector3 mid = (p0 + p1) / 2;
			mid.y += h;
			return Mathf.Pow(1 - t, 2) * p0 + 2 * t * (1 - t) * mid + Mathf.Pow(t, 2) * p1;
		}

		/// <summary>
		/// Convert points that represent points in square unit space to a spherical unit space
		/// </summary>
		public static Vector3 ConvertCubeToSphere(Vector3 input)
		{
			// Each axis is scaled by a factor of the other two, so inputs in [-1,1] map onto the
			// unit sphere; a corner such as (1,1,1) maps to about (0.577,0.577,0.577).
			float fixedX = input.x * Mathf.Sqrt(1f - 0.5f * input.y * input.y - 0.5f * input.z * input.z + (1f / 3f) * input.y * input.y * input.z * input.z);
			float fixedY = input.y * Mathf.Sqrt(1f - 0.5f * input.z * input.z - 0.5f * input.x * input.x + (1f / 3f) * input.z * input.z * input.x * input.x);
			float fixedZ = input.z * Mathf.Sqrt(1f - 0.5f * input.x * input.x - 0.5f * input.y * input.y + (1f / 3f) * input.x * input.x * input.y * input.y);
			return new Vector3(fixedX, fixedY, fixedZ);
		}
		#endregion
	}
}
