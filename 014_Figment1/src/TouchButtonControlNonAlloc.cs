/*
 * InControl touch button extended with tablet offset and size, an alternate target for the
 * Oriental binding style, optional mirroring driven by a saved setting, and safe-area-aware
 * placement. Awake records baseOffset, the reference offset before safe-area adjustment.
 * CreateControl applies the device and style settings, recomputes Offset from baseOffset, creates
 * the sprite once, registers with InputManager and finally raises OnControlCreated, which
 * TouchControlAnimator uses to capture its initial scale. Orientation changes and mirroring
 * recompute Offset from baseOffset the same way.
 */
using ZaldeLix.Utility;
using InControl;
using System.Collections.Generic;
using UnityEngine;

using Touch = InControl.Touch;

public class TouchButtonControlNonAlloc : TouchButtonControl, ITouchControlNonAlloc
{
    /// <summary>
    /// After CreateControl this holds just the button's sprite.
    /// </summary>
    public List<TouchSprite> TouchSprites { get; private set; } = new List<TouchSprite>();

    /// <summary>
    /// Backing store for OnControlCreated, invoked as the last step of CreateControl.
    /// </summary>
    private readonly SafeAction onControlCreated = new SafeAction();

    [SerializeField] private TouchControlType type;

    public TouchControlType ControlType
    {
        get => type;
    }

    public TouchControlAnimator Animator { get; private set; }

    public Transform Transform
    {
        get => base.transform;
    }

    public Vector2 ControlOffset
    {
        get => base.Offset;
    }

    public TouchControl Control
    {
        get => this;
    }

    public event System.Action OnControlCreated
    {
        add => onControlCreated.Subscribe(value);
        remove => onControlCreated.Unsubscribe(value);
    }

    [InspectorButton]
    private void SetDirty()
    {
        button.Dirty = true;
        dirty = true;
    }

    [InspectorButton]
    private void SwapToTablet()
    {
        // Swaps the live and tablet values instead of overwriting, so running it twice restores
        // the originals.
        Vector2 offset = Offset;
        Offset = tabletOffset;
        tabletOffset = offset;

        Vector2 size = button.Size;
        button.Size = tabletSize;
        tabletSize = size;
    }

    public override void CreateControl()
    {
        if (MobileManager.IsTablet)
        {
            if (useTabletOffset)
            {
                // This Offset is overwritten by the safe-area recompute below. The tablet offset
                // still takes effect because Awake put it into baseOffset.
                Offset = tabletOffset;
            }
            if (useTabletSize)
            {
                button.Size = tabletSize;
            }
        }

        if (InputManager.BindingStyle == BindingStyle.Oriental)
        {
            target = OrientalTarget;
        }

        if (canBeMirrored)
        {
            // Applies the saved setting once before subscribing, so the initial layout matches it;
            // OnMirrorControls ignores values equal to the current state.
            OnMirrorControls(SaveManager.Configuration.MirrorControls);
            SaveManager.Configuration.MirrorControls.OnValueChanged += OnMirrorControls;
        }

        Offset = TouchUtility.GetSafeAreaOffset(baseOffset, OffsetUnitType, Anchor);

        // The sprite is created only once; later CreateControl calls reuse it.
        if (!button.Ready)
        {
            button.Create("Button", transform, 1000);
        }
        Animator = GetComponent<TouchControlAnimator>();

        TouchSprites.Clear();
        TouchSprites.Add(button);

        // Resets scale before the animator captures it, so an animation interrupted mid-scale is
        // not recorded as the base size.
        transform.localScale = Vector3.one;
        InputManager.RegisterTouchControl(this);

        onControlCreated.Invoke();
    }

    public override void DestroyControl()
    {
        // If a touch is still held, it is ended and one more state is submitted at the tick after
        // the last one seen, using the last delta time, so the release reaches the button state.
        if (currentTouch != null)
        {
            transform.localScale = Vector3.one;
            TouchEnded(currentTouch);
            SubmitControlState(prevUpdateTick + 1, prevDeltaTime);
        }
    }

    /// <summary>
    /// Recorded by SubmitControlState for use by DestroyControl.
    /// </summary>
    private ulong prevUpdateTick;
    private float prevDeltaTime;

    private bool isMirrored = false;

    [SerializeField] private ButtonTarget OrientalTarget;
    [SerializeField] private bool canBeMirrored;

    [Header("Tablet Settings")]
    [SerializeField] private bool useTabletOffset;
    [SerializeField] private TouchUnitType tabletOffsetType;
    [SerializeField] private Vector2 tabletOffset;
    [SerializeField] private bool useTabletSize;
    [SerializeField] private TouchUnitType tabletSizeType;
    [SerializeField] private Vector2 tabletSize;

    private Vector2 baseOffset;

    public override void TouchBegan(Touch touch)
    {
        base.TouchBegan(touch);

        // The animation plays only if the base call took this touch as the one pressing the
        // button.
        if (ButtonState && currentTouch == touch && Animator != null)
        {
            Animator.StartAnimating(TouchControlAnimationType.ButtonPressed, false);
        }
    }

    public override void SubmitControlState(ulong updateTick, float deltaTime)
    {
        base.SubmitControlState(updateTick, deltaTime);

        prevUpdateTick = updateTick;
        prevDeltaTime = deltaTime;
    }

    private void Awake()
    {
        // On tablets with a tablet offset, that offset becomes the reference; otherwise the
        // authored Offset is used.
        if (MobileManager.IsTablet && useTabletOffset)
        {
            baseOffset = tabletOffset;
        }
        else
        {
            baseOffset = Offset;
        }

        InputManager.DeviceOrientationChanged += OnDeviceOrientationChanged;
    }

    private void OnDeviceOrientationChanged(DeviceOrientation orientation)
    {
        Offset = TouchUtility.GetSafeAreaOffset(baseOffset, OffsetUnitType, Anchor);
    }

    private void OnMirrorControls(bool mirror)
    {
        if (mirror == isMirrored)
        {
            return;
        }

        // Flips the x of both offsets and mirrors the anchor. For example, a baseOffset of (40,
        // 20) becomes (-40, 20). Applying the opposite value later flips it back.
        Offset = new Vector2(-Offset.x, Offset.y);
        baseOffset = new Vector2(-baseOffset.x, baseOffset.y);
        Anchor = TouchUtility.GetMirroredAnchor(Anchor);
        isMirrored = mirror;
        Offset = TouchUtility.GetSafeAreaOffset(baseOffset, OffsetUnitType, Anchor);
        ConfigureControl();
    }
}
