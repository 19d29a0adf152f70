/*
 * Builds new meshes that keep only some triangles of a source mesh. Each source triangle is first
 * wrapped with world positions, viewport positions and precomputed barycentric terms, and
 * triangles that collapse on screen are dropped. ToSurfaceMesh keeps triangles whose face normal
 * is close enough to Vector3Utility.up. ToCutMesh keeps camera-facing triangles that are
 * front-most at some cell centre of a power-of-two viewport grid, or with reversed keeps every
 * other triangle. That visibility search splits the grid into one region per worker thread, halves
 * each region recursively down to single cells, and merges the per-thread results. Both methods
 * then compact the kept vertices into new arrays and use each vertex's viewport position as its
 * UV.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Linq;
using System.Text;
using ZaldeLix.Utility;
using UnityEngine;

public sealed class MeshCulling
{
    private const int TRIANGLE = 3;

    private float resolutionXFactor;
    private float resolutionYFactor;

    private int resolutionX, resolutionY;

    /// <summary>
    /// Each resolution is rounded up to a power of two, e.g. 1000 becomes 1024, so repeated halving
    /// in Split always gives whole cell sizes down to 1.
    /// </summary>
    public MeshCulling(int resolutionX, int resolutionY)
    {
        this.resolutionX = Mathf.IsPowerOfTwo(resolutionX)
            ? resolutionX
            : Mathf.NextPowerOfTwo(resolutionX);

        this.resolutionY = Mathf.IsPowerOfTwo(resolutionY)
            ? resolutionY
            : Mathf.NextPowerOfTwo(resolutionY);

        // The factors turn cell coordinates into viewport fractions: with resolutionX 1024, cell x
        // 512 maps to 0.5.
        resolutionXFactor = 1.0f / this.resolutionX;
        resolutionYFactor = 1.0f / this.resolutionY;
    }

    /// <summary>
    /// Keeps triangles whose geometric face normal has a dot product of at least minimumDot with
    /// Vector3Utility.up; a normal equal to that unit vector gives 1, a perpendicular one gives 0,
    /// so minimumDot 0 keeps every face not tilted away.
    /// </summary>
    public Mesh ToSurfaceMesh(Mesh mesh, Matrix4x4 localToWorld, Camera camera, float minimumDot)
    {
        StringBuilder debugMessage = new StringBuilder();
        DateTime start;

        // Unity's Mesh array properties return a fresh copy on each access, so the arrays are read
        // once here rather than inside the loops.
        Vector3[] vertices = mesh.vertices;
        Vector3[] normals = mesh.normals;
        Color[] colors = mesh.colors;
        int[] triangles = mesh.triangles;

        // 1. Wrap all the triangles in an object with additional information.

        start = DateTime.Now;
        Triangle[] allTriangles = GetTriangles(vertices, normals, triangles, localToWorld, camera)
            .ToArray();
        debugMessage.AppendLine($"Wrapped Triangles ({(DateTime.Now - start).TotalSeconds}s)");

        // 2. Altering the mesh: Only keeping the clear triangles

        start = DateTime.Now;
        Triangle[] clearTriangles = GetSurfaceTriangles(allTriangles, minimumDot).ToArray();
        debugMessage.AppendLine($"Found Up-Facing Triangles ({(DateTime.Now - start).TotalSeconds}s)");

        // 3. Setup new mesh.

        start = DateTime.Now;

        // Maps an original vertex index to its compact index in first-seen order: triangles
        // (5,9,2) then (9,2,7) give 5→0, 9→1, 2→2, 7→3, so shared vertices are copied only once.
        Dictionary<int, int>  oldToNewVertexMap = new Dictionary<int, int>();

        List<Vector3> newVertices = new List<Vector3>();
        // Tangents are indexed by the original vertex, so the source mesh needs one tangent per
        // vertex.
        Vector4[] meshTangents = mesh.tangents;

        List<Vector3> newNormals = new List<Vector3>();
        List<Vector4> newTangents = new List<Vector4>();
        List<Vector2> uv = new List<Vector2>();

        List<Color> newColors = new List<Color>();

        // 3.1. Add all vertices of the clear triangles to the mesh
        //      unless they already been added.

        foreach (Triangle triangle in clearTriangles)
        {
            int[] triangleIndices = triangle.GetVertices().ToArray();

            for (int i = 0; i < TRIANGLE; ++i)
            {
                if (!oldToNewVertexMap.ContainsKey(triangleIndices[i]))
                {
                    Vector3 position = vertices[triangleIndices[i]];

                    // The map's count before adding equals the new vertex's position in
                    // newVertices, which keeps the map and the lists in step.
                    oldToNewVertexMap.Add(triangleIndices[i], oldToNewVertexMap.Count);
                    newVertices.Add(position);
                    newNormals.Add(normals[triangleIndices[i]]);

                    // With no vertex colours in the source mesh, newColors stays empty and the new
                    // mesh also has none.
                    if (colors.Length > 0)
                    {
                        newColors.Add(colors[triangleIndices[i]]);
                    }

                    // Mesh vertices are in local space, so the point is moved to world space with
                    // w = 1 before projection; a vertex at the centre of the view ends up with UV
                    // (0.5, 0.5).
                    var p = new Vector4(position.x, position.y, position.z, 1F);

                    Vector3 v = camera.WorldToViewportPoint(localToWorld * p);
                    var t = new Vector2(v.x, v.y);

                    uv.Add(t);

                    newTangents.Add(meshTangents[triangleIndices[i]]);
                }
            }
        }

        debugMessage.AppendLine($"Setup Mesh ({(DateTime.Now - start).TotalSeconds}s)");

        // Construct a new mesh from the data.
        // ReSharper disable once UseObjectOrCollectionInitializer
        Mesh finalMesh = new Mesh();
        finalMesh.vertices = newVertices.ToArray();
        finalMesh.normals = newNormals.ToArray();
        finalMesh.tangents = newTangents.ToArray();
        finalMesh.colors = newColors.ToArray();
        finalMesh.uv = uv.ToArray();
        // Triangles are assigned after the vertex arrays because Unity checks triangle indices
        // against the mesh's current vertex count.
        finalMesh.triangles = GetTriangles(clearTriangles, oldToNewVertexMap).ToArray();

        debugMessage.AppendLine($"Original Triangles: {allTriangles.Length}");
        debugMessage.AppendLine($"Facing Triangles: {clearTriangles.Length}");

        return finalMesh;
    }

    /// <summary>
    /// Runs wrap, facing filter, visibility search and selection in that order; with reversed false
    /// only visible triangles survive, while with reversed true every wrapped triangle except the
    /// visible ones is kept, back-facing ones included.
    /// </summary>
    public Mesh ToCutMesh(Mesh mesh, Matrix4x4 localToWorld, Camera camera, bool reversed)
    {
        StringBuilder debugMessage = new StringBuilder();
        DateTime start;

        Vector3[] vertices = mesh.vertices;
        Vector3[] normals = mesh.normals;
        Color[] colors = mesh.colors;
        int[] triangles = mesh.triangles;

        // 1. Wrap all the triangles in an object with additional information.

        start = DateTime.Now;
        Triangle[] allTriangles = GetTriangles(vertices, normals, triangles, localToWorld, camera)
            .ToArray();

        debugMessage.AppendLine($"Wrapped Triangles ({(DateTime.Now - start).TotalSeconds}s)");

        // 2. Find triangles that are facing the camera.

        start = DateTime.Now;
        Triangle[] facingTriangles = GetFacingTriangles(allTriangles, camera.transform.forward)
            .ToArray();
        debugMessage.AppendLine($"Found Facing Triangles ({(DateTime.Now - start).TotalSeconds}s)");

        // 3. Altering the mesh: Only keeping the clear triangles

        start = DateTime.Now;
        // ReSharper disable once SuggestVarOrType_SimpleTypes
        var clearTriangles = GetClearTriangles(facingTriangles);
        debugMessage.AppendLine($"Found Visible Triangles ({(DateTime.Now - start).TotalSeconds}s)");

        // 4. Remove the visible triangles of the original triangles to get
        //    the cut mesh.

        start = DateTime.Now;

        HashSet<Triangle> trianglesToKeep;

        // Removal works by reference: Triangle does not override Equals or GetHashCode, and the
        // visible set holds the same instances taken from allTriangles.
        if (reversed)
        {
            trianglesToKeep = new HashSet<Triangle>(allTriangles);
            foreach (Triangle triangle in clearTriangles)
            {
                trianglesToKeep.Remove(triangle);
            }
        }
        else
        {
            // The visibility set is used directly as the set of triangles to keep, without a copy.
            trianglesToKeep = clearTriangles;
        }

        debugMessage.AppendLine($"Handled Reversing ({(DateTime.Now - start).TotalSeconds}s)");

        // 5. Setup new mesh.

        start = DateTime.Now;

        Dictionary<int, int> oldToNewVertexMap = new Dictionary<int, int>();

        List<Vector3> newVertices = new List<Vector3>();

        Vector4[] meshTangents = mesh.tangents;

        List<Vector3> newNormals = new List<Vector3>();
        List<Vector4> newTangents = new List<Vector4>();
        List<Vector2> uv = new List<Vector2>();

        List<Color> newColors = new List<Color>();

        // 5.1. Add all vertices of the clear triangles to the mesh
        //      unless they already been added.

        foreach (Triangle triangle in trianglesToKeep)
        {
            int[] triangleIndices = triangle.GetVertices().ToArray();

            for (int i = 0; i < TRIANGLE; ++i)
            {
                if (!oldToNewVertexMap.ContainsKey(triangleIndices[i]))
                {
                    Vector3 position = vertices[triangleIndices[i]];

                    oldToNewVertexMap.Add(triangleIndices[i], oldToNewVertexMap.Count);
                    newVertices.Add(position);

                    newNormals.Add(normals[triangleIndices[i]]);

                    if (colors.Length > 0)
                    {
                        newColors.Add(colors[triangleIndices[i]]);
                    }

                    var p = new Vector4(position.x, position.y, position.z, 1F);

                    Vector3 v = camera.WorldToViewportPoint(localToWorld * p);
                    var t = new Vector2(v.x, v.y);

                    uv.Add(t);

                    newTangents.Add(meshTangents[triangleIndices[i]]);
                }
            }
        }


        debugMessage.AppendLine($"Setup Mesh ({(DateTime.Now - start).TotalSeconds}s)");

        // Construct a new mesh from the data.
        // ReSharper disable once UseObjectOrCollectionInitializer
        Mesh finalMesh = new Mesh();
        finalMesh.vertices = newVertices.ToArray();
        finalMesh.normals = newNormals.ToArray();
        finalMesh.tangents = newTangents.ToArray();
        finalMesh.colors = newColors.ToArray();
        finalMesh.uv = uv.ToArray();
        finalMesh.triangles = GetTriangles(trianglesToKeep, oldToNewVertexMap).ToArray();

        debugMessage.AppendLine($"Original Triangles: {allTriangles.Length}");
        debugMessage.AppendLine($"Facing Triangles: {facingTriangles.Length}");
        debugMessage.AppendLine($"Visible Triangles: {clearTriangles.Count}");

        return finalMesh;
    }

    /// <summary>
    /// Flattens triangles into new index triples through the map; every vertex of a kept triangle
    /// was added to the map beforehand, so each lookup finds its key.
    /// </summary>
    private static IEnumerable<int> GetTriangles(IEnumerable<Triangle> triangles, Dictionary<int, int> oldToNewVertexMap)
    {
        foreach (Triangle triangle in triangles)
        {
            foreach (int index in triangle.GetVertices())
            {
                yield return oldToNewVertexMap[index];
            }
        }
    }

    /// <summary>
    /// A triangle counts as facing when any of its three world vertex normals points against the
    /// view direction, e.g. normal (0,0,-1) with forward (0,0,1) gives -1.
    /// </summary>
    private IEnumerable<Triangle> GetFacingTriangles(IEnumerable<Triangle> triangles, Vector3 viewDirection)
    {
        foreach (Triangle triangle in triangles)
        {
            foreach (Vector3 normal in triangle.GetNormals())
            {
                if (Vector3.Dot(normal, viewDirection) < 0.0F)
                {
                    // The break stops a triangle being yielded once per qualifying normal.
                    yield return triangle;
                    break;
                }
            }
        }
    }

    private IEnumerable<Triangle> GetSurfaceTriangles(IEnumerable<Triangle> triangles, float minimumDot)
    {
        foreach (Triangle triangle in triangles)
        {
            // Uses the face normal from world positions, not the interpolated vertex normals that
            // the facing test uses.
            if (Vector3.Dot(triangle.GetNormal(), Vector3Utility.up) >= minimumDot)
            {
                yield return triangle;
            }
        }
    }

    /// <summary>
    /// Returns every triangle that is front-most at the centre of at least one grid cell, searching
    /// the grid with one thread per region.
    /// </summary>
    private HashSet<Triangle> GetClearTriangles(IEnumerable<Triangle> triangles)
    {
        // One region per thread, rounded down to a power of two: 6 processors give floor(log2 6) =
        // 2 levels and 4 regions, 8 give 3 levels and 8 regions, 1 gives a single region.
        int levels = Mathf.FloorToInt(Mathf.Log(SystemInfo.processorCount, 2F));
        int count = Mathf.RoundToInt(Mathf.Pow(2, levels));

        // A 1024x512 grid with 2 levels first splits into two 512x512 halves, and each half then
        // into two 256x512 regions, giving four.
        var parameters = Split(
            new GetVisibleTriangleParameters(triangles, 0, 0, resolutionX, resolutionY),
            triangles,
            levels).ToArray();

        HashSet<Triangle>[] results = new HashSet<Triangle>[count];
        // The semaphore starts at zero and each worker releases it once, so waiting count times
        // blocks until every region is done.
        Semaphore semaphore = new Semaphore(0, count);

        for (int i = 0; i < count; ++i)
        {
            // Each thread writes to its own set; a triangle visible in several regions is merged
            // once by the union below.
            HashSet<Triangle> visibleTriangles = new HashSet<Triangle>();
            results[i] = visibleTriangles;

            StartUpdateVisibleTrianglesAsync(parameters[i], visibleTriangles, semaphore);
        }

        for (int i = 0; i < count; ++i)
        {
            semaphore.WaitOne();
        }

        HashSet<Triangle> all = new HashSet<Triangle>();
        foreach (HashSet<Triangle> result in results)
        {
            foreach (Triangle triangle in result)
            {
                all.Add(triangle);
            }
        }
        return all;
    }

    /// <summary>
    /// A rectangle of the grid in cell units, with origin x, y and size width, height, together
    /// with the triangles still to be tested against it.
    /// </summary>
    private struct GetVisibleTriangleParameters
    {
        public IEnumerable<Triangle> triangles;
        public int x;
        public int y;
        public int width;
        public int height;

        public GetVisibleTriangleParameters(
            IEnumerable<Triangle> triangles,
            int x,
            int y,
            int width,
            int height)
        {
            this.triangles = triangles;
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        /// <summary>
        /// Halves the rectangle along its longer side, preferring width on a tie, and yields
        /// nothing for a 1x1 cell; 4x2 at (0,0) gives (0,0,2,2) and (2,0,2,2), and 1x2 gives two
        /// 1x1 cells. The given triangles become the children's candidates.
        /// </summary>
        public IEnumerable<GetVisibleTriangleParameters> Split(IEnumerable<Triangle> triangles)
        {
            GetVisibleTriangleParameters parameters;

            if (width < 2 && height < 2)
            {
                yield break;
            }

            if (width >= height)
            {
                int newWidth = width / 2;

                parameters = new GetVisibleTriangleParameters(triangles, x, y, newWidth, height);
                yield return parameters;

                parameters = new GetVisibleTriangleParameters(triangles, x + newWidth, y, newWidth, height);
                yield return parameters;
            }
            else
            {
                int newHeight = height / 2;

                parameters = new GetVisibleTriangleParameters(triangles, x, y, width, newHeight);
                yield return parameters;

                parameters = new GetVisibleTriangleParameters(triangles, x, y + newHeight, width, newHeight);
                yield return parameters;
            }
        }
    }

    /// <summary>
    /// Applies the struct's Split recursively times levels deep and yields only the leaves, depth
    /// first; with times 0 the rectangle itself is returned.
    /// </summary>
    private static IEnumerable<GetVisibleTriangleParameters> Split(GetVisibleTriangleParameters parameters, IEnumerable<Triangle> triangles, int times)
    {
        if (times > 0)
        {
            --times;
            foreach (GetVisibleTriangleParameters splitParameters in parameters.Split(triangles))
            {
                foreach (GetVisibleTriangleParameters getVisibleTriangleParameters in Split(splitParameters, triangles, times))
                {
                    yield return getVisibleTriangleParameters;
                }
            }
        }
        else
        {
            yield return parameters;
        }
    }

    /// <summary>
    /// The semaphore is released only after the search for this region returns.
    /// </summary>
    private void StartUpdateVisibleTrianglesAsync(GetVisibleTriangleParameters parameters, HashSet<Triangle> visibleTriangles, Semaphore semaphore)
    {
        new Thread(() =>
        {
            UpdateVisibleTriangles(parameters, visibleTriangles);
            semaphore.Release();
        }).Start();
    }

    /// <summary>
    /// Recursive quadtree-like search: a region is dropped when no triangle overlaps it or when
    /// every overlapping triangle is already in the set, since it could then add nothing new;
    /// otherwise it is halved with only the overlapping triangles as candidates, down to single
    /// cells.
    /// </summary>
    private void UpdateVisibleTriangles(GetVisibleTriangleParameters parameters, HashSet<Triangle> visibleTriangles)
    {
        // Converts the cell rectangle to viewport units: at resolution 1024, x 512 and width 256
        // become xMin 0.5 and width 0.25.
        Rect bounds = new Rect(parameters.x * resolutionXFactor, parameters.y * resolutionYFactor, parameters.width * resolutionXFactor, parameters.height * resolutionYFactor);

        LinkedList<Triangle> intersectingTriangles = new LinkedList<Triangle>();
        bool anyNotYetVisible = false;
        foreach (Triangle triangle in parameters.triangles)
        {
            if (triangle.InterSectsWith(bounds))
            {
                intersectingTriangles.AddLast(triangle);
                if (!visibleTriangles.Contains(triangle))
                {
                    anyNotYetVisible = true;
                }
            }
        }

        if (anyNotYetVisible && intersectingTriangles.Count > 0)
        {
            if (parameters.width == 1 && parameters.height == 1)
            {
                // A 1x1 cell is sampled at its centre, e.g. cell (3,5) at 1024x1024 gives
                // (3.5/1024, 5.5/1024).
                Triangle frontTriangle = GetFrontTriangle(intersectingTriangles, bounds.center);

                if (frontTriangle != null)
                {
                    visibleTriangles.Add(frontTriangle);
                }
            }
            else
            {
                foreach (GetVisibleTriangleParameters getVisibleTriangleParameters in parameters.Split(intersectingTriangles))
                {
                    UpdateVisibleTriangles(getVisibleTriangleParameters, visibleTriangles);
                }
            }
        }
    }

    /// <summary>
    /// Picks the triangle with the smallest interpolated viewport depth among those that contain
    /// the point; returns null when none does, which happens when triangles touch the cell but miss
    /// its centre.
    /// </summary>
    private static Triangle GetFrontTriangle(IEnumerable<Triangle> triangles, Vector2 point)
    {
        float minDepth = float.PositiveInfinity;
        Triangle frontTriangle = null;

        foreach (Triangle triangle in triangles)
        {
            if (triangle.Contains(point))
            {
                float depth = triangle.GetDepth(point);
                if (depth < minDepth)
                {
                    minDepth = depth;
                    frontTriangle = triangle;
                }
            }
        }

        return frontTriangle;
    }

    /// <summary>
    /// Reads the index buffer in triples; a length that is not a multiple of 3 drops the leftover,
    /// e.g. 7 indices give 2 triangles. Positions are moved to world space as points and normals
    /// with MultiplyVector, which ignores translation.
    /// </summary>
    private static IEnumerable<Triangle> GetTriangles(
        Vector3[] meshVertices,
        Vector3[] meshNormals,
        int[] meshTriangles,
        Matrix4x4 localToWorld,
        Camera camera)
    {
        for (int i = 0, triangleCount = meshTriangles.Length / TRIANGLE; i < triangleCount; ++i)
        {
            int index = i * TRIANGLE;

            int vertexA = meshTriangles[index];
            int vertexB = meshTriangles[index + 1];
            int vertexC = meshTriangles[index + 2];

            Triangle triangle = new Triangle(
                vertexA,
                vertexB,
                vertexC,
                Mul(localToWorld, meshVertices[vertexA]),
                Mul(localToWorld, meshVertices[vertexB]),
                Mul(localToWorld, meshVertices[vertexC]),
                localToWorld.MultiplyVector(meshNormals[vertexA]),
                localToWorld.MultiplyVector(meshNormals[vertexB]),
                localToWorld.MultiplyVector(meshNormals[vertexC]),
                camera);

            // Triangles whose viewport projection has zero area are skipped, so later barycentric
            // maths never divides by zero.
            if (triangle.IsValid)
            {
                yield return triangle;
            }
        }
    }

    /// <summary>
    /// With w = 1 the matrix's translation is applied, and the Vector4 result is narrowed back to a
    /// Vector3 on return.
    /// </summary>
    private static Vector3 Mul(Matrix4x4 matrix, Vector3 vector)
    {
        var v = new Vector4(vector.x, vector.y, vector.z, 1F);

        return matrix * v;
    }

    /// <summary>
    /// Only logs on failure and never throws, so the caller carries on.
    /// </summary>
    private static void Assert(bool condition)
    {
        if (!condition)
        {
            Log.ErrorNoContext("Assert Failed");
        }
    }

    /// <summary>
    /// Wraps one source triangle with its original vertex indices, world positions, viewport
    /// positions, world normals, viewport bounding box and precomputed barycentric terms.
    /// </summary>
    private class Triangle
    {
        public bool IsValid { get; private set; }

        private Rect bounds;

        private int vertexA, vertexB, vertexC;
        private Vector3 a, b, c;

        /// <summary>
        /// Viewport positions: x and y are fractions of the view, z is the distance from the camera
        /// in world units, which GetDepth interpolates.
        /// </summary>
        private Vector3 aS, bS, cS;

        private Vector3 normalA, normalB, normalC;

        public Triangle(
            int vertexA, int vertexB, int vertexC,
            Vector3 a, Vector3 b, Vector3 c,
            Vector3 normalA, Vector3 normalB, Vector3 normalC,
            Camera camera)
        {
            this.vertexA = vertexA;
            this.vertexB = vertexB;
            this.vertexC = vertexC;
            this.a = a;
            this.b = b;
            this.c = c;
            this.normalA = normalA;
            this.normalB = normalB;
            this.normalC = normalC;


            // Viewport coordinates must be computed first, because the bounding box and
            // barycentric terms both read aS, bS and cS.
            CalculateScreenCoordinates(camera);
            CalculateBoundingBox();
            CalculateBaryCentricValues();
        }

        private void CalculateScreenCoordinates(Camera camera)
        {
            aS = camera.WorldToViewportPoint(a);
            bS = camera.WorldToViewportPoint(b);
            cS = camera.WorldToViewportPoint(c);
        }

        /// <summary>
        /// Triangle edges from aS in viewport space, reused by every Contains and BaryCentric call.
        /// </summary>
        private Vector2 v0, v1;

        private float d00, d01, d11, denominator;

        /// <summary>
        /// Precomputes the dot-product form of barycentric coordinates; the denominator is zero
        /// when the screen edges are collinear, e.g. aS (0,0), bS (1,1), cS (2,2) give d00 2, d01
        /// 4, d11 8 and 2·8 − 4·4 = 0, marking the triangle invalid.
        /// </summary>
        private void CalculateBaryCentricValues()
        {
            v0 = Subtract(bS, aS);
            v1 = Subtract(cS, aS);

            d00 = Vector2.Dot(v0, v0);
            d01 = Vector2.Dot(v0, v1);
            d11 = Vector2.Dot(v1, v1);
            denominator = d00 * d11 - d01 * d01;

            IsValid = denominator != 0.0F;
        }

        /// <summary>
        /// The Vector2 parameters truncate Vector3 arguments to x and y, so depth is left out of
        /// these edge vectors.
        /// </summary>
        private static Vector2 Subtract(Vector2 a, Vector2 b)
        {
            return a - b;
        }

        private void CalculateBoundingBox()
        {
            // Starting from infinities lets the first vertex set both corners.
            Vector2 min = new Vector2(float.PositiveInfinity, float.PositiveInfinity);
            Vector2 max = new Vector2(float.NegativeInfinity, float.NegativeInfinity);

            min = MinValues(min, aS);
            min = MinValues(min, bS);
            min = MinValues(min, cS);

            max = MaxValues(max, aS);
            max = MaxValues(max, bS);
            max = MaxValues(max, cS);

            bounds = new Rect(min.x, min.y, max.x - min.x, max.y - min.y);
        }

        private static Vector2 MinValues(Vector2 a, Vector3 b)
        {
            return new Vector2(Mathf.Min(a.x, b.x), Mathf.Min(a.y, b.y));
        }

        private static Vector2 MaxValues(Vector2 a, Vector3 b)
        {
            return new Vector2(Mathf.Max(a.x, b.x), Mathf.Max(a.y, b.y));
        }

        /// <summary>
        /// Returns the weights (u, v, w) of aS, bS and cS for a point; p equal to aS gives (1, 0,
        /// 0).
        /// </summary>
        private Vector3 BaryCentric(Vector2 p)
        {
            Vector2 v2 = Subtract(p, aS);
            float dot20 = Vector2.Dot(v2, v0);
            float dot21 = Vector2.Dot(v2, v1);

            float v = (d11 * dot20 - d01 * dot21) / denominator;
            float w = (d00 * dot21 - d01 * dot20) / denominator;
            float u = 1.0F - v - w;

            Assert(!float.IsNaN(v) && !float.IsNaN(w));

            return new Vector3(u, v, w);
        }

        /// <summary>
        /// Same maths as BaryCentric with early exits; edges are inclusive. For screen triangle
        /// (0,0), (1,0), (0,1) and point (0.25, 0.25): denominator 1, v 0.25, w 0.25, u 0.5, so it
        /// is inside.
        /// </summary>
        public bool Contains(Vector2 point)
        {
            Vector2 v2 = Subtract(point, aS);

            float dot20 = Vector2.Dot(v2, v0);
            float dot21 = Vector2.Dot(v2, v1);

            float v = (d11 * dot20 - d01 * dot21) / denominator;
            if (v < 0.0F || v > 1.0F)
            {
                return false;
            }

            float w = (d00 * dot21 - d01 * dot20) / denominator;
            if (w < 0.0F || w > 1.0F)
            {
                return false;
            }

            float u = 1.0F - v - w;
            return u >= 0.0F && u <= 1.0F;
        }

        /// <summary>
        /// Blends the three viewport depths with the barycentric weights; a negative result only
        /// logs through Assert.
        /// </summary>
        public float GetDepth(Vector2 point)
        {
            Vector3 baryCentric = BaryCentric(point);

            float depth = aS.z * baryCentric.x
                        + bS.z * baryCentric.y
                        + cS.z * baryCentric.z;

            Assert(depth >= 0.0F);
            return depth;
        }

        private bool IsOutOfBounds(Vector3 baryCentric)
        {
            return baryCentric.x < 0.0F
                || baryCentric.x > 1.0F
                || baryCentric.y < 0.0F
                || baryCentric.y > 1.0F
                || baryCentric.z < 0.0F
                || baryCentric.z > 1.0F;
        }

        /// <summary>
        /// The cheap bounding-box test runs first; the exact test then accepts a rectangle corner
        /// inside the triangle or a triangle edge crossing the rectangle.
        /// </summary>
        public bool InterSectsWith(Rect rect)
        {
            return BoundingBoxIntersectsWith(rect)
                && TriangleIntersectsWith(rect);
        }

        private bool TriangleIntersectsWith(Rect rectangle)
        {
            return InterSectsWithPoints(rectangle) || InterSectsWithLines(rectangle);
        }

        private bool InterSectsWithPoints(Rect rect)
        {
            return Contains(new Vector2(rect.xMin, rect.yMin))
                || Contains(new Vector2(rect.xMin, rect.yMax))
                || Contains(new Vector2(rect.xMax, rect.yMin))
                || Contains(new Vector2(rect.xMax, rect.yMax));
        }

        private bool InterSectsWithLines(Rect rectangle)
        {
            return LineRectangleIntersect(
                       aS,
                       bS,
                       rectangle)
                || LineRectangleIntersect(
                       bS,
                       cS,
                       rectangle)
                || LineRectangleIntersect(
                       cS,
                       aS,
                       rectangle);
        }
        
        /// <summary>
        /// Treats the edge as the line y = kx + n and takes its y range across the rectangle's x
        /// span, here in maxY (lower) and minY (upper). That range is clipped to the edge's own y
        /// range in m and p, and the edge counts if the result is non-empty and overlaps the
        /// rectangle's y range. Example: edge (0,0)-(1,1), rectangle 0.4–0.6 on both axes gives m
        /// 0.4, p 0.6, so true.
        /// </summary>
        private bool LineRectangleIntersect(Vector2 a, Vector2 b, Rect rectangle)
        {
            float maxY, minY, intersectionMaxY, intersectionMinY;
            
            float k = (b.y - a.y) / (b.x - a.x);
            
            float n = a.y - k * a.x;

            if (k > 0)
            {
                maxY = k * rectangle.xMin + n;
                minY = k * rectangle.xMax + n;
            }
            else
            {
                maxY = k * rectangle.xMax + n;
                minY = k * rectangle.xMin + n;
            }
            
            if (a.y < b.y)
            {
                intersectionMaxY = a.y;
                intersectionMinY = b.y;
            }
            else
            {
                intersectionMaxY = b.y;
                intersectionMinY = a.y;
            }

            float m = maxY > intersectionMaxY ? maxY : intersectionMaxY;
            float p = minY < intersectionMinY ? minY : intersectionMinY;

            return m < p && !(p < rectangle.yMin || m > rectangle.yMax);
        }


        /// <summary>
        /// Strict comparisons mean boxes that only touch along an edge do not count as overlapping.
        /// </summary>
        public bool BoundingBoxIntersectsWith(Rect rectangle)
        {
            return bounds.xMin < rectangle.xMax
                && bounds.xMax > rectangle.xMin
                && bounds.yMin < rectangle.yMax
                && bounds.yMax > rectangle.yMin;
        }

        /// <summary>
        /// Yields the source indices in the original winding order, which the rebuilt triangles
        /// keep.
        /// </summary>
        public IEnumerable<int> GetVertices()
        {
            yield return vertexA;
            yield return vertexB;
            yield return vertexC;
        }

        public IEnumerable<Vector3> GetNormals()
        {
            yield return normalA;
            yield return normalB;
            yield return normalC;
        }

        /// <summary>
        /// Cross of (a−b) and (a−c) equals cross of (b−a) and (c−a), since both signs flip. For a
        /// near-zero cross product, Vector3.Normalize gives the zero vector, whose dot product with
        /// any direction is 0.
        /// </summary>
        public Vector3 GetNormal()
        {
            Vector3 v1 = a - b;
            Vector3 v2 = a - c;

            Vector3 normal = Vector3.Cross(v1, v2);
            normal.Normalize();

            return normal;
        }


        public override string ToString()
        {
            return $"{a}";
        }
    }
}
