/*
 * Draws a small yellow sphere at each child's position in the scene view for this object.
 */
using ZaldeLix.Utility;
using UnityEngine;

public sealed class ShowChildrenGizmo : MonoBehaviour
{
    void OnDrawGizmos()
    {
        Gizmos.color = Color.yellow;
        Transform transform = GetComponent<Transform>();
        foreach (Transform child in transform.GetChildrenArray())
        {
            Gizmos.DrawSphere(child.position, 0.2f);
        }
    }
}
