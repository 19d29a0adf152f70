/*
 * Places a pickable inventory item in the world. At Start it spawns the item's prefab from
 * InventoryManager as a child. After the frame ends, it shows or hides that prefab along with the
 * object's own colliders, renderers and blob shadows, following CanBeUsed. When the relay starts
 * being used, the item is added to the inventory and CanBeUsed becomes false, which hides all of
 * them. In edit mode, gizmos draw the item's meshes loaded from Resources, or a green sphere when
 * none are found.
 */
using UnityEngine;
using System.Collections;
using System;
using ZaldeLix.Utility;

public sealed class WorldItem : UseableRelay
{
    public InventoryItemType itemType;

    private GameObject inventoryItem;
    private Collider[] cachedColliders;
    private Renderer[] cachedRenderers;
    private BlobShadowCreator[] blobshadowCreators;

    void Awake()
    {
        // These are cached in Awake, before Start spawns the item, so the arrays hold only this
        // object's own parts. The spawned item is toggled on its own in SetActive.
        cachedColliders = CachedTransform.GetComponentsInChildren<Collider>();
        cachedRenderers = CachedTransform.GetComponentsInChildren<Renderer>();
        blobshadowCreators = CachedTransform.GetComponentsInChildren<BlobShadowCreator>();
    }

    IEnumerator Start()
    {
        // The base Start runs before the item is spawned.
        base.Start();

        inventoryItem = (GameObject)Instantiate(InventoryManager.Instance.GetInventoryItemPrefab(itemType).gameObject,
                                                CachedTransform.position, CachedTransform.rotation); // Yes, we have to cast GameObject again because otherwise gameObject will return "object".
        inventoryItem.transform.parent = CachedTransform;

        yield return new WaitForEndOfFrame(); // We let the item move a bit first, so it does not stand in the way of pick-up.
        // SetActive uses inventoryItem, which exists only from this point.
        SetActive(CanBeUsed);
    }

    #region Gizmo
    void OnDrawGizmos()
    {
        // Runs only outside play mode, and the green sphere is drawn only when no mesh could be
        // drawn.
        if (!Application.isPlaying && !DrawMeshGizmo())
            DrawEditorItemCollectLocationGizmo();
    }

    private bool DrawMeshGizmo()
    {
		var transform = GetComponent<Transform>();
		// The resource path is InventoryItems/ITEM_ followed by the enum name.
		var prefab = Resources.Load<GameObject>(string.Format("InventoryItems/ITEM_{0}", itemType.ToString()));

        if (prefab != null)
		{
            var prefabTransform = prefab.GetComponent<Transform>();
			var filters = prefab.GetComponentsInChildren<MeshFilter>(true);

			if(filters != null && filters.Length != 0)
			{
                for (int i = 0; i < filters.Length; i++)
                {
                    var filterTransform = filters[i].GetComponent<Transform>();
                    // Each mesh position is mapped through the prefab transform and then this
                    // object's transform. Rotations are combined in the same order, and the scale
                    // passed is Vector3Utility.one.
                    Gizmos.DrawMesh(
                        filters[i].sharedMesh,
                        0,
                        transform.TransformPoint(prefabTransform.TransformPoint(filterTransform.position)),
                        transform.rotation * prefabTransform.rotation * filterTransform.rotation,
                        Vector3Utility.one);
                }
                // True only when the prefab has at least one MeshFilter; inactive children are
                // counted too.
                return true;
			}
        }
		return false;
    }
    
    private void DrawEditorItemCollectLocationGizmo()
    {
        Gizmos.color = Color.green;
        Gizmos.DrawSphere(CachedTransform.position, 0.7f);
    }
    #endregion

    public override void SetBeingUsed(bool beingUsed, Action breakCallback)
    {
        base.SetBeingUsed(beingUsed, breakCallback);
        // Only the start of use grants the item; ending use just goes to the base.
        if (beingUsed)
        {
            InventoryManager.Instance.AddInventoryItem(itemType);
            // Setting false hides the item and turns off its colliders through the CanBeUsed
            // setter.
            CanBeUsed = false;
        }
    }

    private void SetActive(bool active)
    {
        inventoryItem.SetActive(active);
        SetCollidersEnabled(active);
        SetRenderersEnabled(active);
    }

    private void SetCollidersEnabled(bool enabled)
    {
        for (int i = 0; i < cachedColliders.Length; ++i)
            cachedColliders[i].enabled = enabled;
    }

    private void SetRenderersEnabled(bool enabled)
    {
        for (int i = 0; i < cachedRenderers.Length; ++i)
            cachedRenderers[i].enabled = enabled;

        if (blobshadowCreators != null)
        {
            foreach (BlobShadowCreator creator in blobshadowCreators)
            {
                // Initialize is called each time before CurrentBlobShadow is used.
                creator.Initialize();
                creator.CurrentBlobShadow.Visible = enabled;
            }
        }
    }



    #region UseableRelay Overrides
    public override bool CanBeUsed
    {
        get { return base.CanBeUsed; }
        set
        {
            // Only a real change reaches the base setter and SetActive.
            if (value != CanBeUsed)
            {
                base.CanBeUsed = value;
                SetActive(CanBeUsed);
            }
        }
    }
    #endregion
}
