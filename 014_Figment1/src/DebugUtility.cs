/*
 * Draws wireframe debug shapes out of Unity Debug.DrawLine segments, which stay visible in the
 * editor for the given duration. Each shape is built in a local frame whose flat plane is X-Z with
 * up as its normal, then rotated by the caller's quaternion and offset by the center. Spheres,
 * capsules and marks are composed from circles, arcs and crosses, and circles and arcs step a
 * point around the local up axis. Overloads without a point count derive one from the radius
 * through GetPointCount.
 */
using UnityEngine;

using ZaldeLix.Utility;

public static class DebugUtility
{
    #region Overloads for simple usage

    /// <summary>
    /// Uses radius 0.5 and no rotation, so the cross and ring lie flat in the world X-Z plane.
    /// </summary>
    public static void DrawMark(Vector3 center, Color color, float duration)
    {
        DrawMark(center, 0.5f, QuaternionUtility.identity, color, duration);
    }

    /// <summary>
    /// The cross and the circle share one plane and radius, so the cross ends touch the ring.
    /// </summary>
    public static void DrawMark(Vector3 center, float radius, Quaternion rotation, Color color, float duration)
    {
        DrawPlus(center, radius, rotation, color, duration);
        DrawCircle(center, radius, rotation, color, duration);

    }
    #endregion Overloads for simple usage

    #region Sphere
    /// <summary>
    /// Two lines through the center along the rotated forward and right axes, each 2 * radius long,
    /// forming a flat plus.
    /// </summary>
    public static void DrawPlus(Vector3 center, float radius, Quaternion rotation, Color color, float duration)
    {
        Debug.DrawLine(center - rotation * (Vector3Utility.forward * radius), center + rotation * (Vector3Utility.forward * radius), color, duration);
        Debug.DrawLine(center - rotation * (Vector3Utility.right * radius), center + rotation * (Vector3Utility.right * radius), color, duration);
    }

    public static void DrawSphere(Vector3 center, float radius, Quaternion orientation, Color color, float duration = 0f)
    {
        DrawSphere(center, radius, orientation, GetPointCount(radius), color, duration);
    }

    /// <summary>
    /// The base ring lies in the local X-Z plane, one copy is turned 90° about forward and one 90°
    /// about right, giving three mutually perpendicular great circles.
    /// </summary>
    public static void DrawSphere(Vector3 center, float radius, Quaternion orientation, int points, Color color, float duration)
    {
        DrawCircle(center, radius, orientation, points, color, duration);
        DrawCircle(center, radius, orientation * Quaternion.AngleAxis(90, Vector3Utility.forward), points, color, duration);
        DrawCircle(center, radius, orientation * Quaternion.AngleAxis(90, Vector3Utility.right), points, color, duration);
    }
    #endregion Sphere

    #region Circle

    public static void DrawCircle(Vector3 center, float radius, Quaternion orientation, Color color, float duration)
    {
        DrawCircle(center, radius, orientation, GetPointCount(radius), color, duration);
    }

    /// <summary>
    /// Draws points - 1 chords by rotating the previous point a fixed step about local up, then
    /// closes the ring. For example, points = 4 gives 90° steps and four edges, which is a square.
    /// </summary>
    public static void DrawCircle(Vector3 center, float radius, Quaternion orientation, int points, Color color,
        float duration)
    {
        // Fewer than 3 points could not enclose anything, so the ring is at least a triangle.
        points = Mathf.Clamp(points, 3, int.MaxValue);
        var originalPoint = Vector3Utility.forward * radius;
        var rotationDelta = Quaternion.AngleAxis(360.0f / points, Vector3Utility.up);

        var lastPoint = originalPoint;
        for (var i = 1; i < points; i++)
        {
            var current = rotationDelta * lastPoint;

            Debug.DrawLine(orientation * current + center, orientation * lastPoint + center, color, duration);
            lastPoint = current;
        }

        // The loop never joins the last stepped point back to the start, so this draws the closing
        // edge.
        Debug.DrawLine(orientation * originalPoint + center, orientation * lastPoint + center, color, duration);
    }
    #endregion Circle

