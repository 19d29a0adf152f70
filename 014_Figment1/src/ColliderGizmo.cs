/*
 * Draws the attached collider as a half-transparent red gizmo in the editor, and redraws it on
 * every gizmo pass. The Collider is looked up once and cached in col. It is then cast in turn to
 * sphere, capsule, box and mesh types, and whichever cast succeeds decides the shapes drawn. Local
 * centers go through transform.TransformVector, so they follow the object's rotation and scale
 * before being added to its world position.
 */
using System.Linq;
using UnityEngine;
using ZaldeLix.Utility;

/// <summary>
/// Add to object to display collider as gizmo
/// </summary>

public sealed class ColliderGizmo : MonoBehaviour {
    private Collider col;
    private SphereCollider sphCol;
    private CapsuleCollider capCol;
    private BoxCollider boxCol;
    private MeshCollider mesCol;

    void Start() {

    }

    void OnDrawGizmos() {
        Gizmos.color = new Color(1.0f, 0, 0, 0.5f);

        // Unity's overloaded bool test treats an unassigned or destroyed collider as false, so the
        // lookup repeats until one is found. With no Collider at all, every cast below yields null
        // and nothing is drawn.
        if (!col) {
            col = transform.GetComponent<Collider>();
        }

        sphCol = col as SphereCollider;
        if (sphCol != null) {
            Gizmos.DrawSphere(transform.position + transform.TransformVector(sphCol.center),
                              sphCol.radius);
        }

        capCol = col as CapsuleCollider;
        if (capCol != null) {
            Vector3 CapEndOffsetVec = Vector3Utility.zero;
            // This is the distance from the capsule's center to each end-sphere center, clamped at
            // zero. Height 4 and radius 1 give 1, while height 1.5 and radius 1 give 0, so both
            // spheres coincide.
            float TrueCapHeightOffset = Mathf.Max(0, capCol.height/2 - capCol.radius);
            Vector3 Cross1Dir = Vector3Utility.zero;
            Vector3 Cross2Dir = Vector3Utility.zero;

            // direction 0, 1 and 2 select the capsule's X, Y or Z axis. Each branch puts the end
            // offset on that axis and builds the two side offsets from capCol.radius.
            if (capCol.direction == 0) {
                CapEndOffsetVec = new Vector3(TrueCapHeightOffset, 0, 0);
                Cross1Dir = Cross1Dir.AddZ(capCol.radius);
                Cross2Dir = Cross2Dir.AddY(capCol.radius);
            }
            if (capCol.direction == 1) {
                CapEndOffsetVec = new Vector3(0, TrueCapHeightOffset, 0);
                Cross1Dir = Cross1Dir.AddZ(capCol.radius);
                Cross2Dir = Cross2Dir.AddX(capCol.radius);
            }
            if (capCol.direction == 2) {
                CapEndOffsetVec = new Vector3(0, 0, TrueCapHeightOffset);
                Cross1Dir = Cross1Dir.AddY(capCol.radius);
                Cross2Dir = Cross2Dir.AddX(capCol.radius);
            }

            // The two end spheres sit on opposite sides of the center, one at plus and one at
            // minus the end offset.
            Gizmos.DrawSphere(transform.position + transform.TransformVector(capCol.center + CapEndOffsetVec),
                              capCol.radius);
            Gizmos.DrawSphere(transform.position + transform.TransformVector(capCol.center - CapEndOffsetVec),
                              capCol.radius);

            // Four lines join the end spheres along the capsule's sides, one pair per side offset,
            // outlining the body between them.
            Gizmos.DrawLine(transform.position + transform.TransformVector(capCol.center + CapEndOffsetVec + Cross1Dir),
                            transform.position + transform.TransformVector(capCol.center - CapEndOffsetVec + Cross1Dir));
            Gizmos.DrawLine(transform.position + transform.TransformVector(capCol.center + CapEndOffsetVec - Cross1Dir),
                            transform.position + transform.TransformVector(capCol.center - CapEndOffsetVec - Cross1Dir));

            Gizmos.DrawLine(transform.position + transform.TransformVector(capCol.center + CapEndOffsetVec + Cross2Dir),
                            transform.position + transform.TransformVector(capCol.center - CapEndOffsetVec + Cross2Dir));
            Gizmos.DrawLine(transform.position + transform.TransformVector(capCol.center + CapEndOffsetVec - Cross2Dir),
                            transform.position + transform.TransformVector(capCol.center - CapEndOffsetVec - Cross2Dir));
        }

        boxCol = col as BoxCollider;
        if (boxCol != null) {
            Gizmos.DrawCube(transform.position + transform.TransformVector(boxCol.center),
                            boxCol.size);
        }

        mesCol = col as MeshCollider;
        if (mesCol != null) {
            // The shared mesh is drawn at the object's own position, rotation and local scale.
            Gizmos.DrawMesh(mesCol.sharedMesh,
                            transform.position,
                            transform.rotation,
                            transform.localScale);
        }
    }
}
