using UnityEngine;

/// <summary>
/// Gives this object one pooled blob shadow that follows it.
/// </summary>
public sealed class BlobShadowCreator : MonoBehaviour
{
	public BlobShadow blobShadowPrefab;

	public BlobShadow CurrentBlobShadow { get; private set; }

	private bool initialized;

	#region MonoBehaviour Methods

	private void Awake()
	{
		this.initialized = false;
	}

	private void Start()
	{
		this.Initialize();
		PoolManager.PreAllocate(blobShadowPrefab, 1);
	}

	private void OnDestroy()
	{
		// The shadow goes back to the pool with its owner. When the pool is gone too, so is the
		// shadow under it.
		if (CurrentBlobShadow != null)
			PoolManager.Free(CurrentBlobShadow);
	}

	#endregion

	public void Initialize()
	{
		// Guards against a second shadow when Initialize is called by other code before Start.
		if (this.initialized) return;

		CurrentBlobShadow = BlobShadow.AddBlobShadow(blobShadowPrefab, gameObject, visible: true);
		this.initialized = true;
	}
}
