/*
 * Draws the named gizmo icon in the editor, raised YOffset along Vector3Utility.up.
 */
using UnityEngine;
using ZaldeLix.Utility;

public sealed class GizmoDraw : MonoBehaviour
{
    public string GizmoFileName;
    public float YOffset;

    void OnDrawGizmos()
    {

        Gizmos.DrawIcon(transform.position + Vector3Utility.up * YOffset, GizmoFileName, true);
    }
}
