/*
 * Geometry helpers: component-wise min and max, planar distances, signed angles, closest points on
 * segments, a point-in-triangle test and snapping a direction to the nearest of a set. The static
 * constructor fills a four-entry default direction set and all-infinite vectors.
 */
using System;
using System.Linq;
using UnityEngine;
using ZaldeLix.Utility;

public static class VectorUtility
{
    public static readonly Vector2[] VECTOR2_DIRECTIONS;

    public static readonly Vector3 POSITIVE_INFINITY;
    public static readonly Vector3 NEGATIVE_INFINITY;

    static VectorUtility()
    {
        VECTOR2_DIRECTIONS = new[]
        {
            Vector2Utility.up,
            Vector2Utility.right,
            Vector2Utility.down,
            Vector2Utility.left
        };
        
        POSITIVE_INFINITY = new Vector3(float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity);
        NEGATIVE_INFINITY = new Vector3(float.NegativeInfinity, float.NegativeInfinity, float.NegativeInfinity);
    }
    
    public static Vector3 MinComponents(Vector3 a, Vector3 b)
    {
        return new Vector3(Mathf.Min(a.x, b.x), Mathf.Min(a.y, b.y), Mathf.Min(a.z, b.z));
    }

    public static Vector3 MaxComponents(Vector3 a, Vector3 b)
    {
        return new Vector3(Mathf.Max(a.x, b.x), Mathf.Max(a.y, b.y), Mathf.Max(a.z, b.z));
    }

    /// <summary>
    /// Picks the shorter vector, not per-component minima; on equal length a is returned.
    /// </summary>
    public static Vector3 Min(Vector3 a, Vector3 b)
    {
        return b.sqrMagnitude < a.sqrMagnitude ? b : a;
    }

    public static float DistanceXZ(Vector3 a, Vector3 b)
    {
        return Vector2.Distance(a.xz(), b.xz());
    }

    public static float SquareDistanceXZ(this Vector3 a, Vector3 b)
    {
        var dx = a.x - b.x;
        var dz = a.z - b.z;
        return dx * dx + dz * dz;
    }

    public static float SquareDistance(this Vector2 a, Vector2 b)
    {
        var dx = a.x - b.x;
        var dy = a.y - b.y;
        return dx * dx + dy * dy;
    }

    public static float SignedAngle(Vector2 a, Vector2 b)
    {
        // Returns radians in −π..π, positive when b lies counterclockwise of a; e.g. a (1, 0), b
        // (0, 1): cross 1, dot 0, result π/2.
        return Mathf.Atan2(a.x * b.y - a.y * b.x, Vector2.Dot(a, b));
    }

    public static float DistancePointToLineSegment(Vector2 p, Vector2 a, Vector2 b)
    {
        return Vector2.Distance(p, GetClosestPointOnLineSegment(p, a, b));
    }

    public static Vector2 GetClosestPointOnLineSegment(Vector2 p, Vector2 a, Vector2 b)
    {
        var t = GetClosestTOnLineSegment(p, a, b);
        return a + t * (b - a);
    }

    public static float GetClosestTOnLineSegment(Vector2 p, Vector2 a, Vector2 b)
    {
        var distanceFromAToBSquared = SquareDistance(a, b);
        
        // If a and b are the same, line segment is effectively a point
        if (distanceFromAToBSquared == 0)
        {
            // Every t gives the same point, so the start of the segment is returned.
            return 0f;
        }
 
        // Projects p onto the line and clamps to the segment, e.g. p (5, 3), a (0, 0), b (10, 0):
        // 50 / 100 gives t 0.5, point (5, 0).
        return Mathf.Clamp01(Vector2.Dot(p - a, b - a) / distanceFromAToBSquared);
    }

    public static bool PointInTriangle(Vector2 p, Vector2 p0, Vector2 p1, Vector2 p2)
    {
        // s and t are p's barycentric weights scaled by twice the signed area a; a sign mismatch
        // puts p outside at once.
        var s = p0.y * p2.x - p0.x * p2.y + (p2.y - p0.y) * p.x + (p0.x - p2.x) * p.y;
        var t = p0.x * p1.y - p0.y * p1.x + (p0.y - p1.y) * p.x + (p1.x - p0.x) * p.y;
 
        if ((s < 0) != (t < 0))
        {
            return false;
        }

        var a = -p1.y * p2.x + p0.y * (p2.x - p1.x) + p0.x * (p1.y - p2.y) + p1.x * p2.y;

        // Flipping signs handles clockwise triangles, so either winding works.
        if (a < 0.0d)
        {
            s = -s;
            t = -t;
            a = -a;
        }
        
        // Strict comparisons count points on an edge or vertex as outside, and a zero-area
        // triangle always returns false.
        return s > 0 && t > 0 && (s + t) < a;
    }

    public static Vector2 GetNearestDirection(Vector2 direction)
    {
        return GetNearestDirection(direction, VECTOR2_DIRECTIONS);
    }

    public static Vector2 GetNearestDirection(Vector2 direction, Vector2[] directions)
    {
        var index = GetNearestDirectionIndex(direction, directions);

        if (index < 0)
        {
            // Reached when no entry scores above −1, such as an empty array or a single exactly
            // opposite direction; gives the zero vector.
            return default(Vector2);
        }
        
        return directions[index];
    }

    public static int GetNearestDirectionIndex(Vector2 direction, Vector2[] directions)
    {
        // Normalize desired direction
        direction.Normalize();

        // Loop through directions
        var closestValue = -1f;
        // Starting at −1 with a strict > means ties keep the earliest entry and an exactly
        // opposite direction is never chosen.
        var closestIndex = -1;
        
        for (var i = 0; i < directions.Length; i++)
        {
            // Entries are not normalized here, so a longer entry scores higher; e.g. (0.9, 0.2)
            // against unit right and up scores 0.98 versus 0.22.
            var value = Vector2.Dot(directions[i], direction);

            if (value > closestValue)
            {
                closestValue = value;
                closestIndex = i;
            }
        }
        
        return closestIndex;
    }
}
