/*
 * Evaluates a piecewise cubic Bézier path whose nodes are the BezierPoint children of this object,
 * sorted by transform name. Each pair of neighbouring points forms one segment, which runs from
 * the first point's ControlPoint2 handle to the second point's ControlPoint1 handle. GetPosition
 * spreads its t evenly over the segments, while the distance-normalized methods first remap t
 * through the serialized DistanceTToT table. Awake fills the point array, so positions are only
 * valid after it has run. Callers can swap the path's start or end position through the optional
 * overwrite arguments without changing its handles.
 */
using System;
using UnityEngine;

public sealed class BezierLine : MonoBehaviour
{
    private const float GIZMO_LINE_DENSITY = 50f;
    
    [HideInInspector]
    public int bakePointCount = 80;

    public Color lineColor = Color.magenta;
    
    [SerializeField]
    [HideInInspector]
    private BezierPoint[] bezierPoints;
    public BezierPoint[] BezierPoints
    {
        get
        {
            return this.bezierPoints;
        }
    }
    
    [SerializeField]
    [HideInInspector]
    private float[] distanceTToT;
    [SerializeField]
    [HideInInspector]
    private float bakedDistance;

    /// <summary>
    /// Fallback with two entries that maps the input straight to curve t; it is used when the
    /// stored table is missing or too short to interpolate.
    /// </summary>
    private static readonly float[] DEFAULT_DISTANCET_TO_T = {0, 1};

    public float[] DistanceTToT
    {
        get
        {
            if (distanceTToT == null || distanceTToT.Length < 2)
                return DEFAULT_DISTANCET_TO_T;
            return distanceTToT;
        }
    }

    public int SegmentCount
    {
        get
        {
            return Mathf.Max(BezierPoints.Length - 1, 0);
        }
    }

    public float BakedDistance
    {
        get
        {
            return bakedDistance;
        }
    }

    private void Awake()
    {
        this.Initialize();
    }

    private void Initialize()
    {
        this.bezierPoints = this.GetBezierPoints();
    }

    private BezierPoint[] GetBezierPoints()
    {
        BezierPoint[] bezierPoints = this.GetComponentsInChildren<BezierPoint>();
        // Names compare as text, not as numbers, so a point named Point10 sorts before one named
        // Point2.
        Array.Sort(bezierPoints, (p1, p2) => p1.CachedTransform.name.CompareTo(p2.CachedTransform.name));
        return bezierPoints;
    }

    public Vector3 GetDistanceNormalizedPosition(float t, Vector3? startOverwrite = null, Vector3? endOverwrite = null)
    {
        if (t <= 0f) return GetPosition(0f, startOverwrite, endOverwrite);
        if (t >= 1f) return GetPosition(1f, startOverwrite, endOverwrite);

        float distanceTioT = t * (DistanceTToT.Length - 1);
        // With a 5-entry table and t 0.6: 0.6*4 = 2.4, so from is 2 and the result blends 0.4 of
        // the way from entry 2 to entry 3. The Min keeps from+1 inside the table if the product
        // rounds up to the last index.
        int from = Mathf.Min(Mathf.FloorToInt(distanceTioT), DistanceTToT.Length - 2);
        float fromToTo = distanceTioT - from;
        return GetPosition(Mathf.Lerp(DistanceTToT[from], DistanceTToT[from + 1], fromToTo), startOverwrite, endOverwrite);
    }

    public Vector3 GetDistanceNormalizedDirection(float t, float offset = 0.01f, Vector3? startOverwrite = null, Vector3? endOverwrite = null)
    {
        // Central difference: the positions 0.001 on either side of t give the tangent, and near 0
        // or 1 one side clamps to the endpoint.
        float EPSILON = 0.001f;
        Vector3 before = GetDistanceNormalizedPosition(t - EPSILON, startOverwrite, endOverwrite);
        return (GetDistanceNormalizedPosition(t + EPSILON, startOverwrite, endOverwrite) - before).normalized;
    }

    public Vector3 GetPosition(float t, Vector3? startOverwrite = null, Vector3? endOverwrite = null)
    {
        float tPower = Mathf.Clamp01(t) * this.SegmentCount;

        // With 4 points there are 3 segments: t 0.5 gives 1.5, which is segment 1 at local t 0.5,
        // and t 1 gives 3, which is capped to segment 2 at local t 1. With fewer than two points
        // the index is -1, but the overload below returns before it indexes.
        int lineIndex = Mathf.Min(Mathf.FloorToInt(tPower), this.SegmentCount - 1);

        float localT = tPower - lineIndex;
        return GetPosition(lineIndex, localT, startOverwrite, endOverwrite);
    }

    public Vector3 GetPosition(int lineIndex, float t, Vector3? startOverwrite, Vector3? endOverwrite)
    {
        BezierPoint[] bezierPoints = BezierPoints;

        // If no points are in the array, result position is 0
        if (bezierPoints.Length < 1)
        {
            return Vector3.zero;
        }

        // If there is only one item, result is the position of the bezier point
        if (bezierPoints.Length < 2)
        {
            return bezierPoints[0].Position;
        }

        BezierPoint fromPoint = bezierPoints[lineIndex];
        BezierPoint toPoint = bezierPoints[lineIndex + 1];
        
        // The start overwrite applies only on the first segment, and the end overwrite only on the
        // segment that ends at the last point.
        return GetPosition(t, fromPoint, toPoint, lineIndex == 0 ? startOverwrite : null,
            lineIndex + 1 < bezierPoints.Length - 1 ? null : endOverwrite);
    }

    private static Vector3 GetPosition(float t, BezierPoint from, BezierPoint to, Vector3? fromOverwrite, Vector3? toOverwrite)
    {
        return GetPosition(t,
            fromOverwrite ?? from.Position, from.ControlPoint2,
            to.ControlPoint1, toOverwrite ?? to.Position);
    }

    private static Vector3 GetPosition(float t, Vector3 point1, Vector3 point1Control, Vector3 point2Control, Vector3 point2)
    {
        float oneMinT = 1f-t;
        float oneMinTsq = oneMinT * oneMinT;
        float oneMinTcubic = oneMinTsq * oneMinT;
        float tsq = t * t;
        float tcubic = tsq * t;
        return
            oneMinTcubic * point1 +
            3f * oneMinTsq * t * point1Control +
            3f * oneMinT * tsq * point2Control +
            tcubic * point2;
    }
    
    public Vector3[] GetLinePointsAsArray(float density)
    {
        // The sample count is density times the baked length: 10 * 3.2 gives 32 points at
        // fractions i/31, so the first point is the start and the last is the end.
        Vector3[] points = new Vector3[Mathf.RoundToInt(density * this.BakedDistance)];
        
        for (int i = 0; i < points.Length; i++)
        {
            points[i] = this.GetDistanceNormalizedPosition(i / (float)(points.Length - 1));
        }
        
        return points;
    }
}
