/*
 * Draws a sagging cable from this object to the end transform and moves a spark along it. Start
 * builds the line once. SetPoints samples a quadratic curve whose control point is the midpoint
 * pulled down by weight, the length is measured, points are optionally respaced evenly, and
 * cumulative lengths are sent with the points to the ExtendedLineRenderer. Update moves the spark
 * along the same curve and pauses it with emission stopped at each wrap. During play the component
 * is enabled only while its controlled mesh renderers are visible.
 */
using ZaldeLix.Utility;
using UnityEngine;

[RequireComponent(typeof(ExtendedLineRenderer))]
public sealed class PowerLines : MonoBehaviour
{
    /// <summary>
    /// Number of frames the spark stays still, with emission stopped, after each loop before its
    /// particle systems play again.
    /// </summary>
    private const int WAIT_FRAMES = 2;

    public int numberOfPoints;
    public float skew;
    public float weight;
    public Transform end;
    public bool updateInEditor;
    public bool evenSegmentSpacing;

    public Transform spark;
    /// <summary>
    /// Seconds for sparkTime to run from 0 to 1, set in UpdateLine as distance divided by
    /// sparkSpeed.
    /// </summary>
    [ReadOnly] 
    public float sparkLoopTime;
    /// <summary>
    /// The speed that the spark will travel that is attached to it.
    /// </summary>
    public float sparkSpeed = 1;
    /// <summary>
    /// The position where the spark will start.
    /// </summary>
    [Range(0, 1)]
    public float sparkMinPos;
    /// <summary>
    /// The position where the spark will end.
    /// </summary>
    [Range(0, 1)]
    public float sparkMaxPos = 1;

    private Vector3[] linePoints;
    private ExtendedLineRenderer extendedLine;
    private Renderer thisRenderer;
    private Vector3 endPos;
    private MaterialPropertyBlock _propBlock;
    private float distance;
    private float sparkStartPoint;

    private ControlledMeshRendererCollection controlledMeshRenderers;

    private ParticleSystem[] partSystems;

    private float sparkTime;

    /// <summary>
    /// Countdown set to WAIT_FRAMES when a loop ends; while it is above zero, Update does nothing
    /// else.
    /// </summary>
    private int waitFrames;

    private void Start()
    {
        if (Application.isPlaying)
        {
            controlledMeshRenderers = ControlledMeshRendererCollection.Create(transform);
            controlledMeshRenderers.OnVisibilityChanged += HandleVisibilityChanged;
        }
        extendedLine = GetComponent<ExtendedLineRenderer>();
        thisRenderer = GetComponent<Renderer>();
        if (spark != null)
        {
            partSystems = spark.GetComponentsInChildren<ParticleSystem>();
        }
        // Random phase between 0 and 1, so lines that start together do not move their sparks in
        // step.
        sparkStartPoint = Random.Range(0, 1f);
        sparkTime = sparkStartPoint;
        UpdateLine();
        if (Application.isPlaying)
        {
            enabled = controlledMeshRenderers.IsVisible;
        }
    }

    private void HandleVisibilityChanged(ControlledMeshRendererCollection collection, bool isVisible)
    {
        if (Application.isPlaying)
        {
            enabled = isVisible;
        }
    }

    private void Update()
    {
        if (waitFrames > 0)
        {
            waitFrames--;
            if (waitFrames == 0)
            {
                PlayParticleSystems();
            }
            return;
        }

        if (spark != null)
        {
            // Maps sparkTime from 0–1 into the sparkMinPos–sparkMaxPos part of the curve; with 0.2
            // and 0.8, a sparkTime of 0.25 gives curve parameter 0.35.
            float lerpedPos = Mathf.Lerp(sparkMinPos, sparkMaxPos, sparkTime);
            spark.position = GetQuadraticCoordinates(lerpedPos, transform.position, endPos, -weight);
            // With distance 10 and sparkSpeed 2, sparkTime grows by 0.2 per second, so one loop
            // takes 5 seconds, matching sparkLoopTime. Speed along the curve still varies, because
            // the curve parameter is not arc length.
            sparkTime += Time.deltaTime * sparkSpeed / distance;
            if (sparkTime >= 1)
            {
                waitFrames = WAIT_FRAMES;
                StopParticleSystems();
            }
            // Keeps the overshoot, so 1.03 becomes 0.03 instead of resetting to 0.
            sparkTime %= 1;
        }
    }

    private void PlayParticleSystems()
    {
        if (partSystems.Length == 0)
            return;

        foreach (ParticleSystem system in partSystems)
        {
            if (system.main.playOnAwake)
            {
                system.PlayNonAlloc(true);
            }
        }
    }

