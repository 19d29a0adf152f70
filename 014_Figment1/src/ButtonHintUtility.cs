/*
 * Turns input bindings into on-screen button-hint art. Each hint is a pooled instance of a prefab,
 * looked up in DeviceMappings by a DeviceControlMapping (device style plus control type);
 * InitializeDeviceMappings fills that dictionary from the button-hints asset bundle. GetButtonHint
 * for an action tries touch art first, then walks the action's regular bindings of the requested
 * source type and hands each to a device, key or mouse overload. Devices take their style from the
 * first known attached device, while keys and mice share one keyboard prefab whose text is set to
 * a localized or built-in label. When nothing matches, the PlaceHolderStrategy picks the result.
 */
using InControl;
using UnityEngine;
using System.Collections.Generic;
using System;
using InControl.UnityDeviceProfiles;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

public static class ButtonHintUtility {
    /// <summary>
    /// Chooses what the hint methods return when no art matches: the (Unknown, None) placeholder
    /// prefab, the (Unknown, Power) dot prefab, or null.
    /// </summary>
    public enum PlaceHolderStrategy {
        PlaceHolder,
        Dot,
        Null
    };

    /// <summary>
    /// Style used for keyboard-class device bindings, and for other device bindings when no known
    /// attached device exists.
    /// </summary>
    const InputDeviceStyle FALLBACK_DEVICE_STYLE = InputDeviceStyle.XboxOne;

    /// <summary>
    /// Compares keys by enum value and hashes each key as its underlying integer, for use by
    /// keyLookup.
    /// </summary>
    private class KeyComparer : IEqualityComparer<Key> {
        public bool Equals(Key x, Key y) {
            return x == y;
        }

        public int GetHashCode(Key obj) {
            return (int)obj;
        }
    }

    private class MouseComparer : IEqualityComparer<Mouse> {
        public bool Equals(Mouse x, Mouse y) {
            return x == y;
        }

        public int GetHashCode(Mouse obj) {
            return (int)obj;
        }
    }

    /// <summary>
    /// Map each Key and Mouse value to its localization key; the static constructor builds them
    /// once.
    /// </summary>
    private static Dictionary<Key, string> keyLookup;
    private static Dictionary<Mouse, string> mouseLookup;
    const string KEY_LOOKUP_PREFIX = "KEYCODE_";
    const string MOUSE_LOOKUP_PREFIX = "MOUSECODE_";
    const string BUTTONS_PATH = "ButtonHints/";
    const string PLACEHOLDER = "PLACEHOLDER";

    /// <summary>
    /// For example, Key.LeftArrow gets "KEYCODE_LEFTARROW" and Mouse.LeftButton gets
    /// "MOUSECODE_LEFTBUTTON". If two enum names share a value, the indexer assignment keeps the
    /// later name.
    /// </summary>
    static ButtonHintUtility() {
        keyLookup = new Dictionary<Key, string>(new KeyComparer());
        mouseLookup = new Dictionary<Mouse, string>(new MouseComparer());

        string keycodeTemplate = "{0}{1}";
        foreach(Key key in Enum.GetValues(typeof(Key))) {
            keyLookup[key] = string.Format(keycodeTemplate, KEY_LOOKUP_PREFIX, key.ToString().ToUpper());
        }
        foreach(Mouse mouse in Enum.GetValues(typeof(Mouse))) {
            mouseLookup[mouse] = string.Format(keycodeTemplate, MOUSE_LOOKUP_PREFIX, mouse.ToString().ToUpper());
        }
    }

    /// <summary>
    /// Stored by callers; within this class it is read only by IsBindingSourceTypeDirty.
    /// </summary>
    public static BindingSourceType LastBindingSourceType { get; set; }

    /// <summary>
    /// True when the set's last input type differs from the stored one, which means hints on screen
    /// were built for another input type.
    /// </summary>
    public static bool IsBindingSourceTypeDirty(PlayerActionSet set) {
        return LastBindingSourceType != set.LastInputType;
    }

