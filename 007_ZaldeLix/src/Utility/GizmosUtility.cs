using System.Runtime.CompilerServices;
using UnityEngine;

namespace ZaldeLix.Utility
{
	public static class GizmosUtility
	{
		//Builtin Gizmos.DrawWireSphere is unreliable so we created our own method.
		public static void DrawCircle(Vector3 center, float radius, Quaternion rotation)
		{
			// The point count grows with radius, for example a radius of 2 gives 32 points. Small
			// radii are lifted to 3 by the clamp below.
			DrawCircle(center,radius,rotation,Mathf.RoundToInt(16f*radius));
		}
		public static void DrawCircle(Vector3 center, float radius, Quaternion rotation, int points)
		{
			points = Mathf.Clamp(points, 3, int.MaxValue);
			//Get start point depending on rotation
			Vector3 startPoint = Vector3Utility.forward * radius;
			// Points are stepped around the local up axis, and the circle is then turned by
			// rotation and moved to center.
			var rot = Quaternion.AngleAxis(360f / points, Vector3Utility.up);
			//Set current point to start
			Vector3 prevPoint = startPoint;
			Vector3 curPoint;
			//Draw point to point until unfinished
			for (int i = 1; i < points; i++)
			{
				//Get next point, then draw line to previous point and next point.
				curPoint = rot * prevPoint;
				Gizmos.DrawLine(rotation*curPoint + center, rotation*prevPoint + center);
				prevPoint = curPoint;
			}
			//Draw Last point
			Gizmos.DrawLine(rotation*startPoint + center, rotation*prevPoint + center);
		}

		public static void DrawCylinder(Vector3 bottom, float radius, Quaternion rotation, int points, float height)
		{
			points = Mathf.Clamp(points, 3, int.MaxValue);
			//Get start point depending on rotation
			Vector3 startPoint = Vector3Utility.forward * radius;
			var rot = Quaternion.AngleAxis(360f / points, Vector3Utility.up);
			//Set current point to start
			Vector3 prevPoint = startPoint;
			Vector3 curPoint;
			//Draw point to point until unfinished
			for (int i = 1; i < points; i++)
			{
				//Get next point
				curPoint = rot * prevPoint;
				//Get End Points
				Vector3 end = rotation * curPoint + bottom;
				// AddY offsets in world Y, while the top circle is offset along the rotated up
				// axis. The vertical lines meet the top circle only when rotation keeps up
				// vertical.
				Vector3 start = end.AddY(height);
				//Draw I bean line to connect
				Gizmos.DrawLine(end, start);
				prevPoint = curPoint;
			}
			//Draw Last point
			//Get End Points
			Vector3 lastEnd = rotation * startPoint + bottom;
			Vector3 lastStart = lastEnd.AddY(height);
			Gizmos.DrawLine(lastEnd, lastStart);
			
			//Get Circle points 
			DrawCircle(bottom, radius, rotation,points);
			Vector3 top = bottom + rotation * (Vector3Utility.up * height);
			DrawCircle(top, radius, rotation,points);
		}
		
		public static void DrawPositionMark(Vector3 position)
		{
			DrawPositionMark(position,0.2f);
		}
		public static void DrawPositionMark(Vector3 position, float radius)
		{
			Gizmos.DrawLine(position+Vector3Utility.forward*radius,position-Vector3Utility.forward*radius);
			Gizmos.DrawLine(position+Vector3Utility.right*radius,position-Vector3Utility.right*radius);
			DrawCircle(position,radius,QuaternionUtility.identity,8);
		}
		
		public static void DrawArrow(Vector3 pos, Vector3 direction, float arrowHeadLength = 0.25f, float arrowHeadAngle = 20f)
		{
			Gizmos.DrawRay(pos, direction);
			// Both head strokes point back from the tip, turned by plus or minus arrowHeadAngle
			// around the direction's local up. A zero direction gives no meaningful rotation.
			Vector3 right = Quaternion.LookRotation(direction) * Quaternion.Euler(0, 180 + arrowHeadAngle, 0) * new Vector3(0, 0, 1);
			Vector3 left = Quaternion.LookRotation(direction) * Quaternion.Euler(0, 180 - arrowHeadAngle, 0) * new Vector3(0, 0, 1);
			Gizmos.DrawRay(pos + direction, right * arrowHeadLength);
			Gizmos.DrawRay(pos + direction, left * arrowHeadLength);
		}

		public static void DrawCone(Transform transform, float angle, float radius, Color color,
			bool reverse = false)
		{
		}
	}
}
