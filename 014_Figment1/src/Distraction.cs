/*
 * Spins the object about the up axis at 50 degrees per second while Activated. In the editor it
 * draws distractionRange as a wire sphere, placed at the origin until Awake has cached the
 * transform.
 */
using UnityEngine;

using ZaldeLix.Utility;

public sealed class Distraction : MonoBehaviour
{
	/* Private */

	private bool activated = true;

	private Transform cachedTransform;

	/* Public */

	public float distractionRange;

	public bool Activated
	{
		get
		{
			return activated;
		}
		set
		{
			activated = value;
		}
	}

	private void Awake()
	{
		cachedTransform = transform;
	}

	private void Update()
	{
		if (Activated)
		{
			// Rotate trinket
			transform.Rotate(Vector3Utility.up * Time.deltaTime * 50.0f);
		}
	}

	private void OnDrawGizmos()
	{
		Gizmos.color = Color.white;
		Gizmos.DrawWireSphere(cachedTransform != null ? cachedTransform.position : Vector3Utility.zero, distractionRange);
	}
}
