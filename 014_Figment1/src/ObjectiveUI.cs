/*
 * Shows the current objective text and fades it in when the objective changes, with a button-hint
 * icon placed over the first sprite glyph in the text. `Start` reads the current objective from
 * `ObjectiveManager` and then subscribes to objective, save, inventory, menu, language and binding
 * events. The countdown `t` and the stored localization key and `ObjectiveData` are shared by
 * every handler. Rebinding and language handlers reuse that stored data to rebuild the text. The
 * inventory and pause-menu handlers force the text visible, and hide it on close only if the
 * countdown has already run out.
 */
using InControl;
using System.Collections;
using TMPro;
using UnityEngine;

/// <summary>
/// Display in game objectives allong with button hints.
/// </summary>
public sealed class ObjectiveUI : MonoBehaviour
{
    /// <summary>
    /// Seconds the text stays up after a change, unless the objective data sets its own duration.
    /// </summary>
    [Tooltip("Duration in seconds that the objective will be displayed when changed.")]
    public float ingameStayDuration = 15;
    public TMPro.TextMeshProUGUI textBox;
    public TInterpolator interpolation;

    [Tooltip("Audio to play when the objective is changed.")]
    public ControlledAudioSourceClip objectiveUpdatedSound;
    public RectTransform iconTransform;

    public float buttonHintSize = 64;

    /// <summary>
    /// `ObjectiveUIPlacement` reads this to snap its anchors while the text is almost invisible.
    /// </summary>
    public float Alpha => interpolation.T;
    
    /// <summary>
    /// Captured in `Awake` as the design-time size, so each `SetText` scales from it instead of
    /// compounding an earlier scale.
    /// </summary>
    private Vector2 iconSize;
    private Rect iconRect;
    /// <summary>
    /// Remaining display time in seconds; a positive value means a timed display is running, and
    /// hiding resets it to zero.
    /// </summary>
    private float t;
    /// <summary>
    /// The data and key are kept so the binding and language handlers can re-run `SetText` without
    /// a new objective event.
    /// </summary>
    private ObjectiveData objectiveData;
    private string currentLocalization;

    private void Awake()
    {
        iconSize = iconTransform.sizeDelta;
        iconRect = iconTransform.rect;
    }

    private void Start()
    {
        // With notify false, `HandleObjectiveChanged` ends by hiding and zeroing `t`, so the
        // objective already set at startup is loaded silently and not shown.
        HandleObjectiveChanged(ObjectiveManager.Objective, false, ObjectiveManager.Instance.latestObjectiveData);
        SubscribeEvents();
    }

    private void Update()
    {
        if (t > 0)
        {
            t -= Time.deltaTime;
            
            // Hiding sets `t` to exactly zero, so the countdown stops after firing once.
            if (t < 0)
            {
                ActivateObjectiveUI(false);
            }
        }
    }

    private void SubscribeEvents()
    {
        // Removes the `OnValueSaved` and `InventoryChanged` handlers first, so calling this again
        // does not register those two twice.
        UnsubscribeEvents();
        
        ObjectiveManager.OnObjectiveChanged += HandleObjectiveChanged;
        SaveManager.OnPreLoad += HandlePreLoad;
        
        // Inventory events are only hooked if a player exists when `Start` runs.
        if (PlayerManager.PlayerExists)
        {
            PlayerManager.Inventory.InventoryChanged += HandleInventoryChanged;
        }

        if (IngameUIManager.PhotoBooth != null)
        {
            // Opening or closing the photo booth hides the objective, whatever the flag value.
            IngameUIManager.PhotoBooth.PhotoBoothActivated += active => ActivateObjectiveUI(false);
        }
        
        IngameUIManager.PauseMenu.OnActivation += HandleMenuActive;
        LocalizationManager.OnLanguageChanged += HandleLanguageChanged;
        SaveManager.Configuration.GameActionSet.OnValueSaved += HandleBindingsChanged;
        InputManager.BindingSourceTypeChanged += HandleBindingSourceChanged;
    }
    
    private void HandleBindingsChanged(string obj)
    {
        // Rebuilds the text so the button hint matches the new bindings.
        SetText(currentLocalization, objectiveData.PlayerAction);
    }

    private void HandleBindingSourceChanged(BindingSourceType obj)
    {
        SetText(currentLocalization, objectiveData.PlayerAction);
    }

    private void HandleLanguageChanged()
    {
        SetText(currentLocalization, objectiveData.PlayerAction);
    }
    
    private void HandlePreLoad()
    {
        ActivateObjectiveUI(false);
    }

    private void HandleObjectiveChanged(string localization, bool notify, ObjectiveData data)
    {
        objectiveData = data;
        currentLocalization = localization;
        // For example, `overrideDuration` with `duration` 5 shows the text for 5 seconds;
        // otherwise the 15-second default applies.
        t = data.overrideDuration ? data.duration : ingameStayDuration;
        SetText(localization, data.PlayerAction);
        
        if (notify)
        {
            objectiveUpdatedSound.SafePlay();
        }
            
        // A silent change hides the UI and clears `t`, so only notified changes appear.
        ActivateObjectiveUI(notify);
    }

