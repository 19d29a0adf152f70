/*
 * Holds inspector settings for a falling tooth: the fall mode, the chance of targeting the player,
 * the look offset, the radius, the drop height and a fixed target point. It has no behaviour of
 * its own.
 */
using UnityEngine;

public sealed class ToothNote : MonoBehaviour
{
    [Tooltip("Tooth falling type")]
    public FallMode fallMode;

    /// <summary>
    /// This is a whole-number percentage. For example, 25 means one tooth in four.
    /// </summary>
    [Range(0, 100), Tooltip("Chance, in percent, that a given tooth will target the players' location")]
    public int chanceOfHittingPlayer;

    [Tooltip("Offset from player look direction, in meters")]
    public float offset;

    [Tooltip("Radius, in meters, from players' location")]
    public float radius;

    [Tooltip("Falling height, in meters")]
    public float fallingHeight;

    [Tooltip("Target location for tooth to fall")]
    public Vector3 staticLocation;
}
