/*
 * Keeps a LineRenderer's vertices on a list of transforms. Start finds the renderer, sizes it to
 * the transform count and fills the positions; Update then copies the current transform positions
 * every frame. Optionally, the summed path length times lengthPropertyMultiplier is written once
 * into a material property through a property block.
 */
using UnityEngine;


/// <summary>
/// for use with animation pointing
/// </summary>
public sealed class LineRendererPointTransforms : MonoBehaviour {
    public LineRenderer lineRenderer;
    // Array to contain all the nodes
    public Transform[] lineRendererPoints;
    // get arc length and put into material, for scaling stuff based on length
    public bool setMaterialLengthProperty = false;
    public float lengthPropertyMultiplier = 1f;
    public string propertyName = "_PropertyName";
    
    private Vector3[] _positions;
    private MaterialPropertyBlock pBlock;

    void Start () {
        if (lineRenderer == null) {
            lineRenderer = transform.GetComponent<LineRenderer>();
        }

        if (lineRenderer == null) {
            Debug.Log("No linerenderer attached");
            // Returning here leaves _positions unallocated. Update's null check on lineRenderer
            // keeps SetPoints from running.
            return;
        }

        pBlock = new MaterialPropertyBlock();
        // Reading the existing block first keeps the renderer's other overrides when the block is
        // set back.
        lineRenderer.GetPropertyBlock(pBlock);
        
        lineRenderer.SetVertexCount(lineRendererPoints.Length);

        _positions = new Vector3[lineRendererPoints.Length];

        SetPoints();
        if (setMaterialLengthProperty) {
            // The length is computed only once, so later movement of the points does not update
            // it.
            SetMaterialLengthProperty();
        }
	}
	void Update () {
        if (lineRenderer != null) {
            SetPoints();
        }
	}

    private void SetPoints() {
        for (var i = 0; i < _positions.Length; i++) {
            _positions[i] = lineRendererPoints[i].position;
        }     
        lineRenderer.SetPositions(_positions);  
    }

    private void SetMaterialLengthProperty() {
        pBlock.SetFloat(propertyName, GetDistanceFromPointArray(lineRendererPoints) * lengthPropertyMultiplier);
        lineRenderer.SetPropertyBlock(pBlock);
    }

    private float GetDistanceFromPointArray(Transform[] points) {
        float dist = 0;
        // Sums the distances between consecutive points: points at x = 0, 3 and 7 give 3 + 4 = 7.
        // Fewer than two points give 0.
        for (int i = 0; i < (points.Length -1); i++) {
            dist += Vector3.Distance(points[i].position, points[i + 1].position);
        }
        return dist;
    }
}
