/*
 * Moves a RectTransform from an origin position toward a target transform's position as T goes
 * from 0 to 1, using anchored or world positions. The origin is read once, on the first T
 * assignment. The target is re-read on every assignment, so a moving target is followed.
 */
using UnityEngine;

namespace Brivono.Launcher {
  sealed class RectTransformPositionInterpolatee : MonoBehaviour, IInterpolatee
  {
    [Tooltip("The transform to modify (position, rotate, scale). If left empty, the transform of the component is used.")]
    public RectTransform transformToModify;
    [Tooltip("Transform with the position, rotation and scale to be used as origin when moving forward and as target when moving backwards. This transform will not be modified unless it is also the ''Transform To Modify''.")]
    public RectTransform originTransform;
    [Tooltip("Transform with the position, rotation and scale to be used as target when moving forward and as origin when moving backwards. This transform will not be modified unless it is also the ''Transform To Modify''.")]
    public RectTransform targetTransform;
    public bool useAnchoredPosition = true;

    float t;
    Vector2? originPosition;

    void Awake()
    {
      if(transformToModify == null) {
        transformToModify = GetComponent<RectTransform>();
        if(transformToModify == null) {
          Debug.LogError("Missing transform to modify!");
        }
      }
      // Without an origin, the moved transform itself is used, so its starting position becomes
      // the origin.
      if(originTransform == null)
        originTransform = transformToModify;
    }

    public float T
    {
      get => t;
      set {
        t = value;
        if(!originPosition.HasValue) {
          // Covers T being set before this component's Awake has run.
          Awake();
          originPosition = useAnchoredPosition ? originTransform.anchoredPosition : (Vector2)originTransform.position;
        }
        var transform = transformToModify;
        var targetPosition = useAnchoredPosition ? targetTransform.anchoredPosition : (Vector2)targetTransform.position;

        // Vector2.Lerp clamps t, so overshooting curves stop at the two ends.
        var newPosition = Vector2.Lerp(originPosition.Value, targetPosition, t);
        if (useAnchoredPosition) {
          transform.anchoredPosition = newPosition;
        } else {
          // The Vector2 converts with z set to 0, so world mode also resets depth.
          transform.position = newPosition;
        }
      }
    }
  }
}