    /// <summary>
    /// Returns the Art representing the device type and binding source.
    /// </summary>
    public static GameObject GetButtonHint(PlayerAction action, BindingSourceType bindingSourceType, PlaceHolderStrategy placeholderType = PlaceHolderStrategy.PlaceHolder) {

        // Touch art is tried only when touch input is enabled, and a null result falls through to
        // the binding search below.
        if(bindingSourceType == BindingSourceType.TouchBindingSource && InputManager.TouchEnabled) {
            GameObject touchButton = GetTouchButton(action);

            if(touchButton != null) {
                return touchButton;
            }
        }

        List<BindingSource> bindingSources = action.regularBindings;

        // Mouse bindings are drawn with the same keyboard art, so when keys are requested, an
        // action with no key binding shows its mouse binding instead.
        if (bindingSourceType == BindingSourceType.KeyBindingSource && !ContainsBindingSourceType(bindingSources, BindingSourceType.KeyBindingSource)) {
            bindingSourceType = BindingSourceType.MouseBindingSource;
        }

        // The first binding of the chosen type that yields art wins. Bindings without art are
        // skipped and do not end the search.
        for(int i = 0; i < bindingSources.Count; i++) {
            if(bindingSources[i].BindingSourceType == bindingSourceType) {
                GameObject hintPrefab = GetButtonHint(bindingSources[i]);
                if(hintPrefab != null) {
                    return hintPrefab;
                }
            }
        }

        return GetPlaceHolder(placeholderType);
    }

