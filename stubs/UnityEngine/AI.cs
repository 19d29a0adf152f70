// Stand-in for UnityEngine.AI (Unity engine: NavMesh queries, NavMeshAgent, NavMeshObstacle, NavMeshPath, NavMeshTriangulation): no navigation mesh is baked here, so queries find none and agents do not move.
namespace UnityEngine.AI
{
	public partial struct NavMeshHit
	{
		public Vector3 position { get; set; }
		public Vector3 normal { get; set; }
		public float distance { get; set; }
		public int mask { get; set; }
		public bool hit { get; set; }
	}

	public partial struct NavMeshTriangulation
	{
		public Vector3[] vertices;
		public int[] indices;
		public int[] areas;
	}

	public partial class NavMeshPath
	{
		public Vector3[] corners { get; internal set; } = new Vector3[0];
	}

	public static partial class NavMesh
	{
		public const int AllAreas = -1;

		/// <summary>No mesh, so no point is found.</summary>
		public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
		{
			hit = new NavMeshHit { position = new Vector3(float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity), distance = float.PositiveInfinity };
			return false;
		}

		/// <summary>No mesh under the start, so the ray stops where it begins.</summary>
		public static bool Raycast(Vector3 sourcePosition, Vector3 targetPosition, out NavMeshHit hit, int areaMask)
		{
			hit = new NavMeshHit { position = sourcePosition, hit = true };
			return true;
		}

		public static NavMeshTriangulation CalculateTriangulation()
			=> new NavMeshTriangulation { vertices = new Vector3[0], indices = new int[0], areas = new int[0] };
	}

	public partial class NavMeshAgent : Behaviour
	{
		public float radius { get; set; } = 0.5f;
		public float height { get; set; } = 2f;
		public float speed { get; set; } = 3.5f;
		public float angularSpeed { get; set; } = 120f;
		public float acceleration { get; set; } = 8f;
		public float stoppingDistance { get; set; }
		public bool autoBraking { get; set; } = true;
		public bool isStopped { get; set; }
		public bool updatePosition { get; set; } = true;
		public bool updateRotation { get; set; } = true;
		public Vector3 velocity { get; set; }
		public Vector3 nextPosition { get; set; }
		public Vector3 destination { get; set; }
		public Vector3 steeringTarget => transform.position;
		public bool isOnNavMesh => false;
		public bool hasPath => false;
		public NavMeshPath path { get; set; } = new NavMeshPath();

		/// <summary>Off any mesh a destination can't be set.</summary>
		public bool SetDestination(Vector3 target) => false;

		/// <summary>No mesh to place the agent on, so it stays where it is.</summary>
		public bool Warp(Vector3 newPosition) => false;
	}

	public partial class NavMeshObstacle : Behaviour
	{
		public float radius { get; set; } = 0.5f;
		public float height { get; set; } = 2f;
		public Vector3 center { get; set; }
		public bool carving { get; set; }
	}
}
