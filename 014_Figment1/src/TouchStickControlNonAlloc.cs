/*
 * Extends an InControl touch stick with tablet overrides for offset, sprite sizes and knob range,
 * safe-area placement, left/right mirroring driven by a saved configuration flag, and a creation
 * event. CreateControl applies the tablet and mirror settings, recomputes the offset from the
 * baseOffset chosen in Awake, creates the ring and knob sprites, registers with the input manager
 * and then raises OnControlCreated. The last submitted tick and delta time are kept so
 * DestroyControl can submit one more state to end an active touch. ITouchControlNonAlloc exposes
 * what the scaling components read.
 */
using ZaldeLix.Utility;
using InControl;
using System.Collections.Generic;
using UnityEngine;

public class TouchStickControlNonAlloc : TouchStickControl, ITouchControlNonAlloc
{
    [Header("Tablet Settings")]
    [SerializeField]
    private bool useTabletOffset;
    [SerializeField]
    private TouchUnitType tabletOffsetType;
    [SerializeField]
    private Vector2 tabletOffset;

    [SerializeField]
    private bool useTabletSize;
    [SerializeField]
    private TouchUnitType tabletSizeType;
    [SerializeField]
    private Vector2 tabletKnobSize;
    [SerializeField]
    private Vector2 tabletRingSize;
    [SerializeField]
    private float tabletKnobRange;

    /// <summary>
    /// Holds the ring and then the knob, refilled by each CreateControl.
    /// </summary>
    public List<TouchSprite> TouchSprites { get; private set; } = new List<TouchSprite>();

    private readonly SafeAction onControlCreated = new SafeAction();

    /// <summary>
    /// Last tick and delta passed to SubmitControlState, reused by DestroyControl.
    /// </summary>
    private ulong prevUpdateTick;
    private float prevDeltaTime;

    private bool isMirrored;
    /// <summary>
    /// Offset before safe-area adjustment; every recomputation of Offset starts from it.
    /// </summary>
    private Vector2 baseOffset;

    public TouchControlType ControlType => TouchControlType.TouchStick;
    public TouchControlAnimator Animator { get; private set; }
    public Transform Transform => transform;
    public Vector2 ControlOffset => Offset;
    public TouchControl Control => this;

    public event System.Action OnControlCreated
    {
        add { onControlCreated.Subscribe(value); }
        remove { onControlCreated.Unsubscribe(value); }
    }

    [InspectorButton(null, null, PlayTime.EditorTime)]
    private void setDirty()
    {
        ring.Dirty = true;
        knob.Dirty = true;
    }

    /// <summary>
    /// Editor button that swaps the live offset, ring and knob sizes and knob range with the tablet
    /// values, so pressing it twice restores both sets.
    /// </summary>
    [InspectorButton(null, null, PlayTime.EditorTime)]
    private void SwapTablet()
    {
        var pos = Offset;
        Offset = tabletOffset;
        tabletOffset = pos;

        var knobSize = knob.Size;
        var ringSize = ring.Size;
        var knobRange = this.knobRange;

        knob.Size = tabletKnobSize;
        ring.Size = tabletRingSize;
        this.knobRange = tabletKnobRange;

        tabletKnobSize = knobSize;
        tabletRingSize = ringSize;
        tabletKnobRange = knobRange;
    }

    public override void CreateControl()
    {
        if (MobileManager.IsTablet)
        {
            if (useTabletOffset)
            {
                Offset = tabletOffset;
            }
            if (useTabletSize)
            {
                ring.Size = tabletRingSize;
                knob.Size = tabletKnobSize;
                knobRange = tabletKnobRange;
            }
        }
        // Applies the saved mirror setting now and again on each later change of it.
        OnMirrorControls(SaveManager.Configuration.MirrorControls);
        SaveManager.Configuration.MirrorControls.OnValueChanged += OnMirrorControls;
        // The final offset comes from baseOffset and the safe area, replacing the offsets assigned
        // above.
        Offset = TouchUtility.GetSafeAreaOffset(baseOffset, OffsetUnitType, Anchor);
        // Sprites are created only once; the knob's 1001 is higher than the ring's 1000.
        if (!ring.Ready)
        {
            ring.Create("Ring", transform, 1000);
        }

        if (!knob.Ready)
        {
            knob.Create("Knob", transform, 1001);
        }
        Animator = GetComponent<TouchControlAnimator>();
        TouchSprites.Clear();
        TouchSprites.Add(ring);
        TouchSprites.Add(knob);
        // The drag setting is read now and followed on each later change.
        allowDragging = SaveManager.Configuration.DragJoystick;

        SaveManager.Configuration.DragJoystick.OnValueChanged += (bool canDrag) =>
        {
            allowDragging = canDrag;
        };

        transform.localScale = Vector3.one;
        InputManager.RegisterTouchControl(this);

        SaveManager.OnPostLoad += OnPostLoad;

        // Raised last, so listeners see the final offset and sprite sizes.
        onControlCreated.Invoke();
    }

    public override void DestroyControl()
    {
        // End the touch.
        if (currentTouch != null)
        {
            transform.localScale = Vector3.one;
            TouchEnded(currentTouch);
            // Submits one more state, one tick after the last, so the release of the touch is
            // processed.
            SubmitControlState(prevUpdateTick + 1, prevDeltaTime);
        }
    }

    public override void SubmitControlState(ulong updateTick, float deltaTime)
    {
        base.SubmitControlState(updateTick, deltaTime);
        prevUpdateTick = updateTick;
        prevDeltaTime = deltaTime;
    }

    private void OnPostLoad()
    {
        // After a load the ring and knob return to the reset position.
        RingPosition = resetPosition;
        KnobPosition = resetPosition;
    }

    private void Awake()
    {
        // On a tablet with the offset override the base is the tablet offset; otherwise it is the
        // inspector Offset.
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
        // Recomputes the offset from baseOffset for the safe area of the new orientation.
        Offset = TouchUtility.GetSafeAreaOffset(baseOffset, OffsetUnitType, Anchor);
    }

    private void OnMirrorControls(bool mirror)
    {
        // Acts only when the requested side differs from the current one. The active area moves to
        // the other edge: width 40 puts x at 60 when mirrored and at 0 otherwise. The offset is
        // then rebuilt from the flipped baseOffset before the control is reconfigured.
        if (mirror != isMirrored)
        {
            Offset = new Vector2(-Offset.x, Offset.y);
            baseOffset = new Vector2(-baseOffset.x, baseOffset.y);
            Anchor = TouchUtility.GetMirroredAnchor(Anchor);
            Rect adjustedActiveArea = ActiveArea;
            adjustedActiveArea.x = mirror ? 100f - ActiveArea.width : 0f;
            ActiveArea = adjustedActiveArea;
            isMirrored = mirror;

            Offset = TouchUtility.GetSafeAreaOffset(baseOffset, OffsetUnitType, Anchor);

            ConfigureControl();
        }
    }
}

/// <summary>
/// What TouchControlScaler reads from a control: its sprites, offset, owning TouchControl and
/// creation event.
/// </summary>
public interface ITouchControlNonAlloc
{
    TouchControlType ControlType { get; }
    TouchControlAnimator Animator { get; }
    List<TouchSprite> TouchSprites { get; }
    Transform Transform { get; }
    Vector2 ControlOffset { get; }
    event System.Action OnControlCreated;
    TouchControl Control { get; }
}
