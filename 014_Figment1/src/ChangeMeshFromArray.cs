/*
 * Replaces a MeshFilter's mesh with the entry of meshes at index selGridInt, logging an error when
 * the filter or that entry is missing.
 */
using UnityEngine;

public sealed class ChangeMeshFromArray : MonoBehaviour {
    public MeshFilter meshFilter;
    public Mesh[] meshes;

    [HideInInspector]
    public int selGridInt;

    public void SetMesh() {
        if (meshFilter != null) {
            // selGridInt must lie within the bounds of the meshes array.
            if (meshes[selGridInt] != null)
            {
                meshFilter.mesh = meshes[selGridInt];
            }
            else
            {
                Debug.LogError("No mesh assigned at [" + selGridInt + "] in mesh array.");
            }
        } else {
            Debug.LogError("No MeshFilter assigned.");
        }
    }
}
