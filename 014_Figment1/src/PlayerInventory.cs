/*
 * Runs the player's inventory menu as a two-state machine that Update polls each frame. While
 * closed, the open input opens it if the game is not paused or fading, the player may open it and
 * no close happened this frame. While open, input uses the selected item, closes the menu or
 * scrolls. Opening pauses time, plays sounds, raises InventoryChanged and adds an audio mixer
 * snapshot, and closing undoes each of these. Only the optional action-snapshot override is saved
 * and restored.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ZaldeLix.Identifiable;
using ZaldeLix.State;
using ZaldeLix.Utility;
using InControl;
using UnityEngine;
using ZaldeLix.Audio;

public sealed class PlayerInventory : ErrorLessStateBehaviour
{
    public enum InventoryState
    {
        Closed,
        Open,
    }

    public enum ScrollDirection
    {
        /// <summary>
        /// The values serve as index steps in ScrollInventory and pick the playback start for
        /// moveSound.
        /// </summary>
        Left = -1,
        Right = 1
    }

    public event Action<InventoryUpdateState> InventoryChanged
    {
        add { inventoryChanged.Subscribe(value); }
        remove { inventoryChanged.Unsubscribe(value); }
    }

    [Header("Image Effects")]
    public TInterpolator imageEffectsInterpolator;

    [Header("Audio")]
    public ControlledAudioSource cannotUseItemVoice;
    public ControlledAudioSource moveSound;
    public ControlledAudioSource openSound;
    public ControlledAudioSource selectSound;
    public ControlledAudioSource reachedEndSound;
    public ControlledAudioSource ambienceCloseSound;
    public ControlledAudioSource ambienceLoopSound;

    [Header("Snapshots")]
    public AudioMixerSnapshotState openInventoryIdleSnapshotState;
    public AudioMixerSnapshotState openInventoryActionSnapshotState;

    public InventoryState CurrentInventoryState { get { return inventoryState; } }

    private AudioMixerSnapshotState inventoryActionSnapshotStateOverrride;
    private IList<InventoryItemType> inventoryObjects;
    private int activeInventoryItemIndex;

    /// <summary>
    /// Subscribers are kept in a SafeAction and reached through the InventoryChanged event
    /// accessors.
    /// </summary>
    private SafeAction<InventoryUpdateState> inventoryChanged = new SafeAction<InventoryUpdateState>();
    private InventoryState inventoryState = InventoryState.Closed;
    /// <summary>
    /// Set on close and cleared after each Update's input handling. An open press in the same frame
    /// as a close, such as a CloseInventory call from elsewhere before this Update, therefore does
    /// not reopen the menu.
    /// </summary>
    private bool InventoryClosedThisFrame;

    public AudioMixerSnapshotState InventoryActionSnapshotStateOverrride
    {
        get { return inventoryActionSnapshotStateOverrride; }
        set
        {
            // While open, the snapshot from OpenInventoryActionSnapshotState is removed before the
            // field changes and added again after, so the mixer swaps to the new one. While
            // closed, only the field changes.
            if (inventoryActionSnapshotStateOverrride != value)
            {
                if (inventoryState == InventoryState.Open) DeprecatedAudioManager.Instance.RemoveAudioMixerSnapshotState(OpenInventoryActionSnapshotState);
                inventoryActionSnapshotStateOverrride = value;
                if (inventoryState == InventoryState.Open) DeprecatedAudioManager.Instance.AddAudioMixerSnapshotState(OpenInventoryActionSnapshotState);
            }
        }
    }

    private AudioMixerSnapshotState OpenInventoryActionSnapshotState
    {
        // Falls back to the inspector-assigned snapshot when no override is set.
        get { return InventoryActionSnapshotStateOverrride ?? openInventoryActionSnapshotState; }
    }

    public int ActiveItemIndex
    {
        get { return ClampIndex(activeInventoryItemIndex); }
        set { activeInventoryItemIndex = ClampIndex(value); }
    }

    public override short Identifier
    {
        get { return -137; }
    }

    public InventoryItemType ActiveItem
    {
        // Needs a non-empty item list: ClampIndex gives 0 on an empty list, and index 0 then has
        // no element.
        get { return inventoryObjects[ClampIndex(activeInventoryItemIndex)]; }
    }

    public bool HasItems
    {
        get { return inventoryObjects != null && inventoryObjects.Count > 0; }
    }

    public bool InventoryOpen
    {
        get { return inventoryState == InventoryState.Open; }
    }

    protected override void Start()
    {
        base.Start();
        // ClampIndex, ActiveItem and OpenInventory rely on this list, so they must not run before
        // Start.
        inventoryObjects = InventoryManager.Instance.Items;
        IngameUIManager.EnsureExistence();
    }

    private void Update()
    {
        HandleInventoryState();
        InventoryClosedThisFrame = false;
    }

    private void RemoveOpenSnapshots()
    {
        DeprecatedAudioManager.Instance.RemoveAudioMixerSnapshotState(openInventoryIdleSnapshotState);
        DeprecatedAudioManager.Instance.RemoveAudioMixerSnapshotState(OpenInventoryActionSnapshotState);
    }

    private void HandleInventoryState()
    {
        switch (inventoryState)
        {
            case InventoryState.Closed: HandleInventoryClosed(); break;
            case InventoryState.Open: HandleInventoryOpen(); break;
        }
    }

    private void HandleInventoryOpen()
    {
        // Only one action is handled per frame, in this priority: use, close, left, right.
        if (InputManager.GameAction.Use.WasPressed)
        {
            UseInventoryItem();
        }
        else if (InputManager.GameAction.OpenInventory.WasPressed || InputManager.MenuAction.Back.WasPressed)
        {
            CloseInventory();
        }
        else if (InputManager.GameAction.Left.WasPressed)
        {
            ScrollInventory(ScrollDirection.Left);
        }
        else if (InputManager.GameAction.Right.WasPressed)
        {
            ScrollInventory(ScrollDirection.Right);
        }
    }

    private void HandleInventoryClosed()
    {
        if (InputManager.GameAction.OpenInventory.WasPressed &&
           !TimeManager.IsPaused &&
           !ScreenFadeManager.IsFading &&
           PlayerManager.CanOpenInventory && 
           !InventoryClosedThisFrame)
        {
            OpenInventory();
        }
    }

    public void OpenInventory()
    {
        // An empty inventory does not open.
        if (inventoryState == InventoryState.Open || !HasItems)
            return;

        inventoryState = InventoryState.Open;
        // Re-clamps in case items were removed while the menu was closed; index 4 with three items
        // becomes 2.
        activeInventoryItemIndex = ClampIndex(activeInventoryItemIndex);

        TimeManager.Instance.PauseGame();
        openSound.Play();
        ambienceLoopSound.Play(0);
        InvokeInventoryChanged(InventoryUpdateState.Opened);
        UpdateAudioSnapshot();
        imageEffectsInterpolator.SetTarget(1f);
    }

    public void ScrollInventory(ScrollDirection direction)
    {
        // Scroll input is dropped while the in-game UI reports the inventory as animating.
        if (IngameUIManager.IsAnimatingInventory)
            return;

        var previousInventoryItemIndex = activeInventoryItemIndex;
        // The index is clamped, not wrapped: at index 0 a left scroll stays at 0 and plays
        // reachedEndSound.
        activeInventoryItemIndex = ClampIndex(activeInventoryItemIndex + (int)direction);

        if (previousInventoryItemIndex != activeInventoryItemIndex)
        {
			// Direction is -1 or 1, to access beginning of audio file audio choose 0 for -1 and 1 for 1
            moveSound.Play((int)(direction + 1) / 2); 
            InvokeInventoryChanged(InventoryUpdateState.Updated);
        }
        else
        {
            reachedEndSound.Play();
        }
    }

    public void CloseInventory()
    {
        if (inventoryState == InventoryState.Closed)
            return;
		
		InventoryClosedThisFrame = true;
        inventoryState = InventoryState.Closed;

        TimeManager.Instance.UnPauseGame();
        selectSound.Play();
        ambienceLoopSound.Stop();
        ambienceCloseSound.Play();
        InvokeInventoryChanged(InventoryUpdateState.Closed);
        UpdateAudioSnapshot();
        
        imageEffectsInterpolator.SetTarget(0f);
    }

    private void UpdateAudioSnapshot()
    {
        switch (inventoryState)
        {
            case InventoryState.Closed:
                // Both open snapshots are removed because opening may have added either one.
                RemoveOpenSnapshots();
                break;
            case InventoryState.Open:
                // In combat the action snapshot, or its override, is used; otherwise the idle one.
                var state = CombatManager.InCombat ? OpenInventoryActionSnapshotState : openInventoryIdleSnapshotState;
                DeprecatedAudioManager.Instance.AddAudioMixerSnapshotState(state);
                break;
        }
    }

    public void UseInventoryItem()
    {
        if (inventoryState != InventoryState.Open)
            return;

        // Closing first unpauses and hides the menu; the selected index is unchanged, so
        // ActiveItem still names the chosen item.
        CloseInventory();

        // DeveloperCheats gets the first chance, and the normal use runs only when UseCheatItem
        // returns false.
        if (!DeveloperCheats.UseCheatItem(ActiveItem))
            PlayerManager.Interact.UseItem(ActiveItem);
    }

    private void InvokeInventoryChanged(InventoryUpdateState updateState)
    {
        inventoryChanged.Invoke(updateState);
    }

    private int ClampIndex(int index)
    {
        // Max(Count - 1, 0) keeps the range valid when the list is empty. With 0 items any index
        // becomes 0; with 3 items, 5 becomes 2 and -1 becomes 0.
        return Mathf.Clamp(index, 0, Mathf.Max(inventoryObjects.Count - 1, 0));
    }

    public override void SetState(IReader reader)
    {
        // Assigning through the property lets the snapshot swap run if the menu is open during
        // restore.
        if (reader.ReadBoolean())
            InventoryActionSnapshotStateOverrride = DeprecatedAudioManager.ReadAudioMixerSnapshotState(reader);
        else InventoryActionSnapshotStateOverrride = null;
    }

    public override void GetState(IWriter writer)
    {
        // The override is written only when it is set and IgnoreIdentifier is false. Otherwise a
        // false flag is written, and SetState clears the override.
        bool hasState = InventoryActionSnapshotStateOverrride != null &&
                        !InventoryActionSnapshotStateOverrride.IgnoreIdentifier();
        writer.Write(hasState);
        if (hasState) DeprecatedAudioManager.WriteAudioMixerSnapshotState(InventoryActionSnapshotStateOverrride, writer);
    }
}
