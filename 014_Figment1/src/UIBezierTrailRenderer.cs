/*
 * Shows progress along a bezier line as a trail of prefab copies, spaced about preferredDistance
 * apart. Each copy sits in its own CanvasGroup that starts fully transparent. Setting T builds the
 * points on first use and snaps the target progress down to the last whole point reached. Update
 * then moves the shown progress toward that target on unscaled time, fading points in one after
 * another, so the whole line takes points.Length * fadeDuration seconds. Reversed makes the fade
 * start from the far end.
 */
using ZaldeLix;
using ZaldeLix.Utility;
using UnityEngine;

public sealed class UIBezierTrailRenderer : MonoBehaviour, ITInterpolatee
{
    public BezierLine bezierLine;

    [Header("Points")] 
    public GameObject prefab;

    public float preferredDistance;

    public float fadeDuration;

    public bool Reversed { get; set; }

    public bool rotate;

    float t;
    bool hidePoints;
    CanvasGroup[] points;

    float rendererT;
    float rendererTargetT;

    float LineFadeDuration
    {
        get { return points.Length * fadeDuration; }
    }

    float LineFadeSpeed
    {
        get { return 1f / LineFadeDuration; }
    }

    public bool IsDone
    {
        get { return rendererT >= 1f; }
    }

    public float DeltaTime
    {
        get { return Time.unscaledDeltaTime; }
    }

    public void Initialize(bool hidePoints = false)
    {
        this.hidePoints = hidePoints;

        // A baked length of 10 with preferredDistance 3 gives round(3.33) + 1 = 4 points and tStep
        // = 1/3. The minimum of two keeps tStep from dividing by zero.
        var pointCount = Mathf.Max(Mathf.RoundToInt(bezierLine.BakedDistance/preferredDistance) + 1, 2);
        var tStep = 1f/(pointCount - 1);

        points = new CanvasGroup[pointCount];
        for (var i = 0; i < points.Length; i++)
        {
            // rotation
            var rotation = QuaternionUtility.identity;
            if (rotate)
            {
                var direction = bezierLine.GetDistanceNormalizedDirection(tStep * i); // tangent
                if (direction.x < 0) direction = -direction; // make forward not backward
                var directionEulers = Quaternion.FromToRotation(Vector3Utility.up, direction).eulerAngles; // vector to euler
                directionEulers.x = 0; // remove forward
                directionEulers.y = 0; // remove left and right
                rotation = Quaternion.Euler(directionEulers); // euler to quaternion
            }

            // set points
            points[i] = CreatePoint(string.Format("{0:0000}", i), prefab);
            var pointTransform = points[i].transform;
            pointTransform.position = bezierLine.GetDistanceNormalizedPosition(tStep*i);
            pointTransform.rotation = rotation;
            pointTransform.localScale = Vector3Utility.one;
        }
    }

    CanvasGroup CreatePoint(string name, GameObject pointPrefab)
    {
        // A separate holder carries the CanvasGroup, so fading changes no component on the prefab
        // instance. Holders are parented to this object.
        var holder = new GameObject(name, typeof(CanvasGroup));
        holder.transform.SetParent(transform);

        var point = Instantiate(pointPrefab);
        point.name = pointPrefab.name;
        point.transform.SetParent(holder.transform, false);

        var canvasGroup = holder.GetComponent<CanvasGroup>();
        canvasGroup.alpha = 0;

        return canvasGroup;
    }

    void Update()
    {
        // MoveTowards lands exactly on its target, so the exact comparison reliably stops further
        // updates.
        if (rendererT == rendererTargetT)
            return;

        rendererT = Mathf.MoveTowards(rendererT, rendererTargetT, DeltaTime*LineFadeSpeed);
        UpdateTrailVisibility();
    }

    public float T
    {
        get { return t; }
        set
        {
            if (points == null)
                Initialize();

            t = value;

            // With 4 points and t = 0.5, FloorToInt(1.5) = 1, so the target becomes 1/3. The trail
            // only advances in whole-point steps.
            rendererTargetT = Mathf.FloorToInt(t*(points.Length - 1))/(points.Length - 1f);
        }
    }

    void UpdateTrailVisibility()
    {
        if (points.Length == 0)
            return;

        // The first point is fully visible as soon as any progress is shown, unless points are
        // hidden.
        GetPoint(0).alpha = !hidePoints && rendererT > 0 ? 1 : 0;
        for (var i = 1; i < points.Length; i++)
            GetPoint(i).alpha = hidePoints ? 0 : Mathf.Clamp01(rendererT*(points.Length - 1) - i + 1);
    }

    CanvasGroup GetPoint(int i)
    {
        var pointIndex = i;
        if (Reversed)
            pointIndex = points.Length - 1 - pointIndex;
        return points[pointIndex];
    }
}