    /// <summary>
    /// Linear scan; an empty list returns false.
    /// </summary>
    public static bool ContainsBindingSourceType(List<BindingSource> bindingSources, BindingSourceType bindingSourceType) {
        foreach(BindingSource source in bindingSources) {
            if(source.BindingSourceType == bindingSourceType) {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Returns the Art representing the current device type and binding source.
    /// </summary>
    public static GameObject GetButtonHint(PlayerAction action) {
        // Uses InputManager.LastBindingSourceType, not this class's LastBindingSourceType
        // property.
        return GetButtonHint(action, InputManager.LastBindingSourceType, PlaceHolderStrategy.PlaceHolder);
    }

    /// <summary>
    /// Returns the Art representing a particular device type and binding source.
    /// </summary>
    public static List<GameObject> GetButtonHints(PlayerAction action, BindingSourceType type, PlaceHolderStrategy placeholderType = PlaceHolderStrategy.PlaceHolder) {

        // Unlike the single-hint overload, there is no touch or key-to-mouse fallback. The list
        // holds one entry per binding of exactly this type, in binding order. Entries can be null
        // under the Null strategy or when placeholder art is missing, and an action with no
        // bindings of this type yields an empty list.
        List<GameObject> prefabs = new List<GameObject>();

        List<BindingSource> bindingSources = action.regularBindings;

        for(int i = 0 ; i < bindingSources.Count; i++) {
            if(bindingSources[i].BindingSourceType == type) {
                GameObject hintPrefab = GetButtonHint(bindingSources[i]);
                if(hintPrefab != null)
                    prefabs.Add(hintPrefab);
                else
                    prefabs.Add(GetPlaceHolder(placeholderType));
            }
        }

        return prefabs;
    }

    /// <summary>
    /// The lookup goes through DeviceControlMapping equality, so art registered for one Xbox or
    /// PlayStation style also serves the other styles of its family. Returns null when no art is
    /// registered.
    /// </summary>
    public static GameObject GetButtonHint(DeviceControlMapping deviceMapping) {
        if (DeviceMappings.TryGetValue(deviceMapping, out DeviceControlArt control)) {
            GameObject hintPrefab = LoadButtonResource(control);
            
            if(hintPrefab != null)
                return hintPrefab;
        }

        return null;
    }

    /// <summary>
    /// Dispatches on the reported source type to the typed overloads; any other source type gets no
    /// hint.
    /// </summary>
    static GameObject GetButtonHint(BindingSource bindingSource) {
        switch (bindingSource.BindingSourceType) {
            case BindingSourceType.DeviceBindingSource: {
                return GetButtonHint(bindingSource as DeviceBindingSource);
            }
            case BindingSourceType.KeyBindingSource : {
                return GetButtonHint(bindingSource as KeyBindingSource);
            }
            case BindingSourceType.MouseBindingSource : {
                return GetButtonHint(bindingSource as MouseBindingSource);
            }
            default: {
                return null;
            }
        }
    }

    /// <summary>
    /// Uses the Unknown style, the same style that the touch art and the placeholders are
    /// registered under.
    /// </summary>
    static GameObject GetButtonHint(UnknownDeviceBindingSource touchBinding) {
        return GetButtonHint(new DeviceControlMapping(InputDeviceStyle.Unknown, touchBinding.Control.Control));
    }

    static GameObject GetButtonHint(DeviceBindingSource deviceBinding) {

        InputDeviceStyle deviceStyle = GetDeviceStyle(deviceBinding);
        InputControlType inputControlType = deviceBinding.Control;

        return GetButtonHint(new DeviceControlMapping(deviceStyle, inputControlType));
    }

    /// <summary>
    /// Keyboard-class bindings always get the fallback style. Other bindings take the style of the
    /// first device in InputManager.Devices that is both known and attached, whichever device the
    /// binding belongs to.
    /// </summary>
    static InputDeviceStyle GetDeviceStyle(DeviceBindingSource deviceBinding) {
        if (deviceBinding.DeviceClass != InputDeviceClass.Keyboard) {
            var devices = InputManager.Devices;

            if (devices != null) {
                foreach (var device in devices) {
                    if (device.IsKnown && device.IsAttached) {
                        return device.DeviceStyle;
                    }
                }
            }
        }

        return FALLBACK_DEVICE_STYLE;
    }

    /// <summary>
    /// Removes spaces, so "Left Stick" becomes "LeftStick".
    /// </summary>
    static string CleanUpDeviceBindingName(DeviceBindingSource deviceBinding) {
        return deviceBinding.Name.Replace(" ", "");
    }

    /// <summary>
    /// Returns the handle of the first known device that exposes the binding's control, attached or
    /// not, or an empty string if there is none.
    /// </summary>
    static string MapUnboundDevice(DeviceBindingSource deviceBinding) {
        var devices = InputManager.Devices;

        if (devices != null) {
            foreach (var device in devices) {
                if (device.IsKnown) {
                    InputControl control = device.GetControl(deviceBinding.Control);

                    if (control != null) {
                        return control.Handle;
                    }
                }
            }
        }

        return "";
    }

    /// <summary>
    /// Upper-cases with the invariant culture, then maps any name containing XINPUT to "XBOX"; for
    /// example, "XInput Controller" becomes "XBOX".
    /// </summary>
    static string CleanUpDeviceName(string deviceName) {
        deviceName = deviceName.ToUpper(System.Globalization.CultureInfo.InvariantCulture);

        if(deviceName.Contains("XINPUT")) {
            return "XBOX";
        }

        return deviceName;
    }

    /// <summary>
    /// For each key in the combination, a non-empty localized string for its KEYCODE_ key wins;
    /// otherwise KeyToString supplies the label. Parts are joined with " + ", so with no
    /// localization, Control plus S gives "Ctrl + S", which PrettyPrintVariableName leaves
    /// unchanged.
    /// </summary>
    static GameObject GetButtonHint(KeyBindingSource keyBinding) {
        StringBuilder sb = new StringBuilder();
        for(int i = 0; i < keyBinding.Control.IncludeCount; i++) {
            if(i != 0)
                sb.Append(" + ");

            // Last minute check for special mappings
            string result = null;

            if(keyLookup.TryGetValue(keyBinding.Control.GetInclude(i), out string code)) {
                result = LocalizationManager.Get(code, null, false);
            }

            if(string.IsNullOrEmpty(result)) {
                sb.Append(KeyToString(keyBinding.Control.GetInclude(i)));
            }
            else {
                sb.Append(result);
            }
        }

        return GetKeyboardButton(PrettyPrintVariableName(sb.ToString()));
    }

    /// <summary>
    /// Gives numbered labels for the mouse buttons and direction labels for the wheel; any other
    /// value falls back to its enum name.
    /// </summary>
    public static string MouseToString(Mouse key) {
        switch(key) {
            case Mouse.LeftButton:
                return "Mouse 1";
            case Mouse.RightButton:
                return "Mouse 2";
            case Mouse.MiddleButton:
                return "Mouse 3";
            case Mouse.Button4:
                return "Mouse 4";
            case Mouse.Button5:
                return "Mouse 5";
            case Mouse.Button6:
                return "Mouse 6";
            case Mouse.Button7:
                return "Mouse 7";
            case Mouse.Button8:
                return "Mouse 8";
            case Mouse.Button9:
                return "Mouse 9";
            case Mouse.PositiveScrollWheel:
                return "Scroll Up";
            case Mouse.NegativeScrollWheel:
                return "Scroll Down";
            default:
                return key.ToString();
        }
    }

    /// <summary>
    /// Gives short or symbolic labels. Keypad digits share labels with top-row digits, arrows
    /// become triangle glyphs, and unlisted keys use their enum name.
    /// </summary>
    public static string KeyToString(Key key) {
        switch(key) {
            case Key.Control:
                return "Ctrl";
            case Key.LeftControl:
                return "LeftCtrl";
            case Key.RightControl:
                return "RightCtrl";
            case Key.Escape:
                return "ESC";
            case Key.Backquote:
                return "`";
            case Key.Key0:
                return "0";
            case Key.Key1:
                return "1";
            case Key.Key2:
                return "2";
            case Key.Key3:
                return "3";
            case Key.Key4:
                return "4";
            case Key.Key5:
                return "5";
            case Key.Key6:
                return "6";
            case Key.Key7:
                return "7";
            case Key.Key8:
                return "8";
            case Key.Key9:
                return "9";
            case Key.Minus:
                return "-";
            case Key.Equals:
                return "=";
            case Key.LeftBracket:
                return "[";
            case Key.RightBracket:
                return "]";
            case Key.Backslash:
                return "\\";
            case Key.Semicolon:
                return ";";
            case Key.Quote:
                return "\"";
            case Key.Comma:
                return ",";
            case Key.Period:
                return ".";
            case Key.Slash:
                return "/";
            case Key.Insert:
                return "Ins";
            case Key.Delete:
                return "Del";
            case Key.Pad0:
                return "0";
            case Key.Pad1:
                return "1";
            case Key.Pad2:
                return "2";
            case Key.Pad3:
                return "3";
            case Key.Pad4:
                return "4";
            case Key.Pad5:
                return "5";
            case Key.Pad6:
                return "6";
            case Key.Pad7:
                return "7";
            case Key.Pad8:
                return "8";
            case Key.Pad9:
                return "9";
            case Key.LeftArrow:
                return "◀";
            case Key.RightArrow:
                return "▶";
            case Key.DownArrow:
                return "▼";
            case Key.UpArrow:
                return "▲";
            default:
                return key.ToString();
        }
    }

    /// <summary>
    /// Follows the same localize-then-fallback order as key bindings, using a MOUSECODE_ key, and
    /// puts the label on the keyboard art.
    /// </summary>
    static GameObject GetButtonHint(MouseBindingSource mouseBinding) {
        string result = null;

        if(mouseLookup.TryGetValue(mouseBinding.Control, out string code)) {
            result = LocalizationManager.Get(code, null, false);
        }

        if(string.IsNullOrEmpty(result)) {
            result = MouseToString(mouseBinding.Control);
        }

        return GetKeyboardButton(PrettyPrintVariableName(result));
    }

    /// <summary>
    /// Inserts a line break before an uppercase letter that starts a lowercase run, except at the
    /// first character. Tracing "LeftCtrl": at C followed by t a break is added, giving
    /// "Left\nCtrl", and "Scroll Up" becomes "Scroll \nUp". Empty input returns empty, and a single
    /// character returns itself.
    /// </summary>
    static string PrettyPrintVariableName(string name) {
        StringBuilder prettified = new StringBuilder();

        char theLastCharacter = '\0';
        if(name.Length > 0) {
            theLastCharacter = name[0];
        }

        // theLastCharacter holds name[i - 1] and is appended one step late, so the break lands
        // before it; the final character is appended after the loop.
        for(int i = 1; i < name.Length; i++) {
            if(i != 1 && char.IsUpper(theLastCharacter) && char.IsLower(name[i])) {
                prettified.Append('\n');
            }
            prettified.Append(theLastCharacter);
            theLastCharacter = name[i];
        }

        if(name.Length > 0) {
            prettified.Append(theLastCharacter);
        }

        return prettified.ToString();
    }

    /// <summary>
    /// Every key and mouse button shares the (Keyboard, None) art, and the label goes into the
    /// first TextMeshProUGUI under it. Returns null when that art is missing.
    /// </summary>
    static GameObject GetKeyboardButton(string keyDisplayName) {
        GameObject keyboardAsset = LoadButtonResource(new DeviceControlMapping(InputDeviceStyle.Keyboard, InputControlType.None));

        if(keyboardAsset != null) {
            var text = keyboardAsset.GetComponentInChildren<TMPro.TextMeshProUGUI>();
            if(text != null)
                text.text = keyDisplayName;
        }

        return keyboardAsset;
    }

    /// <summary>
    /// Maps particular actions to fixed touch control types on the Unknown style, and any other
    /// action to Action1. Returns null when no art is registered, which lets GetButtonHint fall
    /// back to bindings.
    /// </summary>
    public static GameObject GetTouchButton(PlayerAction action) {
        InputControlType type;

        if(action == InputManager.GameAction.Dodge) {
            type = InputControlType.Action2;
        }
        else if(action == InputManager.GameAction.Attack) {
            type = InputControlType.Action3;
        }
        else if(action == InputManager.MenuAction.Select) {
            type = InputControlType.Select;
        }
        else if(action == InputManager.MenuAction.Up) {
            type = InputControlType.Start;
        }
        else {
            type = InputControlType.Action1;
        }

        return GetButtonHint(new DeviceControlMapping(InputDeviceStyle.Unknown, type));
    }

    /// <summary>
    /// Only PlaceHolder and Dot load art; Null and any unlisted value give null.
    /// </summary>
    public static GameObject GetPlaceHolder(PlaceHolderStrategy type) {
        switch(type) {
            case PlaceHolderStrategy.PlaceHolder: {
                return LoadButtonResource(new DeviceControlMapping(InputDeviceStyle.Unknown, InputControlType.None));
            }
            case PlaceHolderStrategy.Dot: {
                return LoadButtonResource(new DeviceControlMapping(InputDeviceStyle.Unknown, InputControlType.Power));
            }
            case PlaceHolderStrategy.Null: {
                return null;
            }
            default: {
                return null;
            }
        }
    }

    /// <summary>
    /// Each successful call allocates a new pooled instance, and nothing in this class returns it
    /// to the pool.
    /// </summary>
    private static GameObject LoadButtonResource(DeviceControlMapping mapping) {
        if (DeviceMappings.TryGetValue(mapping, out DeviceControlArt control)) {
            GameObject hintPrefab = LoadButtonResource(control);

            if(hintPrefab != null)
                return hintPrefab;
        }

        return null;
    }

    private static GameObject LoadButtonResource(DeviceControlArt deviceControlArt) {
        if (deviceControlArt != null)
            return CreateInstance(deviceControlArt.gameObject);
        else
            return null;
    }

    /// <summary>
    /// Copies important information from the common art onto the button hint.
    /// </summary>
    private static GameObject CreateInstance(GameObject prefab) {
        // The RectTransform casts throw InvalidCastException if the prefab or the instance lacks a
        // RectTransform. Copying scale, rotation, anchors and offsets gives the allocated object
        // the prefab's layout, whatever state it arrives in.
        GameObject buttonInstance = PoolManager.Allocate(prefab);

        RectTransform buttonRect = (RectTransform) buttonInstance.transform;
        RectTransform prefabRect = (RectTransform) prefab.transform;

        buttonRect.localScale = prefabRect.localScale;
        buttonRect.rotation = prefabRect.rotation;
        buttonRect.anchorMax = prefabRect.anchorMax;
        buttonRect.anchorMin = prefabRect.anchorMin;
        buttonRect.offsetMax = prefabRect.offsetMax;
        buttonRect.offsetMin = prefabRect.offsetMin;
        
        return buttonInstance;
    }

    /// <summary>
    /// Use this to specify which Art maps to
    /// which device control mapping.
    /// </summary>
    public static Dictionary<DeviceControlMapping, DeviceControlArt> DeviceMappings {
        // InitializeDeviceMappings assigns the field before its first await, so this getter
        // returns a non-null dictionary at once. Entries appear only when the bundle load
        // completes, and lookups before then miss.
        get {
            if(deviceMappings == null) {
                InitializeDeviceMappings();
            }
            return deviceMappings;
        }
    }

    [InitializeAssets]
    public static async Task InitializeDeviceMappings() {
        // Each call replaces the dictionary, so a second call discards the earlier entries until
        // its own load finishes.
        deviceMappings = new Dictionary<DeviceControlMapping, DeviceControlArt>();

        try {
            var buttonHintAssets = await PersistentUIManager.Instance.buttonHintsBundle.LoadAllAssets<GameObject>();
            
            // Assets that are null or lack a DeviceControlArt are skipped. Keys use
            // DeviceControlMapping equality, so two arts with equivalent mappings, such as
            // PlayStation3 and PlayStation4 art for the same control, collide and the later asset
            // wins.
            foreach(var asset in buttonHintAssets) {
                if(asset == null)
                    continue;

                var deviceControlArt = asset.GetComponent<DeviceControlArt>();
                if(deviceControlArt == null)
                    continue;

                deviceMappings[deviceControlArt.mapping] = deviceControlArt;
            }
        } catch (Exception e) {
            ZaldeLix.BedLog.LogError(typeof(ButtonHintUtility), e);
        }
    }

    static string[] devicesBuffer = null;

    /// <summary>
    /// Null until the first DeviceMappings access or InitializeDeviceMappings call.
    /// </summary>
    private static Dictionary<DeviceControlMapping, DeviceControlArt> deviceMappings;
}
