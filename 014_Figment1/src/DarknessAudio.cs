/*
 * Each frame moves this object to the point of the renderer's bounds nearest the player, with the
 * bounds size scaled per axis around the same center. When the player is inside the bounds, the
 * player's own position is used.
 */
using UnityEngine;

using ZaldeLix.Utility;

public sealed class DarknessAudio : MonoBehaviour
{
    public Transform center;
    public MeshRenderer renderer;
    public Vector3 boundsScale = Vector3Utility.one;

    private Transform player;

    private void Start()
    {
        player = PlayerManager.Transform;
    }

    private void Update()
    {
        Bounds bounds = renderer.bounds;

        Vector3 newSize = bounds.size;
        newSize.Scale(boundsScale);
        bounds.size = newSize;

        transform.position = bounds.ClosestPoint(player.position);
    }
}
