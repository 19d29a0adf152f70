/*
 * Makes a projector's orthographic size follow an interpolated factor of the size it had at Awake.
 */
using UnityEngine;

// Used to interpolate projector's ortho size based off it's orthoSize at Awake()
[RequireComponent(typeof(Projector))]
public sealed class ProjectorSizeInterpolatee : MonoBehaviour, ITInterpolatee
{
    public Projector    projector;
    public bool onlyIncrease;
    private float originalSize;

    private void Awake()
    {
        originalSize = Projector.orthographicSize;
    }

    public float T
    {
        get { return Projector.orthographicSize; }
        set
        {
            // A factor is turned into a size; for example, an original size of 4 and T = 0.5 give
            // 2. The getter returns the absolute size, not this factor. With onlyIncrease, any
            // smaller positive value is raised to the current size, while 0 or less still passes
            // through.
            value *= originalSize;
            
            // don't allow shrink
            if (onlyIncrease && value > 0f)
                value = value < Projector.orthographicSize ? Projector.orthographicSize : value;
            Projector.orthographicSize = value;
        }
    }

    public Projector Projector
    {
        get
        {
            if (projector == null)
            {
                // Cache
                projector = GetComponent<Projector>();
            }
            return projector;
        }
    }
}
