using ZaldeLix.Identifiable;
using UnityEngine;

/// <summary>
/// Can be used in combination with the timeline or at runtime to modify a layer-weight
/// of a Controlled Animator in a value range between 0 and 1.
/// </summary>
public sealed class AnimatorLayerInterpolatee : MonoBehaviour, ITInterpolatee
{
    public ControlledAnimator animator;

    public string layerName;

    private int layerIndex;
    private float t;

    /// <summary>
    /// Running Awake from OnValidate refreshes the layer index when fields change in the editor.
    /// </summary>
    private void OnValidate()
    {
        Awake();
    }

    private void Awake()
    {
        if (animator == null)
        {
            animator = GetComponent<ControlledAnimator>();
        }

        // GetLayerIndex returns -1 when layerName does not match a layer.
        layerIndex = animator.animator.GetLayerIndex(layerName);
    }


    #region ITInterpolatee methods

    /// <summary>
    /// Gets or sets the current value of the layer-weight (0 - 1).
    /// </summary>
    public float T
    {
        get { return animator.GetLayerWeight(layerIndex); }
        // The value is passed through unclamped; the 0 to 1 range is up to the caller.
        set
        {
            t = value;

            animator.SetLayerWeight(layerIndex, t);
        }
    }

    #endregion
}
