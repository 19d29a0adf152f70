/*
 * Singleton that turns the scene's baked navmesh into a graph of boundary vertices and a
 * MeshCollider used for raycasts. The instance is found or created on first access and initialized
 * at once. Initialization triangulates the navmesh and counts how many triangles use each edge.
 * Edges used once form the boundary, and their endpoints become linked NavMeshVertex objects.
 * Static queries then find the nearest boundary vertex by horizontal distance and cast rays
 * against the navmesh surface.
 */
using System;
using System.Collections.Generic;
using ZaldeLix;
using ZaldeLix.Utility;
using UnityEngine;
using UnityEngine.AI;
using ZaldeLix.LegacyManagers;

public sealed class NavMeshManager : MonoBehaviour
{
	/// <summary>
	/// Uses NavMeshEdge's order-free equality, so A-B and B-A count as the same edge.
	/// </summary>
	private class NavMeshEqualityComparer : IEqualityComparer<NavMeshEdge>
	{
		public bool Equals(NavMeshEdge x, NavMeshEdge y)
		{
			return NavMeshEdge.Equals(x, y);
		}

		public int GetHashCode(NavMeshEdge obj)
		{
			return obj.GetHashCode();
		}
	}

	private class Vector3EqualityComparer : IEqualityComparer<Vector3>
	{
		public bool Equals(Vector3 x, Vector3 y)
		{
			return x == y;
		}

		public int GetHashCode(Vector3 obj)
		{
			return obj.GetHashCode();
		}
	}

	private static NavMeshManager instance;

	private NavMeshTriangulation navMeshTriangulation;

	private NavMeshVertex[] vertices;

	private MeshCollider collider;

	public static NavMeshManager Instance
	{
		get
		{
			EnsureExistence();
			return instance;
		}
	}

	/// <summary>
	/// When EnsureExistence has already adopted this object, instance equals this and neither
	/// branch runs, which avoids a second Initialize.
	/// </summary>
	private void Start()
	{
		if (instance == null)
		{
			instance = this;
			Initialize();
		}
		else if (instance != this)
		{
			this.Warning("Multiple NavMesh Managers in scene.");
			UnityEngine.Object.Destroy(this);
		}
	}

	public static void EnsureExistence()
	{
		// Unity's overloaded null check also treats a destroyed manager as missing.
		if (!(instance != null))
		{
			NavMeshManager navMeshManager = UnityEngine.Object.FindObjectOfType<NavMeshManager>();
			if (navMeshManager == null)
			{
				GameObject managerObject = new GameObject("NavMeshManager", typeof(NavMeshManager));
				navMeshManager = managerObject.GetComponent<NavMeshManager>();
			}
			instance = navMeshManager;
			navMeshManager.Initialize();
		}
	}

	private void Initialize()
	{
		navMeshTriangulation = NavMesh.CalculateTriangulation();
		vertices = GenerateVertices(navMeshTriangulation);
		collider = GenerateCollider(navMeshTriangulation);
		base.transform.parent = ManagerRoot.SceneRoot;
	}

	private MeshCollider GenerateCollider(NavMeshTriangulation navmeshTriangulation)
	{
		Mesh mesh = new Mesh();
		mesh.SetVertices(new List<Vector3>(navmeshTriangulation.vertices));
		mesh.SetTriangles(navmeshTriangulation.indices, 0);
		mesh.RecalculateNormals();
		// Passing false keeps the mesh readable from the CPU after upload.
		mesh.UploadMeshData(markNoLongerReadable: false);
		MeshCollider meshCollider = base.gameObject.AddComponent<MeshCollider>();
		base.gameObject.layer = 16;
		meshCollider.sharedMesh = mesh;
		return meshCollider;
	}

