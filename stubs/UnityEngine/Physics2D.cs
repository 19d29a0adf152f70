// Stand-in for UnityEngine 2D physics (Unity engine: Collider2D, Collision2D, Joint2D): plain value holders; there is no 2D physics world.
namespace UnityEngine
{
	public partial class Collider2D : Behaviour
	{
		public bool isTrigger { get; set; }
	}

	public partial class Collision2D
	{
		public Collider2D collider { get; set; }
		public Collider2D otherCollider { get; set; }
		public GameObject gameObject => collider != null ? collider.gameObject : null;
		public Vector2 relativeVelocity { get; set; }
	}

	public partial class Joint2D : Behaviour
	{
		public float breakForce { get; set; } = float.PositiveInfinity;
	}
}
