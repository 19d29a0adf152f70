using UnityEngine;

/// <summary>
/// Broken handle that restores when top of lever is pulled into bottom.
/// </summary>
public sealed class BrokenHandle : MonoBehaviour 
{

	//public
	public Transform brokenHandleTop;

	//private
	private Transform baseTransform;
	private Transform handleTransform;
	private Transform cachedTransform;
	private bool restored = false;


	//events
	private void Awake()
	{
		baseTransform = transform.Find("Base");
		handleTransform = transform.Find("Handle");
		// Caches the transform so the per-frame check avoids the property lookup.
		cachedTransform = transform; //Speed
	}

	private void Start()
	{
		baseTransform.gameObject.SetActive(true);
		handleTransform.gameObject.SetActive(false);
	}

	private void Update()
	{
		// Restores within a distance of 1 (squared 1) and only once the top has no parent, i.e. it
		// was let go.
		if (!restored && Vector3.SqrMagnitude(brokenHandleTop.position - cachedTransform.position) < 1f && brokenHandleTop.parent == null)
		{
			baseTransform.gameObject.SetActive(false);
			handleTransform.gameObject.SetActive(true);
			restored = true;
			// The flag stops later frames from touching the destroyed top.
			Destroy(brokenHandleTop.gameObject);
		}
	}

}
