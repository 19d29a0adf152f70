/*
 * Drives the inventory strip: seven slot images centred on the active item plus an item-name
 * panel, moved between a pop-in point and their resting layout. Player inventory events
 * (InventoryChanged) and InventoryManager pickups (InventoryItemAdded) call
 * SetInterpolateInventory, which copies the resting static slots onto animated copies, hides the
 * static ones and records a state with an unscaled start time. Update runs InterpolateInventory
 * each frame; when progress reaches 1 it hides the animated copies and UpdateInventoryImages
 * rebuilds the static slots. Sprite sets swap after a save load when the world changes, and the
 * camera target follows opening and closing.
 */
using System.Collections.Generic;
using ZaldeLix.Utility;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class InventoryUI : MonoBehaviour
{
    /// <summary>
    /// Border and background sprites for one world; HandlePostLoad applies the first entry whose
    /// world matches.
    /// </summary>
    [System.Serializable]
    public class SpriteSet
    {
        public World world;
        public Sprite border;
        public Sprite background;
    }

    public List<SpriteSet> worldSprites;
    public Interpolation inventoryInterpolationType;
    public float inventoryInterpolationDuration;
    public float inventoryNavigateInterpolationDuration = 0.1f;
    /// <summary>
    /// Seconds the picked-up item rests at its slot after the pop-in finishes; Initialize adds the
    /// open duration to it.
    /// </summary>
    public float pickedUpItemShowTime;
    /// <summary>
    /// Factor on slot 3's resting scale at the end of the pickup pop-in, reached linearly from 1.
    /// </summary>
    public float pickupScale;

    public Vector3 contextInfoInteractOffset;
    public Vector3 contextInfoItemOffset;

    public float inventoryCameraTargetPriority;
    public CameraBehaviour inventoryCameraTarget;

    private World previousWorld;

    /// <summary>
    /// Left and Right navigation use the shorter navigate duration; opening, closing and both
    /// pickup phases use inventoryInterpolationDuration.
    /// </summary>
    private float InterpolationDuration
    {
        get
        {
            switch (inventoryInterpolationState)
            {
                case InventoryInterpolationState.Left:
                case InventoryInterpolationState.Right:
                    return inventoryNavigateInterpolationDuration;
                default:
                    return inventoryInterpolationDuration;
            }
        }
    }

    /// <summary>
    /// Measured from the pickup animation's start time, so it covers the pop-in plus the rest time.
    /// </summary>
    private float internalPickedUpItemShowTime;
    /// <summary>
    /// Active index seen at the previous InventoryChanged call, used to choose the slide direction.
    /// </summary>
    private int previousItemIndex;

    /// <summary>
    /// Last state received from InventoryChanged; read again when an animation ends to rebuild the
    /// static slots.
    /// </summary>
    private InventoryUpdateState inventoryUpdateState;
    /// <summary>
    /// Slots as the code uses them: index 3 is the active item, 0 to 2 the items before it, 4 to 6
    /// the items after. Static slots hold the resting layout; the animated slot at the same index
    /// is the copy that moves during transitions.
    /// </summary>
    private RectTransform[] staticInventoryTransforms;
    private RectTransform[] animatedInventoryTransforms;
    private RectTransform itemNameTransform;

    private RectTransform inventoryPopInTransform;

    private InventoryInterpolationState inventoryInterpolationState = InventoryInterpolationState.None;
    private float inventoryInterpolationStartTime;
    private Vector3 itemNameStartPosition;
    private Vector3 itemNameStartScale;

    private TextMeshProUGUI itemDescription;

    private IList<InventoryItemType> inventoryObjects;

    /// <summary>
    /// True from SetInterpolateInventory until InterpolateInventory finishes; a pickup counts until
    /// its PickupOut phase ends.
    /// </summary>
    public bool IsAnimatingInventory
    {
        get { return inventoryInterpolationState != InventoryInterpolationState.None; }
    }

    private enum InventoryInterpolationState
    {
        None = 0,
        Left = 1,
        Right = 2,
        Up = 3,
        Down = 4,
        PickupIn = 5,
        PickupOut = 6
    }

    /// <summary>
    /// Finds children by name, so StaticSprites, AnimatedSprites, PopInLocation, ItemName and
    /// ItemName/Container/Description must exist. The animated array is sized from the static count
    /// and indexed in step with it, so both containers need the same number of children in the same
    /// order. Every slot starts hidden.
    /// </summary>
    private void Initialize()
    {
        Canvas rootCanvas = GetComponent<Canvas>();
        rootCanvas.worldCamera = CameraManager.Camera;

        Transform rootTrans = GetComponent<Transform>();
        inventoryObjects = InventoryManager.Instance.Items;

        Transform staticSpriteTrans = rootTrans.Find("StaticSprites");
        Transform animationSpriteTrans = rootTrans.Find("AnimatedSprites");
        if (staticSpriteTrans != null)
        {
            Transform[] staticTransforms = staticSpriteTrans.GetChildrenArray();
            Transform[] animationTransforms = animationSpriteTrans.GetChildrenArray();

            staticInventoryTransforms = new RectTransform[staticTransforms.Length];
            animatedInventoryTransforms = new RectTransform[staticTransforms.Length];
            for (int i = 0; i < staticTransforms.Length; ++i)
            {
                RectTransform staticTransform = staticTransforms[i].GetComponent<RectTransform>();
                if (staticTransform != null)
                {
                    staticInventoryTransforms[i] = staticTransform;
                    staticInventoryTransforms[i].gameObject.SetActive(false);
                }

                RectTransform animatedTransform = animationTransforms[i].GetComponent<RectTransform>();
                if (animatedTransform != null)
                {
                    animatedInventoryTransforms[i] = animatedTransform;
                    animatedInventoryTransforms[i].gameObject.SetActive(false);
                }
            }
        }

        inventoryPopInTransform = rootTrans.Find("PopInLocation").GetComponent<RectTransform>();

        itemNameTransform = rootTrans.Find("ItemName").GetComponent<RectTransform>();
        itemNameStartPosition = itemNameTransform.localPosition;
        itemNameStartScale = itemNameTransform.localScale;

        // The name panel starts parked at the pop-in point; the Up and PickupIn animations carry
        // it to the remembered start position and scale.
        itemNameTransform.localPosition = inventoryPopInTransform.localPosition;
        itemNameTransform.localScale = inventoryPopInTransform.localScale;

        itemDescription = itemNameTransform.Find("Container/Description").GetComponent<TextMeshProUGUI>();
        itemDescription.text = string.Empty;

        inventoryUpdateState = InventoryUpdateState.Closed;

        // Example: with pickedUpItemShowTime 2 and inventoryInterpolationDuration 0.5, PickupOut
        // begins 2.5 seconds after PickupIn started, so the item rests for 2 seconds.
        internalPickedUpItemShowTime = pickedUpItemShowTime + inventoryInterpolationDuration;
    }

    public void ChangeSpriteSet(SpriteSet spriteSet)
    {
        // Includes inactive children and matches image objects named border or background in any
        // letter case; other images keep their sprite.
        var images = GetComponentsInChildren<Image>(true);

        for (int i = 0; i < images.Length; i++)
        {
            if (string.Equals(images[i].name, "border", System.StringComparison.OrdinalIgnoreCase))
            {
                images[i].sprite = spriteSet.border;
            }
            else if (string.Equals(images[i].name, "background", System.StringComparison.OrdinalIgnoreCase))
            {
                images[i].sprite = spriteSet.background;
            }
        }
    }

    private void HandlePostLoad()
    {
        World currentWorld = SceneManager.World;

        // Reacts only to a world change. If no entry matches, the sprites stay as they are but the
        // world is still remembered, so the search is not repeated for the same world.
        if (currentWorld != previousWorld)
        {
            foreach (var sprites in worldSprites)
            {
                if (currentWorld == sprites.world)
                {
                    ChangeSpriteSet(sprites);
                    break;
                }
            }

            previousWorld = currentWorld;
        }
    }

    void Start()
    {
        Initialize();

        SaveManager.OnPostLoad += HandlePostLoad;

        if (PlayerManager.PlayerExists)
        {
            // Subscribes only if the player already exists when Start runs.
            PlayerManager.Inventory.InventoryChanged += InventoryChanged;
        }

        InventoryManager.Instance.InventoryItemAdded += InventoryItemAdded;
    }

    void Update()
    {
        InterpolateInventory();
    }

    /// <summary>
    /// The visibility rules hide slots that would lie past either end of the list. Example:
    /// ActiveItemIndex 1 with 3 items shows slots 2, 3 and 4 (items 0, 1 and 2) and hides slots 0,
    /// 1, 5 and 6.
    /// </summary>
    private void UpdateInventoryImages(InventoryUpdateState inventoryUpdateState)
    {
        switch (inventoryUpdateState)
        {
            case InventoryUpdateState.Opened:
            case InventoryUpdateState.Updated:
                staticInventoryTransforms[0].gameObject.SetActive(PlayerManager.Inventory.ActiveItemIndex > 2);
                staticInventoryTransforms[1].gameObject.SetActive(PlayerManager.Inventory.ActiveItemIndex > 1);
                staticInventoryTransforms[2].gameObject.SetActive(PlayerManager.Inventory.ActiveItemIndex > 0);

                staticInventoryTransforms[3].gameObject.SetActive(inventoryObjects.Count > 0);
                staticInventoryTransforms[4].gameObject.SetActive(PlayerManager.Inventory.ActiveItemIndex < inventoryObjects.Count - 1);
                staticInventoryTransforms[5].gameObject.SetActive(PlayerManager.Inventory.ActiveItemIndex < inventoryObjects.Count - 2);
                staticInventoryTransforms[6].gameObject.SetActive(PlayerManager.Inventory.ActiveItemIndex < inventoryObjects.Count - 3);
                break;

            case InventoryUpdateState.Closed:
                for (int i = 0; i < staticInventoryTransforms.Length; ++i)
                {
                    staticInventoryTransforms[i].gameObject.SetActive(false);
                    animatedInventoryTransforms[i].gameObject.SetActive(false);
                }
                break;
        }

        // Slot i shows item ActiveItemIndex + i - 3, wrapped into range by LoopCount.
        for (int i = 0; i < staticInventoryTransforms.Length; ++i)
        {
            if (staticInventoryTransforms[i].gameObject.activeSelf)
            {
                InventoryItem inventoryItem = InventoryManager.Instance.GetInventoryItemPrefab(inventoryObjects[LoopCount(PlayerManager.Inventory.ActiveItemIndex + i - 3, inventoryObjects.Count)]);

                staticInventoryTransforms[i].Find("Sprite").GetComponent<Image>().sprite = inventoryItem.sprite;
            }
        }
    }

    /// <summary>
    /// Non-negative modulo, since C# % keeps the sign of x: LoopCount(-1, 5) gives -1 + 5 = 4. m
    /// must not be zero.
    /// </summary>
    private int LoopCount(int x, int m)
    {
        int r = x % m;
        return r < 0 ? r + m : r;
    }

    private void SetInterpolateInventory(InventoryInterpolationState inventoryInterpolationState)
    {
        // Opening: the animated slots follow the same visibility rules as UpdateInventoryImages.
        if (inventoryInterpolationState == InventoryInterpolationState.Up)
        {
            animatedInventoryTransforms[0].gameObject.SetActive(PlayerManager.Inventory.ActiveItemIndex > 2);
            animatedInventoryTransforms[1].gameObject.SetActive(PlayerManager.Inventory.ActiveItemIndex > 1);
            animatedInventoryTransforms[2].gameObject.SetActive(PlayerManager.Inventory.ActiveItemIndex > 0);

            animatedInventoryTransforms[3].gameObject.SetActive(inventoryObjects.Count > 0);
            animatedInventoryTransforms[4].gameObject.SetActive(PlayerManager.Inventory.ActiveItemIndex < inventoryObjects.Count - 1);
            animatedInventoryTransforms[5].gameObject.SetActive(PlayerManager.Inventory.ActiveItemIndex < inventoryObjects.Count - 2);
            animatedInventoryTransforms[6].gameObject.SetActive(PlayerManager.Inventory.ActiveItemIndex < inventoryObjects.Count - 3);

            for (int i = 0; i < staticInventoryTransforms.Length; ++i)
            {
                if (animatedInventoryTransforms[i].gameObject.activeSelf)
                {
                    InventoryItem inventoryItem = InventoryManager.Instance.GetInventoryItemPrefab(inventoryObjects[LoopCount(PlayerManager.Inventory.ActiveItemIndex + i - 3, inventoryObjects.Count)]);

                    // The sprite is written onto the static slot; the loop below copies static
                    // sprites onto the animated slots for every state except PickupIn.
                    staticInventoryTransforms[i].Find("Sprite").GetComponent<Image>().sprite = inventoryItem.sprite;
                }
            }
        }
        else if (inventoryInterpolationState == InventoryInterpolationState.PickupIn)
        {
            // Pickup: the name panel shows the active item's text, with cheat items named by
            // DeveloperCheats. Only animated slot 3 is turned on, showing the sprite of the item
            // at ActiveItemIndex.
            InventoryItemType activeItemType = PlayerManager.Inventory.ActiveItem;

            if (DeveloperCheats.IsCheatItem(activeItemType))
            {
                itemDescription.text = DeveloperCheats.NicifyCheatItem((int)activeItemType);
            }
            else
            {
                itemDescription.text = GetText(InventoryManager.Instance.GetInventoryItemPrefab(activeItemType));
            }

            animatedInventoryTransforms[3].gameObject.SetActive(true);
            animatedInventoryTransforms[3].Find("Sprite").GetComponent<Image>().sprite = InventoryManager.Instance.GetInventoryItemPrefab(inventoryObjects[PlayerManager.Inventory.ActiveItemIndex]).sprite;
        }

        for (int i = 0; i < staticInventoryTransforms.Length; ++i)
        {
            switch (inventoryInterpolationState)
            {
                case InventoryInterpolationState.Up:
                case InventoryInterpolationState.PickupIn:
                    break;

                // Navigation and closing start from the resting layout: each animated slot copies
                // its static slot's visibility, position and scale.
                default:
                    animatedInventoryTransforms[i].gameObject.SetActive(staticInventoryTransforms[i].gameObject.activeSelf);
                    animatedInventoryTransforms[i].position = staticInventoryTransforms[i].position;
                    animatedInventoryTransforms[i].localScale = staticInventoryTransforms[i].localScale;
                    break;
            }

            if (inventoryInterpolationState != InventoryInterpolationState.PickupIn)
            {
                animatedInventoryTransforms[i].Find("Sprite").GetComponent<Image>().sprite = staticInventoryTransforms[i].Find("Sprite").GetComponent<Image>().sprite;
            }

            // All static slots are hidden, so only animated slots are seen during any transition;
            // UpdateInventoryImages brings the static ones back when the animation ends.
            staticInventoryTransforms[i].gameObject.SetActive(false);
        }

        // A new state overwrites any animation in progress. Unscaled time keeps the animation
        // running when the time scale is changed or is zero.
        this.inventoryInterpolationState = inventoryInterpolationState;
        this.inventoryInterpolationStartTime = Time.unscaledTime;
    }

    private void InterpolateInventory()
    {
        if (inventoryInterpolationState == InventoryInterpolationState.None)
        {
            return;
        }

        // Progress is clamped to 0..1 from elapsed unscaled time, then eased by the chosen
        // interpolation type.
        float t = Mathf.Clamp01((Time.unscaledTime - inventoryInterpolationStartTime) / InterpolationDuration);
        t = Interpolate.Get(t, inventoryInterpolationType);
        switch (inventoryInterpolationState)
        {
            case InventoryInterpolationState.Left:
                // Each animated slot slides from its own resting place to that of slot i + 1; the
                // last slot has no neighbour and stays put.
                for (int i = 0; i < animatedInventoryTransforms.Length - 1; ++i)
                {
                    animatedInventoryTransforms[i].position = staticInventoryTransforms[i].position * (1f - t) + staticInventoryTransforms[i + 1].position * t;
                    animatedInventoryTransforms[i].localScale = staticInventoryTransforms[i].localScale * (1f - t) + staticInventoryTransforms[i + 1].localScale * t;
                }
                break;

            case InventoryInterpolationState.Right:
                // Mirror of Left: each slot moves toward slot i - 1, and slot 0 stays put.
                for (int i = 1; i < animatedInventoryTransforms.Length; ++i)
                {
                    animatedInventoryTransforms[i].position = staticInventoryTransforms[i].position * (1f - t) + staticInventoryTransforms[i - 1].position * t;
                    animatedInventoryTransforms[i].localScale = staticInventoryTransforms[i].localScale * (1f - t) + staticInventoryTransforms[i - 1].localScale * t;
                }
                break;

            case InventoryInterpolationState.Up:
                for (int i = 0; i < animatedInventoryTransforms.Length; ++i)
                {
                    animatedInventoryTransforms[i].position = inventoryPopInTransform.position * (1f - t) + staticInventoryTransforms[i].position * t;
                    animatedInventoryTransforms[i].localScale = inventoryPopInTransform.localScale * (1f - t) + staticInventoryTransforms[i].localScale * t;
                }

                itemNameTransform.localPosition = inventoryPopInTransform.localPosition * (1f - t) + itemNameStartPosition * t;
                itemNameTransform.localScale = inventoryPopInTransform.localScale * (1f - t) + itemNameStartScale * t;

                break;

            case InventoryInterpolationState.Down:
                for (int i = 0; i < animatedInventoryTransforms.Length; ++i)
                {
                    animatedInventoryTransforms[i].position = inventoryPopInTransform.position * t + staticInventoryTransforms[i].position * (1f - t);
                    animatedInventoryTransforms[i].localScale = inventoryPopInTransform.localScale * t + staticInventoryTransforms[i].localScale * (1f - t);
                }

                itemNameTransform.localPosition = inventoryPopInTransform.localPosition * t + itemNameStartPosition * (1f - t);
                itemNameTransform.localScale = inventoryPopInTransform.localScale * t + itemNameStartScale * (1f - t);
                break;

            case InventoryInterpolationState.PickupIn:
                animatedInventoryTransforms[3].position = inventoryPopInTransform.position * (1f - t) + staticInventoryTransforms[3].position * t;
                // Scale runs from the resting scale to pickupScale times it. Example: pickupScale
                // 1.5 at t 0.5 gives 1 - 0.5 + 0.75 = 1.25 times the resting scale.
                animatedInventoryTransforms[3].localScale = staticInventoryTransforms[3].localScale * (1f - t + pickupScale * t);

                itemNameTransform.localPosition = inventoryPopInTransform.localPosition * (1f - t) + itemNameStartPosition * t;
                itemNameTransform.localScale = inventoryPopInTransform.localScale * (1f - t) + itemNameStartScale * t;
                break;

            case InventoryInterpolationState.PickupOut:
                animatedInventoryTransforms[3].position = inventoryPopInTransform.position * t + staticInventoryTransforms[3].position * (1f - t);
                animatedInventoryTransforms[3].localScale = inventoryPopInTransform.localScale * t + staticInventoryTransforms[3].localScale * (1f - t);

                itemNameTransform.localPosition = inventoryPopInTransform.localPosition * t + itemNameStartPosition * (1f - t);
                itemNameTransform.localScale = inventoryPopInTransform.localScale * t + itemNameStartScale * (1f - t);

                break;

        }

        // Completion is tested on the eased value being exactly 1.
        if (t == 1f)
        {
            if (inventoryInterpolationState == InventoryInterpolationState.PickupIn)
            {
                // PickupIn holds at full progress until the show time has passed since it started,
                // then switches to PickupOut with a fresh start time.
                if (Time.unscaledTime - inventoryInterpolationStartTime > internalPickedUpItemShowTime)
                {
                    inventoryInterpolationState = InventoryInterpolationState.PickupOut;
                    inventoryInterpolationStartTime = Time.unscaledTime;
                }
            }
            else
            {
                // Any other state ends here: the animated copies are hidden and the static slots
                // are rebuilt from the last update state, and after Closed they all stay hidden.
                inventoryInterpolationState = InventoryInterpolationState.None;
                for (int i = 0; i < staticInventoryTransforms.Length; ++i)
                {
                    animatedInventoryTransforms[i].gameObject.SetActive(false);
                }

                UpdateInventoryImages(this.inventoryUpdateState);

                // The name text is refreshed only while the inventory has items.
                if (PlayerManager.Inventory.HasItems)
                {
                    InventoryItemType activeItemType = PlayerManager.Inventory.ActiveItem;

                    if (DeveloperCheats.IsCheatItem(activeItemType))
                    {
                        itemDescription.text = DeveloperCheats.NicifyCheatItem((int)activeItemType);
                    }
                    else
                    {
                        itemDescription.text = GetText(InventoryManager.Instance.GetInventoryItemPrefab(activeItemType));
                    }
                }
            }
        }
    }

    private string GetText(InventoryItem item)
    {
        return LocalizationManager.Get(item.LOCALIZATION_inventoryName);
    }

    /// <summary>
    /// Updated slides Right when the active index rose and Left otherwise, including when it is
    /// unchanged; previousItemIndex is stored only after that comparison. Opened and Closed play Up
    /// and Down.
    /// </summary>
    public void InventoryChanged(InventoryUpdateState inventoryUpdateState)
    {
        this.inventoryUpdateState = inventoryUpdateState;

        if (inventoryUpdateState == InventoryUpdateState.Updated)
        {
            SetInterpolateInventory(PlayerManager.Inventory.ActiveItemIndex > previousItemIndex ? InventoryInterpolationState.Right : InventoryInterpolationState.Left);
        }

        previousItemIndex = PlayerManager.Inventory.ActiveItemIndex;

        if (inventoryUpdateState == InventoryUpdateState.Closed || inventoryUpdateState == InventoryUpdateState.Opened)
        {
            SetInterpolateInventory(inventoryUpdateState == InventoryUpdateState.Closed ? InventoryInterpolationState.Down : InventoryInterpolationState.Up);
        }

        UpdateCameraTarget(inventoryUpdateState);
    }

    private void UpdateCameraTarget(InventoryUpdateState state)
    {
        switch (state)
        {
            // The target is removed before it is added again on every open; Updated leaves the
            // camera as it is.
            case InventoryUpdateState.Opened:
                CameraManager.CameraController.RemoveCameraTarget(inventoryCameraTarget);
                CameraManager.CameraController.AddCameraTarget(this, inventoryCameraTarget, inventoryCameraTargetPriority);
                break;

            case InventoryUpdateState.Closed:
                CameraManager.CameraController.RemoveCameraTarget(inventoryCameraTarget);
                break;
        }
    }

    /// <summary>
    /// A pickup interrupts whatever animation is running, since SetInterpolateInventory overwrites
    /// the state and start time.
    /// </summary>
    private void InventoryItemAdded()
    {
        SetInterpolateInventory(InventoryInterpolationState.PickupIn);
    }
}
