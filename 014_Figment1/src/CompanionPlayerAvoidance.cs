/*
 * Lifts a transform vertically while the player stands within a flat XZ radius. It rises instantly
 * but drops back smoothly. Each fixed step gets a target height from a curve over closeness, then
 * either snaps up to it or SmoothDamps down to it, and writes only the local Y.
 */
using UnityEngine;
using ZaldeLix.Utility;

public sealed class CompanionPlayerAvoidance : MonoBehaviour
{
    /// Transform to move.
    [Tooltip("The transform to move in order to avoid the player.")]
    public Transform avoiderTransform;
    /// Height when player shares position.
    [Tooltip("The y-position to set when the player shares position with the avoider.")]
    public float heightOffset = 1.3f;
    /// Radius to avoid in.
    [Tooltip("The flat radius at which avoidance begins.")]
    public float radius = 1.0f;
    /// Falling speed untill normal height is reached.
    [Tooltip("The speed in meters per second at which the avoider drops after having avoided the player.")]
    public float dropSpeed = 8.0f;
    /// Smearing of falling.
    [Tooltip("Smoothinf in seconds for dropping height after having avoided the player.")]
    public float dropSmoothing = 0.6f;
    /// Height tween.
    [Tooltip("The interpolation of the height offset.")]
    public ExtendedCurve interpolation;
    /// Falling velocity value.
    private float offset, velocity;

    private void FixedUpdate()
    {
        float newOffset;

        // If too far, return normal height
        if (VectorUtility.SquareDistanceXZ(PlayerManager.Position, transform.position) > radius * radius)
            newOffset = 0f;
        else
            newOffset = interpolation.Get(0, heightOffset, Mathf.InverseLerp(radius, 0, VectorUtility.DistanceXZ(PlayerManager.Position, transform.position)));

        if (newOffset >= offset)
        {
            // A rise stores its step as velocity, so a drop that follows continues from that
            // motion.
            velocity = newOffset - offset;
            offset = newOffset;
        }
        else
        {
            // dropSpeed caps how fast the height falls, and dropSmoothing is the smoothing time
            // passed to SmoothDamp.
            offset = Mathf.SmoothDamp(offset, newOffset, ref velocity, dropSmoothing, dropSpeed);
        }

        avoiderTransform.localPosition = avoiderTransform.localPosition.ReplaceY(offset);
    }
}