    private void SetText(string localization, PlayerAction action)
    {
        // disable element
        textBox.SetText(LocalizationManager.Get(localization), true);
        // The icon stays hidden unless the coroutine finds a sprite glyph, so text without one
        // shows no hint.
        iconTransform.gameObject.SetActive(false);

        if (action != null)
        {
            Canvas.ForceUpdateCanvases();
            // The layout is read in a coroutine after the end of the frame, because `textInfo`
            // must reflect the new text before glyph positions can be used.
            StartCoroutine(CR());
            
            IEnumerator CR()
            {
                yield return new WaitForEndOfFrame();
                
                foreach (TMP_CharacterInfo characterInfo in textBox.textInfo.characterInfo)
                {
                    if (characterInfo.elementType == TMP_TextElementType.Sprite)
                    {
                        // For example, a glyph scale of 1 gives 1, a scale of 0.5 gives 0.75, and
                        // scales above 1 clamp to 1.
                        var oscillationScale = Mathf.Clamp01((1 + characterInfo.scale) / 2);
                    
                        iconTransform.gameObject.SetActive(true);
                        GameObject buttonhint = GetButtonHint(action);

                        Bounds bounds = new Bounds();
                        bounds.SetMinMax(characterInfo.bottomLeft,characterInfo.topRight);

                        var pos = bounds.center;
                        // The horizontal shift is the scaled hint size minus the icon width.
                        pos.x -= oscillationScale * buttonHintSize - iconRect.width;
                        pos.y += oscillationScale * iconRect.height / (3.0f * (characterInfo.lineNumber + 1));
                        
                        iconTransform.anchoredPosition = pos;
                        iconTransform.sizeDelta = iconSize * oscillationScale;
                        
                        SetChild(buttonhint, iconTransform);

                        // Only the first sprite glyph receives the icon.
                        break;
                    }
                }
            }
        }
    }

    private GameObject GetButtonHint(PlayerAction action)
    {
        var sourceType = InputManager.LastBindingSourceType;

        if (sourceType == BindingSourceType.KeyBindingSource || sourceType == BindingSourceType.MouseBindingSource)
        {
            // With keyboard or mouse as the last input, the Up action shows this fixed device
            // mapping instead of its own binding hint.
            if (action == InputManager.GameAction.Up)
            {
                return ButtonHintUtility.GetButtonHint(new DeviceControlMapping(InputDeviceStyle.PlayStationMove, InputControlType.LeftStickUp));
            }          
        }
        
        return ButtonHintUtility.GetButtonHint(action);
    }

    /// <summary>
    /// Frees every existing child to the pool before attaching the new one, so the icon never holds
    /// more than one hint; a null child leaves it empty.
    /// </summary>
    private void SetChild(GameObject child, Transform parent)
    {
        if (parent.childCount > 0)
        {
            foreach (var item in parent.GetChildrenArray())
            {
                PoolManager.Free(item.gameObject);
            }
        }

        if (child != null)
        {
            child.transform.SetParent(parent, false);
        }
    }

    private void UnsubscribeEvents()
    {
        SaveManager.Configuration.GameActionSet.OnValueSaved -= HandleBindingsChanged;
        
        if (PlayerManager.PlayerExists)
        {
            PlayerManager.Inventory.InventoryChanged -= HandleInventoryChanged;
        }
    }

    private void ActivateObjectiveUI(bool state)
    {
        // Unity's overloaded equality makes a destroyed component compare equal to null, so event
        // handlers that fire after destruction return here.
        if (this == null)
        {
            return;
        }
        
        if (state)
        {
            // Empty text fades to zero instead of showing an empty box.
            interpolation.SetTarget(string.IsNullOrEmpty(textBox.text) ? 0 : 1);
        }
        else
        {
            interpolation.SetTarget(0);
            t = 0;
        }
    }
    
    private void HandleInventoryChanged(InventoryUpdateState state)
    {
        switch (state)
        {
            case InventoryUpdateState.Opened:
                ActivateObjectiveUI(true);
                break;
            case InventoryUpdateState.Closed:
                // Closing the inventory leaves a running timed display alone, so it still ends
                // through `Update`.
                if (t <= 0)
                {
                    ActivateObjectiveUI(false);
                }
                break;
        }
    }

    private void HandleMenuActive(bool active)
    {
        if (active)
        {
            ActivateObjectiveUI(true);
        }
        else
        {
            // Same rule as the inventory: a running countdown keeps the text up after the menu
            // closes.
            if (t <= 0)
            {
                ActivateObjectiveUI(false);
            }
        }
    }
}
