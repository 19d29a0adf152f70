/*
 * Draws wire shapes with Gizmos, so it is meant to be called where gizmo drawing is active, such
 * as OnDrawGizmos. Circles are built from line segments by repeatedly rotating a forward vector
 * about Y in the local XZ plane, then applying the given rotation and center. The cylinder,
 * position mark and arrow are built from these circles and plain lines.
 */
using ZaldeLix.Utility;
using UnityEngine;

public static class GizmosUtility
{
    public static void DrawCircle(Vector3 center, float radius, Quaternion rotation)
    {
        // The circle gets 16 segments per unit of radius. For example, radius 0.5 gives 8, and
        // radius 0.1 rounds to 2, which the next overload raises to 3.
        DrawCircle(center, radius, rotation, Mathf.RoundToInt(16 * radius));
    }

    public static void DrawCircle(Vector3 center, float radius, Quaternion rotation, int points)
    {
        points = Mathf.Clamp(points, 3, int.MaxValue);
        var first = Vector3Utility.forward * radius;
        var rotator = Quaternion.AngleAxis(360f / points, Vector3Utility.up);
        var previous = first;
        // The loop draws one segment fewer than the point count; the closing segment from the last
        // point back to the first is drawn after it.
        for (int i = 1; i < points; i++)
        {
            var next = rotator * previous;
            Gizmos.DrawLine(rotation * next + center, rotation * previous + center);
            previous = next;
        }
        Gizmos.DrawLine(rotation * first + center, rotation * previous + center);
    }

    public static void DrawCylinder(Vector3 bottom, float radius, Quaternion rotation, int points, float height)
    {
        points = Mathf.Clamp(points, 3, int.MaxValue);
        var first = Vector3Utility.forward * radius;
        var rotator = Quaternion.AngleAxis(360f / points, Vector3Utility.up);
        var previous = first;
        // Each iteration draws one vertical edge; the edge at the starting point is drawn after
        // the loop.
        for (int i = 1; i < points; i++)
        {
            var next = rotator * previous;
            var point = rotation * next + bottom;
            Gizmos.DrawLine(point, point.AddY(height));
            previous = next;
        }
        var firstPoint = rotation * first + bottom;
        Gizmos.DrawLine(firstPoint, firstPoint.AddY(height));

        DrawCircle(bottom, radius, rotation, points);
        DrawCircle(bottom + rotation * (Vector3Utility.up * height), radius, rotation, points);
    }

    public static void DrawPositionMark(Vector3 position)
    {
        DrawPositionMark(position, 0.2f);
    }

    public static void DrawPositionMark(Vector3 position, float radius)
    {
        Gizmos.DrawLine(position + Vector3Utility.forward * radius, position - Vector3Utility.forward * radius);
        Gizmos.DrawLine(position + Vector3Utility.right * radius, position - Vector3Utility.right * radius);
        DrawCircle(position, radius, QuaternionUtility.identity, 8);
    }

    public static void DrawArrow(Vector3 pos, Vector3 direction, float arrowHeadLength = 0.25f, float arrowHeadAngle = 20.0f)
    {
        Gizmos.DrawRay(pos, direction);

        // LookRotation lines Z up with the direction, and a yaw of 180 degrees plus or minus the
        // head angle points each barb back along the shaft, spread to either side.
        var right = Quaternion.LookRotation(direction) * Quaternion.Euler(0, 180 + arrowHeadAngle, 0) * new Vector3(0, 0, 1);
        var left = Quaternion.LookRotation(direction) * Quaternion.Euler(0, 180 - arrowHeadAngle, 0) * new Vector3(0, 0, 1);
        Gizmos.DrawRay(pos + direction, right * arrowHeadLength);
        Gizmos.DrawRay(pos + direction, left * arrowHeadLength);
    }
}