    #region Capsule
    public static void DrawCapsule(Vector3 center, float radius, float height, Quaternion orientation, Color color, float duration = 0f)
    {
        DrawCapsule(center, radius, height, orientation, GetPointCount(radius), color, duration);
    }


    public static void DrawCapsule(Vector3 center, float radius, float height, Quaternion orientation, int points, Color color, float duration)
    {
        // A negative radius is treated as zero. adjustedHeight is half the total height minus the
        // cap radius, so height includes the caps: height 3 with radius 0.5 puts the cap centers 1
        // above and 1 below center, and a height under 2 * radius collapses both caps onto the
        // center.
        radius = Mathf.Max(0, radius);
        var adjustedHeight = Mathf.Max(0, height * 0.5f - radius);

        //Caps
        DrawCap(center + orientation * (Vector3Utility.up * adjustedHeight), radius, orientation, points, color, duration);
        // The lower cap is flipped 180° about right so its arcs bulge downward instead of up.
        DrawCap(
            center + orientation * (Vector3Utility.down * adjustedHeight),
            radius,
            orientation * Quaternion.AngleAxis(180, Vector3Utility.right),
            points,
            color,
            duration
            );

        //Verticals
        var rotationDelta = Quaternion.AngleAxis(90, Vector3Utility.up);
        var lastPoint = Vector3Utility.forward * radius;

        // Four straight sides join the two cap rings at local forward, right, back and left,
        // stepping 90° about up each time.
        for (var i = 0; i < 4; i++)
        {
            Debug.DrawLine(center + orientation * lastPoint.AddY(adjustedHeight), center + orientation * lastPoint.AddY(-adjustedHeight), color, duration);
            lastPoint = rotationDelta * lastPoint;
        }
    }

    /// <summary>
    /// Outlines a hemisphere as the full base ring plus two perpendicular 180° arcs. The -90° turn
    /// about right maps each arc's middle direction from forward to up, so the arcs rise from the
    /// ring over the top. Each arc gets half the ring's points, rounded up.
    /// </summary>
    public static void DrawCap(Vector3 center, float radius, Quaternion orientation, int points, Color color, float duration)
    {
        DrawCircle(center, radius, orientation, points, color, duration);
        DrawArc(center, radius, orientation * Quaternion.AngleAxis(-90, Vector3Utility.right), 180, Mathf.CeilToInt(points * 0.5f), false, color, duration);
        DrawArc(center, radius, orientation * Quaternion.AngleAxis(90, Vector3Utility.up) * Quaternion.AngleAxis(-90, Vector3Utility.right), 180, Mathf.CeilToInt(points * 0.5f), false, color, duration);
    }
    #endregion // Capsule

    #region Arc

    /// <summary>
    /// Spreads the arc symmetrically around local forward, from -angle/2 to +angle/2 about local
    /// up, in points - 1 equal steps so that both ends are reached. For example, angle 180 with
    /// points 5 gives 45° steps from -90° to +90°. When closed is set, a chord joins the two ends.
    /// </summary>
    public static void DrawArc(Vector3 center, float radius, Quaternion orientation, float angle, int points, bool closed, Color color,
        float duration)
    {
        // The minimum of 3 also keeps the step divisor points - 1 above zero.
        points = Mathf.Clamp(points, 3, int.MaxValue);

        var startPoint = Quaternion.AngleAxis(-angle * 0.5f, Vector3Utility.up) * (Vector3Utility.forward * radius);
        var rotationDelta = Quaternion.AngleAxis(angle / (points - 1), Vector3Utility.up);

        var lastPoint = startPoint;
        for (var i = 1; i < points; i++)
        {
            var current = rotationDelta * lastPoint;

            Debug.DrawLine(orientation * current + center, orientation * lastPoint + center, color, duration);
            lastPoint = current;
        }

        if (closed)
        {
            Debug.DrawLine(orientation * startPoint + center, orientation * lastPoint + center, color, duration);
        }
    }
    #endregion // Arc

