/*
 * Wraps a pooled weapon trail. Awake creates two helper transforms that the XWeaponTrail uses as
 * its start and end points, and each Update copies the target positions onto them. Activate
 * matches the targets and restarts the trail. Deactivate either frees the trail to the pool at
 * once or lets it fade, freeing it from Update once the delay has passed.
 */
using UnityEngine;

[RequireComponent(typeof(XftWeapon.XWeaponTrail))]
public sealed class VisualTrail : MonoBehaviour, IPoolable
{
    private Transform cachedTransform;

    public XftWeapon.XWeaponTrail trail;

    private bool isDeactivating;
    private float stopTime;

    public Transform targetPivot;
    public Transform targetEnd;

    private Transform pivot;
    private Transform end;

    private void Awake()
    {
        cachedTransform = GetComponent<Transform>();
        trail = cachedTransform.GetComponent<XftWeapon.XWeaponTrail>();
        if (trail == null)
        {
            this.Error("Missing trail.");
        }

        // The trail points are separate objects that follow the targets only by position copying,
        // not by parenting.
        pivot = new GameObject("VisualTrailPivot").GetComponent<Transform>();
        TransformManager.Add(pivot, "VisualTrail");
        end = new GameObject("VisualTrailEnd").GetComponent<Transform>();
        TransformManager.Add(end, "VisualTrail");
        trail.PointStart = pivot;
        trail.PointEnd = end;

        // Infinity keeps UpdateDeactivation from freeing the trail before Deactivate sets a real
        // stop time.
        stopTime = Mathf.Infinity;
    }

    private void Update()
    {
        // Once the lifetime of the particle is over, disable the trail
        if (isDeactivating)
        {
            UpdateDeactivation();
            return;
        }

        // targetPivot and targetEnd must be assigned whenever the trail is active and not fading.
        UpdateMatchTarget();
    }

    private void UpdateMatchTarget()
    {
        pivot.position = targetPivot.position;
        end.position = targetEnd.position;
    }

    private void UpdateDeactivation()
    {
        if (isDeactivating && Time.time >= stopTime)
        {
            PoolManager.Free(this);
            isDeactivating = false;
        }
    }

    public void Activate()
    {
        // Positions are matched before Init, so the trail is restarted at the current target
        // points.
        UpdateMatchTarget();
        trail.Init();
        isDeactivating = false;
        trail.Activate();
    }

    public void Deactivate(float delay = 0, Transform tempParent = null)
    {
        if (delay > 0)
        {
            // For example, a delay of 0.3 at time 10 frees the trail in the first Update at or
            // after 10.3. While the trail fades, Update stops following the targets.
            trail.StopSmoothly(delay);
            isDeactivating = true;
            stopTime = Time.time + delay;
            if (tempParent != null)
            {
                trail.transform.SetParent(tempParent);
            }
        }
        else
        {
            trail.Deactivate();
            PoolManager.Free(this);
        }
    }

    public void Allocate()
    {
    }

    /// <summary>
    /// Allocate is empty and Free only stops the trail, so Activate is where a reused trail is
    /// reset.
    /// </summary>
    public void Free()
    {
        trail.Deactivate();
    }
}