    private void StopParticleSystems()
    {
        if (partSystems.Length == 0)
            return;

        foreach (ParticleSystem system in partSystems)
        {
            if (system.main.playOnAwake)
            {
                system.StopNonAlloc(true, ParticleSystemStopBehavior.StopEmitting);
            }
        }
    }

    private void UpdateLine()
    {
        if (end != null)
        {
            endPos = end.position;
        }
        if (extendedLine == null)
        {
            extendedLine = GetComponent<ExtendedLineRenderer>();
        }

        if (thisRenderer == null)
        {
            thisRenderer = GetComponent<Renderer>();
        }
        SetPoints();
        distance = CalculateDistance(linePoints);

        SetRendererProperties();

        if (evenSegmentSpacing)
        {
            SetNormalizedPoints();
        }

        // distances[k] is the length along the line from point 0 to point k, so distances[0] is 0
        // and the last entry is the whole line's length.
        float[] distances = new float[linePoints.Length];
        for (int k = 0; k < distances.Length; k++)
        {
            distances[k] = CalculateDistance(GetPartOfVector3Array(linePoints, k + 1, 0));
        }

        extendedLine.CreateLine(linePoints, distances);

        sparkLoopTime = distance / sparkSpeed;
    }

    private void SetPoints()
    {
        linePoints = new Vector3[numberOfPoints];
        for (int k = 0; k < numberOfPoints; k++)
        {
            // t = k / (numberOfPoints - 1) runs from 0 to 1 inclusive, so numberOfPoints must be
            // at least 2. weight is negated so that the midpoint control point is lowered.
            linePoints[k] = GetQuadraticCoordinates(k / (numberOfPoints - 1f), transform.position, endPos, -weight);
        }
    }

    /// <summary>
    /// Sets the points to be normalized so they're all the same distance away from each other.
    /// </summary>
    private void SetNormalizedPoints()
    {
        Vector3[] oldPoints = (Vector3[])linePoints.Clone();
        // Endpoints stay put and only interior points move. With old segments of 3 and 1 and three
        // points, segmentLength is 2, so point 1 lands 2 units along the first segment.
        float segmentLength = distance / (numberOfPoints - 1);
        for (int k = 1; k < numberOfPoints - 1; k++)
        {
            int i = 0;
            float tempLength = segmentLength * k;
            // Walks the old polyline, subtracting whole segment lengths until the remaining length
            // fits inside segment i.
            while (tempLength > Vector3.Distance(oldPoints[i], oldPoints[i + 1]))
            {
                tempLength -= Vector3.Distance(oldPoints[i], oldPoints[i + 1]);
                i++;
            }
            linePoints[k] = GetPointAlongLine(oldPoints[i], oldPoints[i + 1], tempLength);
        }
    }

    /// <summary>
    /// Adds up all of the distances between the points to get the distance of the line.
    /// </summary>
    private float CalculateDistance(Vector3[] points)
    {
        float distance = 0;
        for (int j = 0; j < points.Length - 1; j++)
        {
            distance += Vector3.Distance(points[j], points[j + 1]);
        }
        return distance;
    }

    /// <summary>
    /// Sets the property values that are in the shader to be currently used.
    /// </summary>
    private void SetRendererProperties()
    {
        if (_propBlock == null)
        {
            _propBlock = new MaterialPropertyBlock();
        }

        thisRenderer.GetPropertyBlock(_propBlock);
        _propBlock.SetFloat("_Skew", skew);
        thisRenderer.SetPropertyBlock(_propBlock);
    }

    /// <summary>
    /// Quadratic interpolation between p0, p1 and the "halfway point" between p0, p1, but this point is also increased based on h.
    /// </summary>
    private Vector3 GetQuadraticCoordinates(float t, Vector3 p0, Vector3 p1, float h)
    {
        Vector3 halfWayPoint = (p0 + p1) / 2;
        halfWayPoint.y += h;
        // Quadratic Bézier with the raised midpoint as its control point. At t 0.5 it gives the
        // midpoint plus h/2, so a weight of 2 between ends at equal height makes the cable dip 1
        // unit.
        return Mathf.Pow(1 - t, 2) * p0 + 2 * t * (1 - t) * halfWayPoint + Mathf.Pow(t, 2) * p1;
    }

    /// <summary>
    /// Returns the point that lies the given distance from a towards b.
    /// </summary>
    private Vector3 GetPointAlongLine(Vector3 a, Vector3 b, float distance)
    {
        float totalDistance = Vector3.Distance(a, b);
        float ratio = distance / totalDistance;
        return Vector3.Lerp(a, b, ratio);
    }

    private Vector3[] GetPartOfVector3Array(Vector3[] source, int size, int startIndex)
    {
        Vector3[] partOfArray = new Vector3[size];
        for (int k = 0; k < partOfArray.Length; k++)
        {
            partOfArray[k] = source[k + startIndex];
        }
        return partOfArray;
    }
}