    #region Box
    /// <summary>
    /// The top and bottom faces are squares in the local X-Z plane at ±halfExtends.y. The loop then
    /// joins matching corners with the four vertical edges, and GetSignIteration enumerates those
    /// corners.
    /// </summary>
    public static void DrawBox(Vector3 center, Vector3 halfExtends, Quaternion orientation, Color color, float duration = 0f)
    {
        DrawSquare(center + orientation * (Vector3Utility.up * halfExtends.y), halfExtends.xz(), orientation, color, duration);
        DrawSquare(center + orientation * (Vector3Utility.down * halfExtends.y), halfExtends.xz(), orientation, color, duration);

        for (var i = 0; i < 4; i++)
        {
            var newCorner = GetSignIteration(i, halfExtends.xz());
            Debug.DrawLine(center + orientation * new Vector3(newCorner.x, halfExtends.y, newCorner.y), center + orientation * new Vector3(newCorner.x, -halfExtends.y, newCorner.y), color, duration);
        }
    }

    /// <summary>
    /// Returns one of the four sign combinations of value for iteration 0 to 3. Bit i of iteration
    /// picks the sign of component i: a clear bit gives + and a set bit gives -. For value (2, 3):
    /// 0 gives (2, 3), 1 gives (-2, 3), 2 gives (2, -3) and 3 gives (-2, -3). Vector2 is a struct,
    /// so the caller's copy is unchanged.
    /// </summary>
    public static Vector2 GetSignIteration(int iteration, Vector2 value)
    {
        for (var i = 0; i < 2; i++)
        {
            value[i] = (iteration / (1 << i) % 2 * 2 - 1) * -value[i];
        }

        return value;
    }

    /// <summary>
    /// Visits the corners (1,1), (1,-1), (-1,-1), (-1,1) and back in that order, so the four edges
    /// run around the face and never cross it.
    /// </summary>
    public static void DrawSquare(Vector3 center, Vector2 halfExtends, Quaternion orientation, Color color, float duration)
    {
        Debug.DrawLine(GetSquarePoint(center, halfExtends, orientation, new Vector2(1, 1)), GetSquarePoint(center, halfExtends, orientation, new Vector2(1, -1)), color, duration);
        Debug.DrawLine(GetSquarePoint(center, halfExtends, orientation, new Vector2(1, -1)), GetSquarePoint(center, halfExtends, orientation, new Vector2(-1, -1)), color, duration);
        Debug.DrawLine(GetSquarePoint(center, halfExtends, orientation, new Vector2(-1, -1)), GetSquarePoint(center, halfExtends, orientation, new Vector2(-1, 1)), color, duration);
        Debug.DrawLine(GetSquarePoint(center, halfExtends, orientation, new Vector2(-1, 1)), GetSquarePoint(center, halfExtends, orientation, new Vector2(1, 1)), color, duration);
    }

    /// <summary>
    /// Scales the half extents by a ±1 pair to pick a corner, places it in the local X-Z plane,
    /// then rotates and offsets it.
    /// </summary>
    public static Vector3 GetSquarePoint(Vector3 center, Vector2 halfExtends, Quaternion orientation, Vector2 extendsScale)
    {
        return center + orientation * ToVector3(Vector2.Scale(halfExtends, extendsScale));
    }

    /// <summary>
    /// The 2D y becomes z, matching the X-Z plane the circles also use.
    /// </summary>
    public static Vector3 ToVector3(Vector2 vector)
    {
        return new Vector3(vector.x, 0, vector.y);
    }

    #endregion

    #region Utility Methods
    /// <summary>
    /// Aims for about 32 points per unit of circumference, scaled up for partial angles. Radius 0.5
    /// with the default 360°: 0.5 * 2π * 32 ≈ 100.5, which ceils to 101. Radius 0.01 gives 3, which
    /// is raised to the minimum of 8.
    /// </summary>
    private static int GetPointCount(float radius, float angle = 360f)
    {
        return EnsureMinimumPointCount(Mathf.CeilToInt(radius * 2f * Mathf.PI * 32f * (360.0f / angle)));
    }

    /// <summary>
    /// Small or zero radii still get an eight-point ring.
    /// </summary>
    private static int EnsureMinimumPointCount(int points)
    {
        return Mathf.Max(8, points);
    }
    #endregion Utility Methods
}
