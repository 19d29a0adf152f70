/*
 * Rebinds one named action from the game input set for a settings menu entry. Start finds the
 * action, replaces its listen options, registers controls that may not be bound, and hooks the
 * listener callbacks as well as device and config changes. A click starts listening and asks the
 * other entries to become non-interactable. HandleBindingFound screens each press, and the added
 * or rejected callbacks then save the whole set, redraw the hints and stop listening.
 * UpdateVisuals rebuilds the row of button-hint icons from the action's current bindings.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using InControl;
using System.Collections.ObjectModel;
using ZaldeLix;
using ZaldeLix.Persistence;
using ZaldeLix.Utility;
using Figment;

public class InputBindingMenuComponent : ConfigMenuComponent {
    /// <summary>
    /// Config store that holds the serialized binding set. Its value is overwritten on every
    /// binding change, and any change to it redraws the hints.
    /// </summary>
    private ValueStore<string> configuration;

    public string actionName;

    [LocalizationMigration("listeningText")]
    public Localization LOCALIZATION_listeningText;
    [HideInInspector]
    public LocalizationID listeningText;

    public bool useOptions;
    public ListenOptions options;
    private List<GameObject> buttonHints = new List<GameObject>();

    public RectTransform buttonHintPosition;
    public bool growIconsLeft;
    public GameObject dividerObject;

    private InputAction gameAction;
    private PlayerAction action;
    /// <summary>
    /// Presses matching an entry here are refused by HandleBindingFound. Matching relies on
    /// equality between BindingSource values, not on reference identity.
    /// </summary>
    private HashSet<BindingSource> illegalBindings = new HashSet<BindingSource>();

    public bool Listening {
        get {
            // Reports false when the action was not found, so a hidden entry never counts as
            // listening.
            return action != null ? action.IsListeningForBinding : false;
        }
    }
    public override bool IsInteractable {
        get {
            return base.IsInteractable;
        }
        set {
            // While listening, a request to become non-interactable is ignored. This keeps the
            // entry active while the other entries are disabled.
            if (!value && Listening) return;
            base.IsInteractable = value;
        }
    }

    protected override void Start() {
        base.Start();

        configuration = Config as ValueStore<string>;
        configuration.OnValueChanged += HandleConfigValueChange;

        gameAction = InputManager.GameAction;

        action = gameAction[actionName];

        // An unknown actionName hides the entry and skips every subscription below.
        if (action == null) {
            gameObject.SetActive(false);
            return;
        }

        // SetupOptions replaces action.ListenOptions with a new object, so it has to run before
        // the event subscriptions below. Handlers added to the old object would never fire.
        SetupOptions();
        SetupIllegalBindings();

        action.ListenOptions.OnBindingFound += HandleBindingFound;
        action.ListenOptions.OnBindingAdded += HandleBindingAdded;
        action.ListenOptions.OnBindingRejected += HandleBindingRejected;

        InputManager.BindingSourceTypeChanged += HandleBindingSourceTypeChanged;

        InControl.InputManager.OnDeviceAttached += HandleDeviceChange;
        InControl.InputManager.OnDeviceDetached += HandleDeviceChange;

        UpdateVisuals();
    }

    private void HandleDeviceChange(InputDevice device) {
        UpdateVisuals();
    }

    private void HandleConfigValueChange(string configValue) {
        UpdateVisuals();
    }

    /// <summary>
    /// On a real rejection, every other binding of the same source type is removed and the pressed
    /// binding is kept. For example, with keys A and B bound, pressing B again and having it
    /// rejected removes A and leaves only B. After that the set is saved, redrawn and listening
    /// stops, whatever the rejection type.
    /// </summary>
    private void HandleBindingRejected(PlayerAction action, BindingSource binding, BindingSourceRejectionType rejection) {
        if (rejection != BindingSourceRejectionType.None) {
            var type = binding.BindingSourceType;
            // The bindings are copied first because RemoveBinding changes action.Bindings while
            // the loop runs.
            var bindings = new List<BindingSource>(action.Bindings);
            for (var i = 0; i < bindings.Count; i++) {
                var bound = bindings[i];
                if (bound != binding && bound.BindingSourceType == type) {
                    action.RemoveBinding(bound);
                }
            }
        }

        BindingsChanged();

        UpdateVisuals();

        ListenForBinding(false);
    }

    private void BindingsChanged() {
        // Saves the whole action set, not only this action, into the config string.
        configuration.Value = gameAction.Save();
    }

    private void HandleBindingSourceTypeChanged(BindingSourceType bindingSourceType) {
        UpdateVisuals();
    }

    /// <summary>
    /// Keys and controls added here are refused as new bindings. Subclasses can override this to
    /// change the set.
    /// </summary>
    protected virtual void SetupIllegalBindings() {
        illegalBindings.Add(new KeyBindingSource(new Key[] { Key.Escape }));
        illegalBindings.Add(new KeyBindingSource(new Key[] { Key.Backspace }));
        illegalBindings.Add(new KeyBindingSource(new Key[] { Key.PadEnter }));
        illegalBindings.Add(new KeyBindingSource(new Key[] { Key.Return }));

        illegalBindings.Add(new DeviceBindingSource(InputControlType.Back));
        illegalBindings.Add(new DeviceBindingSource(InputControlType.Options));
        illegalBindings.Add(new DeviceBindingSource(InputControlType.LeftStickX));
        illegalBindings.Add(new DeviceBindingSource(InputControlType.Start));
        illegalBindings.Add(new DeviceBindingSource(InputControlType.Plus));
        illegalBindings.Add(new DeviceBindingSource(InputControlType.Minus));
        illegalBindings.Add(new DeviceBindingSource(InputControlType.DPadUp));
        illegalBindings.Add(new DeviceBindingSource(InputControlType.DPadDown));
        illegalBindings.Add(new DeviceBindingSource(InputControlType.DPadRight));
        illegalBindings.Add(new DeviceBindingSource(InputControlType.DPadLeft));
        illegalBindings.Add(new DeviceBindingSource(InputControlType.LeftStickY));
        illegalBindings.Add(new DeviceBindingSource(InputControlType.RightStickX));
        illegalBindings.Add(new DeviceBindingSource(InputControlType.RightStickY));
        illegalBindings.Add(new DeviceBindingSource(InputControlType.DPadX));

        illegalBindings.Add(new DeviceBindingSource(InputControlType.LeftStickUp));
        illegalBindings.Add(new DeviceBindingSource(InputControlType.LeftStickDown));
        illegalBindings.Add(new DeviceBindingSource(InputControlType.LeftStickLeft));
        illegalBindings.Add(new DeviceBindingSource(InputControlType.LeftStickRight));
        illegalBindings.Add(new DeviceBindingSource(InputControlType.LeftStickButton));

        illegalBindings.Add(new DeviceBindingSource(InputControlType.RightStickUp));
        illegalBindings.Add(new DeviceBindingSource(InputControlType.RightStickDown));
        illegalBindings.Add(new DeviceBindingSource(InputControlType.RightStickLeft));
        illegalBindings.Add(new DeviceBindingSource(InputControlType.RightStickRight));
        illegalBindings.Add(new DeviceBindingSource(InputControlType.RightStickButton));

        illegalBindings.Add(new DeviceBindingSource(InputControlType.System));
        illegalBindings.Add(new DeviceBindingSource(InputControlType.Select));
        illegalBindings.Add(new DeviceBindingSource(InputControlType.Menu));
        illegalBindings.Add(new DeviceBindingSource(InputControlType.Pause));
        illegalBindings.Add(new DeviceBindingSource(InputControlType.Share));
        illegalBindings.Add(new DeviceBindingSource(InputControlType.Home));
        illegalBindings.Add(new DeviceBindingSource(InputControlType.View));
        illegalBindings.Add(new DeviceBindingSource(InputControlType.Power));
        illegalBindings.Add(new DeviceBindingSource(InputControlType.Capture));

        illegalBindings.Add(new DeviceBindingSource(InputControlType.TouchPadButton));
        illegalBindings.Add(new DeviceBindingSource(InputControlType.TouchPadXAxis));
        illegalBindings.Add(new DeviceBindingSource(InputControlType.TouchPadYAxis));
    }

    protected override void UpdateVisuals(bool instant = false) {
        base.UpdateVisuals(instant);

        // Old hints go back to the pool when they came from it and are destroyed otherwise. The
        // list is then rebuilt from scratch.
        foreach (var hint in buttonHints) {
            if (PoolManager.Contains(hint)) {
                PoolManager.Free(hint);
            } else {
                Destroy(hint);
            }
        }

        buttonHints.Clear();

        // Buttons
        AddButtons(ref buttonHints, 2, BindingSourceType.KeyBindingSource, BindingSourceType.MouseBindingSource);

        if (InputManager.HasGamePad) {
            // Divider
            buttonHints.Add(dividerObject != null ? Instantiate(dividerObject) : null);
            AddButtons(ref buttonHints, 2, BindingSourceType.DeviceBindingSource);
        }

        // Each hint is moved by the holder width times its index, and negatively when
        // growIconsLeft is set. For example, with width 40, the hint at index 3 moves 120 to the
        // right, or 120 to the left. Null slots are skipped but still use up their index.
        var offset = buttonHintPosition.sizeDelta.x;
        offset = growIconsLeft ? offset * -1 : offset;

        for (int i = 0; i < buttonHints.Count; i++) {
            var hint = buttonHints[i];
            if (hint == null) continue;

            var trans = hint.transform;

            trans.SetParent(buttonHintPosition, false);
            trans.localPosition += (Vector3Utility.right * offset * i);
        }
    }

    /// <summary>
    /// Adds the hints for every given source type, then pads with dot placeholders up to maxCount.
    /// With maxCount 2 and one hint found, one dot is added. Extra hints beyond maxCount are kept,
    /// not cut off.
    /// </summary>
    private void AddButtons(ref List<GameObject> list, int maxCount, params BindingSourceType[] types) {
        var buttons = new List<GameObject>();

        foreach (var t in types) {
            buttons.AddRange(ButtonHintUtility.GetButtonHints(action, t, ButtonHintUtility.PlaceHolderStrategy.PlaceHolder));
        }

        list.AddRange(buttons);

        for (int i = buttons.Count; i < maxCount; i++) {
            list.Add(ButtonHintUtility.GetPlaceHolder(ButtonHintUtility.PlaceHolderStrategy.Dot));
        }
    }

    private void HandleBindingAdded(PlayerAction action, BindingSource binding) {
        ListenForBinding(false);
        BindingsChanged();
        UpdateVisuals();
    }

    /// <summary>
    /// Returning false tells the listener not to add the press. Key and mouse bindings share one
    /// limit, MaxAllowedBindingsPerType. With a limit of 2 and one key plus one mouse binding
    /// already set, a new key press removes the first key-or-mouse binding until the total is below
    /// 2, which leaves room for the new one. A limit of 0 turns eviction off.
    /// </summary>
    protected virtual bool HandleBindingFound(PlayerAction action, BindingSource binding) {
        var type = binding.BindingSourceType;
        var keyMouseCount = action.CountBindingsOfType(BindingSourceType.KeyBindingSource);
        var illegal = illegalBindings.Contains(binding);
        var mouseCount = action.CountBindingsOfType(BindingSourceType.MouseBindingSource);

        if (binding.BindingSourceType == BindingSourceType.KeyBindingSource
        || binding.BindingSourceType == BindingSourceType.MouseBindingSource) {
            Func<bool> hasBothMax = () => (action.CountBindingsOfType(BindingSourceType.KeyBindingSource) +
                                          action.CountBindingsOfType(BindingSourceType.MouseBindingSource)) >= options.MaxAllowedBindingsPerType;

            if (!illegal && options.MaxAllowedBindingsPerType > 0
                && hasBothMax()) {
                // Remove first keyboard bindings until we are able to add again
                while (hasBothMax()) {
                    action.RemoveFirstBindingOfTypes(BindingSourceType.KeyBindingSource, BindingSourceType.MouseBindingSource);
                }
            }
        }

        // Eviction is skipped when the binding is illegal, so an illegal press leaves existing
        // bindings in place.

        if (illegal) {
            // Stop listening
            ListenForBinding(false);
        }

        return !illegal;
    }

    private void SetupOptions() {
        // When useOptions is off, a default BindingListenOptions is used unchanged.
        // HandleBindingFound still reads the limit from the serialized options, though.
        var actionOptions = new BindingListenOptions();

        if (useOptions) {
            actionOptions.IncludeControllers = options.IncludeControllers;
            actionOptions.IncludeUnknownControllers = options.IncludeUnknownControllers;
            actionOptions.IncludeNonStandardControls = options.IncludeNonStandardControls;
            actionOptions.IncludeMouseButtons = options.IncludeMouseButtons;
            actionOptions.IncludeKeys = options.IncludeKeys;
            actionOptions.IncludeModifiersAsFirstClassKeys = options.IncludeModifiersAsFirstClassKeys;
            actionOptions.MaxAllowedBindings = options.MaxAllowedBindings;
            actionOptions.MaxAllowedBindingsPerType = options.MaxAllowedBindingsPerType;
            actionOptions.AllowDuplicateBindingsPerSet = options.AllowDuplicateBindingsPerSet;
            actionOptions.UnsetDuplicateBindingsOnSet = options.UnsetDuplicateBindingsOnSet;
            actionOptions.RejectRedundantBindings = options.RejectRedundantBindings;
        }

        action.ListenOptions = actionOptions;
    }

    private void ListenForBinding(bool listen) {
        if (listen) {
            // While listening, the button shows its normal label followed by the listening text.
            // Stopping restores the normal label.
            string text = LocalizationManager.Get(LOCALIZATION_text) + " " + LocalizationManager.Get(LOCALIZATION_listeningText);
            SetButtonText(text);

            action.ListenForBinding();
            RequestAllInteractable(false);
        } else {
            SetButtonText();
            action.StopListeningForBinding();
            RequestAllInteractable(true);
        }
    }

    public override void OnButtonClick() {
        // Clicks during listening are ignored, so a second click cannot restart the listener.
        if (!Listening) {
            base.OnButtonClick();
            ListenForBinding(true);
        }
    }

    private bool CompareWithDefaultBindings() {
        ReadOnlyCollection<BindingSource> current = action.Bindings;
        List<BindingSource> defaults = action.defaultBindings;

        if (current.Count != defaults.Count) return false;

        for (int i = 0; i < current.Count; i++) {
            for (int j = 0; j < defaults.Count; j++) {
                if (current[i] != defaults[j]) {
                    return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Serializable settings for the inspector. SetupOptions copies them field by field into the
    /// listener options when useOptions is set.
    /// </summary>
    [Serializable]
    public class ListenOptions {
        public bool IncludeUnknownControllers;
        public uint MaxAllowedBindings;
        public bool AllowDuplicateBindingsPerSet;

        public bool IncludeControllers = true;
        public bool IncludeNonStandardControls = true;
        public bool IncludeMouseButtons = true;
        public bool IncludeKeys = true;
        public bool IncludeModifiersAsFirstClassKeys = true;
        public uint MaxAllowedBindingsPerType = 2;
        public bool UnsetDuplicateBindingsOnSet = true;
        public bool RejectRedundantBindings = true;
    }
}
