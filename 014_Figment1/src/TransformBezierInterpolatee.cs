using UnityEngine;
using ZaldeLix.Identifiable;

public sealed class TransformBezierInterpolatee : MonoBehaviour, ITInterpolatee
{
    [Tooltip("The transform to modify (position, rotate, scale). If left empty, the transform of the component is used.")]
    public ControlledTransform transformToModify;
    public BezierLine bezierToFollow;
    [Tooltip("If checked, the transform will look along the direction of the path it is following")]
    public bool alignForwardAlongPath;
    float t = 0f;
    float lastT;
    bool wasForward = true;
    Quaternion lastRot;

    /// <summary>
    /// On the first set lastT is 0, so any positive t counts as moving forward.
    /// </summary>
    bool IsForward => t == lastT ? wasForward : t > lastT;

    void Awake()
    {
        if (transformToModify == null)
        {
            transformToModify = GetComponent<ControlledTransform>();

            if (transformToModify == null)
                this.Error($"Missing transform to modify!");

            return;
        }
    }

    public float T
    {
        get { return t; }
        set
        {
            // Without a bezier, setting T does nothing, and T keeps its old value.
            if (bezierToFollow != null)
            {
                //rotational component
                t = value;

                if (alignForwardAlongPath)
                {
                    var newForward = bezierToFollow.GetDistanceNormalizedDirection(t);

                    /**
                     * Why exactly is this rounding process necessary?
                     * Because LookAt uses Quaternion.LookRotation and the latter does not mix very well with smoothdamps?
                     * In any case, surely there is a better way to accomplish this easy task...
                     */
                    for (int i = 0; i < 3; i++)
                        newForward[i] = Mathf.Round(newForward[i] * 100f) / 100f;

                    // When moving backwards the facing is flipped, so the object faces the way it
                    // travels.
                    newForward *= IsForward ? 1 : -1;
                    transformToModify.Forward = newForward;
                }

                //Position component
                transformToModify.Position = bezierToFollow.GetDistanceNormalizedPosition(t);

                // Stored after use so the next set compares against this step's t.
                wasForward = IsForward;
                lastT = t;
            }
        }
    }
}