	private static NavMeshVertex[] GenerateVertices(NavMeshTriangulation navmeshTriangulation)
	{
		Dictionary<NavMeshEdge, int> edgeCounts = new Dictionary<NavMeshEdge, int>(new NavMeshEqualityComparer());
		// Each corner i is paired with the later corners of its triangle: i%3 of 0 gives two
		// edges, 1 gives one and 2 gives none. For indices [0,1,2] this adds v0-v1, v0-v2 and
		// v1-v2, so each triangle adds all three of its edges once.
		for (int i = 0; i < navmeshTriangulation.indices.Length; i++)
		{
			Vector3 a = navmeshTriangulation.vertices[navmeshTriangulation.indices[i]];
			int remainingCorners = 2 - i % 3;
			for (int j = 0; j < remainingCorners; j++)
			{
				Vector3 b = navmeshTriangulation.vertices[navmeshTriangulation.indices[i + j + 1]];
				Add(edgeCounts, a, b);
			}
		}
		Vector3EqualityComparer comparer = new Vector3EqualityComparer();
		Dictionary<Vector3, HashSet<Vector3>> borderNeighbors = new Dictionary<Vector3, HashSet<Vector3>>(comparer);
		foreach (KeyValuePair<NavMeshEdge, int> edge in edgeCounts)
		{
			// A count of 1 means only one triangle uses the edge, so it lies on the navmesh
			// boundary; shared interior edges reach 2.
			if (edge.Value == 1)
			{
				Add(borderNeighbors, edge.Key.First, edge.Key.Second);
				Add(borderNeighbors, edge.Key.Second, edge.Key.First);
			}
		}
		Dictionary<Vector3, NavMeshVertex> vertexByPosition = new Dictionary<Vector3, NavMeshVertex>(comparer);
		// Only endpoints of boundary edges become vertices, so interior points of the navmesh
		// never appear in the graph.
		foreach (Vector3 key in borderNeighbors.Keys)
		{
			vertexByPosition.Add(key, new NavMeshVertex(key));
		}
		foreach (KeyValuePair<Vector3, HashSet<Vector3>> entry in borderNeighbors)
		{
			int index = 0;
			NavMeshVertex[] neighbors = new NavMeshVertex[entry.Value.Count];
			foreach (Vector3 neighbor in entry.Value)
			{
				neighbors[index++] = vertexByPosition[neighbor];
			}
			vertexByPosition[entry.Key].SetNeighbors(neighbors);
		}
		// Array order follows dictionary enumeration, and GetVertex indices refer to this order.
		return LinqExtensions.Enumerable.ToArray<NavMeshVertex>(vertexByPosition.Values);
	}

	private static void Add(Dictionary<NavMeshEdge, int> collection, Vector3 a, Vector3 b)
	{
		NavMeshEdge navMeshEdge = new NavMeshEdge(a, b);
		if (collection.ContainsKey(navMeshEdge))
		{
			collection[navMeshEdge]++;
		}
		else
		{
			collection.Add(navMeshEdge, 1);
		}
	}

	private static bool Add(Dictionary<Vector3, HashSet<Vector3>> collection, Vector3 key, Vector3 element)
	{
		if (!collection.TryGetValue(key, out var value))
		{
			value = new HashSet<Vector3>(new Vector3EqualityComparer());
			collection.Add(key, value);
		}
		// Returns false when the element was already in the set.
		return value.Add(element);
	}

	/// <summary>
	/// Valid indices run from 0 to VertexCount - 1.
	/// </summary>
	public static NavMeshVertex GetVertex(int index)
	{
		return Instance.vertices[index];
	}

	public static int VertexCount => Instance.vertices.Length;

	public static NavMeshVertex FindNearestVertex(Vector3 sourcePosition, float maxFlatDistance = float.PositiveInfinity, float maxHeightDistance = float.PositiveInfinity)
	{
		return Instance.FindNearestVertexInternal(sourcePosition, maxFlatDistance, maxHeightDistance);
	}

	private NavMeshVertex FindNearestVertexInternal(Vector3 sourcePosition, float maxFlatDistance, float maxHeightDistance)
	{
		// Squared distances are compared to avoid square roots. The default infinite limit stays
		// infinite, so every vertex within the height tolerance qualifies. The result is null when
		// none do, and because of the <= test a later vertex wins a tie.
		float bestDistance = maxFlatDistance * maxFlatDistance;
		NavMeshVertex result = null;
		for (int i = 0; i < vertices.Length; i++)
		{
			if (Mathf.Abs(sourcePosition.y - vertices[i].Position.y) <= maxHeightDistance)
			{
				float distance = VectorUtility.SquareDistanceXZ(vertices[i].Position, sourcePosition);
				if (distance <= bestDistance)
				{
					result = vertices[i];
					bestDistance = distance;
				}
			}
		}
		return result;
	}

	public static bool RayCast(Ray ray, out RaycastHit hitInfo, float maxDistance)
	{
		return Instance.RayCastInternal(ray, out hitInfo, maxDistance);
	}

	public static bool GetGroundedPosition(Vector3 position, out Vector3 groundedPosition)
	{
		groundedPosition = default(Vector3);
		// Casts straight down with no distance limit and reports the first navmesh hit.
		if (Instance.RayCastInternal(new Ray(position, Vector3Utility.down), out var hitInfo, float.PositiveInfinity))
		{
			groundedPosition = hitInfo.point;
			return true;
		}
		return false;
	}

	public static bool IsGroundBeneath(Vector3 position)
	{
		RaycastHit hitInfo;
		// The 0.01 lift, together with the pull-back in RayCastInternal, lets a point lying on the
		// surface still hit it.
		return Instance.RayCastInternal(new Ray(position.AddY(0.01f), Vector3Utility.down), out hitInfo, float.PositiveInfinity);
	}

	private bool RayCastInternal(Ray ray, out RaycastHit hitInfo, float maxDistance)
	{
		// Moves the start 0.25 units back along the ray, so surfaces at or just behind the origin
		// are hit; a downward ray from y=1 starts at y=1.25.
		ray.origin -= ray.direction.normalized * 0.25f;
		return collider.Raycast(ray, out hitInfo, maxDistance);
	}
}
