/*
 * Keeps a projected blob shadow on a target object. Every Update it rechecks whether the projector
 * should be on, moves to the target's position plus an offset and, if asked, turns to the target's
 * heading. Instances come from PoolManager through AddBlobShadow, and the IPoolable methods switch
 * the projector on when allocated and off when freed.
 */
using ZaldeLix.Utility;
using UnityEngine;

public sealed class BlobShadow : MonoBehaviour, IPoolable {

	public GameObject target;
	public Vector3 offset = ZaldeLix.Utility.Vector3Utility.zero;
	public bool matchEnabled = true;
	public bool matchPosition = true;
	public bool matchRotation = false;
	
	private Projector cachedProjector;
	private Transform cachedTransform;
	private bool visible;
	
	public bool Visible
	{
		get
		{
			return this.visible;
		}
		set
		{
			if (this.visible != value)
			{
				this.visible = value;
				// Only a real change updates the projector right away; Update rechecks it every
				// frame anyway.
				this.UpdateEnabled();
			}
		}
	}

	#region MonoBehaviour Methods

	private void Awake()
	{
		this.cachedTransform = GetComponent<Transform>();
		this.cachedProjector = GetComponentInChildren<Projector>();
	    // Starting false means that AddBlobShadow setting Visible to true counts as a change and
	    // takes effect at once.
	    this.visible = false;
	}
	
	private void Update()
	{
		this.UpdateInternal();
	}

    #endregion

    private void UpdateInternal()
    {
		UpdateEnabled();
		UpdatePosition();
		UpdateRotation();
    }
    
    private void UpdateEnabled()
    {
		// Visible must be true. With matchEnabled the target must also be active in the hierarchy,
		// but a missing target never hides the shadow.
		bool enabled = this.Visible && (!this.matchEnabled || this.target == null || this.target.activeInHierarchy);
		if (this.cachedProjector.enabled != enabled)
		this.cachedProjector.enabled = enabled;
    }
	
    private void UpdatePosition()
	{
		if (!this.matchPosition || this.target == null)
		return;
	        
		this.cachedTransform.position = this.target.transform.position + this.offset;
    }

    private void UpdateRotation()
    {
		if (!this.matchRotation || this.target == null)
		return;
	        
		this.cachedTransform.rotation = Quaternion.LookRotation((this.target.transform.rotation * Vector3Utility.forward).ReplaceY(0f));
    }
    
	public static BlobShadow AddBlobShadow(BlobShadow prefab, GameObject target, bool visible)
	{
		return AddBlobShadow(prefab, target, Vector3Utility.zero, visible);
	}

	public static BlobShadow AddBlobShadow(BlobShadow prefab, GameObject target, Vector3 offset, bool visible)
	{
		// Spawns at the target's position plus the offset, so the shadow starts in place before
		// its first Update.
		BlobShadow blobShadow = PoolManager.Allocate(prefab, target.GetComponent<Transform>().position + offset);
		blobShadow.Visible = visible;
		blobShadow.target = target;
		blobShadow.offset = offset;
		return blobShadow;
	}

    #region IPoolable Members

    public void Allocate()
    {
        this.cachedProjector.enabled = true;
    }

    public void Free()
    {
        this.cachedProjector.enabled = false;
    }

    #endregion
}
