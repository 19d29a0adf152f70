/*
 * Moves a RectTransform along a line by T, in anchored or world space. The line runs from a
 * remembered origin position to a target transform's current position. The origin is captured on
 * the first write to T and reused afterwards, while the target is read on every write, so a moving
 * target is followed.
 */
using ZaldeLix.Identifiable;
using UnityEngine;

public sealed class RectTransformPositionInterpolatee : MonoBehaviour, ITInterpolatee {
    [Tooltip("The transform to modify (position, rotate, scale). If left empty, the " +
             "transform of the component is used.")]
    public ControlledTransform transformToModify;

    /// <summary> If true, uses anchored position rather than world position. </summary>
    public bool useAnchoredPosition = true;

    [Tooltip("Transform with the position, rotation and scale to be used as origin when " +
             "moving forward and as target when moving backwards. " +
             "This transform will not be modified unless it is also the ''Transform To Modify''.")]
    public RectTransform originTransform;

    [Tooltip("Transform with the position, rotation and scale to be used as target when " +
             "moving forward and as origin when moving backwards. " +
             "This transform will not be modified unless it is also the ''Transform To Modify''.")]
    public RectTransform targetTransform;

    private float t;
    private Vector2? originPosition;

    void Awake() {
        if(transformToModify == null) {
            transformToModify = GetComponent<ControlledTransform>();
            if(transformToModify == null) {
                Debug.LogError("Missing transform to modify!");
            }
        }

        if(originTransform == null) {
            // Defaults to the transform being moved, so the origin becomes its own position at the
            // first write.
            originTransform = transformToModify.RectTransform;
        }
    }

    public float T {
        get { return t; }

        set {
            t = value;
            if(!originPosition.HasValue) {
                // Runs Awake again so references are resolved even if T is written before Awake
                // has run.
                Awake();
                // Captured once: changing useAnchoredPosition later keeps the origin in the space
                // it was first read in.
                originPosition = useAnchoredPosition
                    ? originTransform.anchoredPosition
                    : originTransform.position.xy();
            }

            var rect = transformToModify.RectTransform;

            var targetPosition = useAnchoredPosition
                ? targetTransform.anchoredPosition
                : targetTransform.position.xy();
            
            // Vector2.Lerp clamps t. With origin (0,0), target (100,50) and t 0.5, the result is
            // (50,25).
            var lerped = Vector2.Lerp(originPosition.Value, targetPosition, t);

            if(useAnchoredPosition) {
                rect.anchoredPosition = lerped;
            }
            else {
                // Assigning a Vector2 to position sets z to 0.
                rect.position = lerped;
            }
        }
    }

}
