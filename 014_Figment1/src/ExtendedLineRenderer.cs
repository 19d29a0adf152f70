/*
 * Builds a ribbon mesh along a polyline and assigns it to the MeshFilter. For each point,
 * CreateLine picks an orientation, facing along the line and averaged at inner corners.
 * BuildSegment then adds two vertices offset across that orientation and joins them to the
 * previous pair with two triangles. Width tapers from width toward width × widthEndMultiplier, and
 * v supplies one U coordinate per point.
 */
using UnityEngine;

[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public sealed class ExtendedLineRenderer : MonoBehaviour
{
    public float offsetY;
    public float width = 1f;
    public float widthEndMultiplier = 1;
    public bool useLookRotation = true;
    public bool useExtraRotation = false;
    public float uvXMultiplier = 1;
    public float uvXOffset = 0;
    public bool flipUV;
    public float rotate;

    public void CreateLine(Vector3[] points, float[] v)
    {
        // With fewer than two points nothing is built and the current mesh is left in place.
        if (points.Length > 1)
        {
            var mesh = new Mesh();
            var meshFilter = GetComponent<MeshFilter>();
            var builder = new MeshBuilder();
            // Direction from the last point back to the first; it serves as the axis for the
            // optional extra rotation.
            Vector3 finalDir = points[0] - points[points.Length - 1];
            for (var i = 0; i <= points.Length - 1; i++)
            {
                Quaternion rotation = Quaternion.identity;
                if (useLookRotation)
                {
                    if (i == 0)
                    {
                        rotation = Quaternion.LookRotation(points[i + 1] - points[i]);
                    }
                    else if (i < points.Length - 1)
                    {
                        var forward = points[i + 1] - points[i];
                        var previous = points[i] - points[i - 1];
                        // Adding the incoming and outgoing directions points along the bisector of
                        // the corner, so the ribbon doesn't pinch at joints.
                        rotation = Quaternion.LookRotation(forward + previous);
                    }
                    else
                    {
                        rotation = Quaternion.LookRotation(points[i] - points[i - 1]);
                    }
                }

                if(useExtraRotation)
                    rotation *= Quaternion.AngleAxis(rotate, finalDir);

                // The taper fraction is i / points.Length, so the last point reaches only (n-1)/n
                // of the multiplier. With 4 points and a multiplier of 0, widths are 1, 0.75, 0.5
                // and 0.25 times width. v needs at least as many entries as points.
                BuildSegment(builder, points[i], width * Mathf.Lerp(1, widthEndMultiplier, (float)i / points.Length), v[i], i > 0, rotation);
            }
            mesh = builder.CreateMesh();
            mesh.name = "ExtendedLineMesh";
            meshFilter.sharedMesh = mesh;
        }
    }

    private void BuildSegment(MeshBuilder meshBuilder, Vector3 center, float width, float v, bool buildTriangles, Quaternion rotation)
    {
        var left = Vector3.zero;
        var right = Vector3.zero;

        // Vertices end up at center ± width along the rotated up axis, shifted by offsetY. The
        // ribbon is therefore 2 × width thick and centred offsetY away from the point.
        left.y = width;
        right.y = offsetY;

        // Only the object's position is subtracted; its rotation and scale are not undone.
        center -= transform.position;

        left = rotation * left;
        right = rotation * right;
        
        meshBuilder.Vertices.Add(center + left + right);
        meshBuilder.Vertices.Add(center - left + right);
        meshBuilder.Normals.Add(center);
        meshBuilder.Normals.Add(center);
        meshBuilder.UVs.Add(new Vector2(v * uvXMultiplier + uvXOffset, flipUV ? 1 : 0));
        meshBuilder.UVs.Add(new Vector2(v * uvXMultiplier + uvXOffset, flipUV ? 0 : 1));

        if (buildTriangles)
        {
            // The two new vertices sit at Count-2 and Count-1 and the previous pair at Count-4 and
            // Count-3. For the second point, that gives triangles (3,1,2) and (1,0,2).
            var nextPointTopIndex = meshBuilder.Vertices.Count - 1;
            var vertecesPerX = 2;

            int currentPointTop = nextPointTopIndex;
            int currentPointBot = nextPointTopIndex - 1;
            int previousPointTop = nextPointTopIndex - vertecesPerX;
            int previousPointBot = nextPointTopIndex - vertecesPerX - 1;

            meshBuilder.AddTriangle(currentPointTop, previousPointTop, currentPointBot);            
            meshBuilder.AddTriangle(previousPointTop, previousPointBot, currentPointBot);
        }
    }
}
