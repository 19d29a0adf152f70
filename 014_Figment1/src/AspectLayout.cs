/*
 * Makes this UI element report one of its layout sizes as the other axis of its own rect
 * multiplied by an aspect ratio, so a parent layout group keeps it in proportion. Resizing the
 * rect recomputes the driven value through UpdateLayout, and any change to a setting or to the
 * driven value asks the LayoutRebuilder to rebuild the layout. The serialized mode and property
 * choose which one of the six ILayoutElement sizes carries the driven value. Every other size
 * returns -1, so those sizes are left to other components.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The RequireComponent attribute guarantees a RectTransform, so the `transform as RectTransform`
/// casts below are not null.
/// </summary>
[RequireComponent(typeof(RectTransform))]
public class AspectLayout : UnityEngine.EventSystems.UIBehaviour, ILayoutElement {
    #region Serialized Fields
    [SerializeField]
    private LayoutProperty m_layoutProperty;
    [SerializeField]
    private AspectMode m_aspectMode;
    [SerializeField]
    private float m_aspectRatio = 1.0f;
    #endregion

    #region Fields
    [NonSerialized]
    private float m_DrivenValue;
    #endregion

    #region ILayoutElement Interface
    /// <summary>
    /// For the six size getters, when the mode is not None exactly one of them returns drivenValue,
    /// picked by the mode's axis and by layoutProperty. The rest return -1, which the layout system
    /// treats as unset.
    /// </summary>
    public virtual float minWidth {
        get {
            if (this.aspectMode != AspectMode.HeightControlsWidth || this.layoutProperty != LayoutProperty.Minimum) {
                return -1f;
            }

            return this.drivenValue;
        }
    }

    public virtual float minHeight {
        get {
            if (this.aspectMode != AspectMode.WidthControlsHeight || this.layoutProperty != LayoutProperty.Minimum) {
                return -1f;
            }

            return this.drivenValue;
        }
    }

    public virtual float preferredWidth {
        get {
            if (this.aspectMode != AspectMode.HeightControlsWidth || this.layoutProperty != LayoutProperty.Preferred) {
                return -1f;
            }

            return this.drivenValue;
        }
    }

    public virtual float preferredHeight {
        get {
            if (this.aspectMode != AspectMode.WidthControlsHeight || this.layoutProperty != LayoutProperty.Preferred) {
                return -1f;
            }

            return this.drivenValue;
        }
    }

    public virtual float flexibleWidth {
        get {
            if (this.aspectMode != AspectMode.HeightControlsWidth || this.layoutProperty != LayoutProperty.Flexible) {
                return -1f;
            }

            return this.drivenValue;
        }
    }

    public virtual float flexibleHeight {
        get {
            if (this.aspectMode != AspectMode.WidthControlsHeight || this.layoutProperty != LayoutProperty.Flexible) {
                return -1f;
            }

            return this.drivenValue;
        }
    }

    /// <summary>
    /// Changing layoutProperty, aspectMode or aspectRatio only marks the layout dirty. The driven
    /// value is recomputed only in UpdateLayout, which runs on enable and on rect resize.
    /// </summary>
    public virtual LayoutProperty layoutProperty {
        get => m_layoutProperty;
        set {
            if (SetStruct(ref m_layoutProperty, value)) {
                SetDirty();
            }
        }
    }

    public virtual AspectMode aspectMode {
        get => m_aspectMode;
        set {
            if (SetStruct(ref m_aspectMode, value)) {
                SetDirty();
            }
        }
    }

    /// <summary>
    /// Priority 1 lets this element's non-negative sizes take precedence over components on the
    /// same object that report sizes at a lower priority.
    /// </summary>
    public virtual int layoutPriority => 1;

    public float aspectRatio {
        get => m_aspectRatio;
        set {
            if (SetStruct(ref m_aspectRatio, value)) {
                SetDirty();
            }
        }
    }
    
    private float drivenValue {
        get => m_DrivenValue;
        set {
            // Marking dirty only on a real change stops a rebuild from re-triggering itself when
            // the resize it causes yields the same value.
            if (SetStruct(ref m_DrivenValue, value)) {
                SetDirty();
            }
        }
    }
    #endregion

    #region Lifecycle
    protected AspectLayout() { }
    #endregion

    #region Lifecycle
    protected override void OnEnable() {
        base.OnEnable();
        // The value is computed first so that the rebuild requested next reads the current number.
        UpdateLayout();
        SetDirty();
    }

    private System.Collections.IEnumerator WaitFrame(System.Action action) {
        yield return new WaitForEndOfFrame();
        action?.Invoke();
    }

    protected override void OnDisable() {
        // The rebuild is requested directly because IsActive is already false during OnDisable, so
        // SetDirty would return early. The parent then lays out again without this element's
        // sizes.
        LayoutRebuilder.MarkLayoutForRebuild(transform as RectTransform);
        base.OnDisable();
    }
    #endregion

    #region Callbacks

    protected override void OnRectTransformDimensionsChange() {
        UpdateLayout();
    }
    #endregion

    #region Methods
    private void UpdateLayout() {
        if (!IsActive()) {
            return;
        }

        UpdateByAspectMode();
    }

    /// <summary>
    /// Worked example: with WidthControlsHeight, a width of 200 and a ratio of 0.5 give a driven
    /// height of 100. With HeightControlsWidth the same ratio is applied to the height, so the
    /// ratio means width over height in that mode. None leaves the old value unchanged.
    /// </summary>
    private void UpdateByAspectMode() {
        switch (aspectMode) {
            case AspectMode.None:
                break;
            case AspectMode.WidthControlsHeight:
                drivenValue = DrivingWidth * aspectRatio;

                break;
            case AspectMode.HeightControlsWidth:
                drivenValue = DrivingHeight * aspectRatio;

                break;
        }
    }

    private float DrivingHeight => (transform as RectTransform).rect.height;
    private float DrivingWidth => (transform as RectTransform).rect.width;

    /// <summary>
    /// Both layout input passes are empty because the driven value is already computed when the
    /// rect resizes.
    /// </summary>
    public void CalculateLayoutInputHorizontal() { }

    public void CalculateLayoutInputVertical() { }

    public void SetDirty() {
        if (!IsActive()) {
            return;
        }

        LayoutRebuilder.MarkLayoutForRebuild(transform as RectTransform);
    }

    /// <summary>
    /// Returns true and stores the value only when Equals reports a difference, which lets the
    /// setters skip a rebuild when nothing changed. Floats are compared exactly.
    /// </summary>
    public static bool SetStruct<T>(ref T currentValue, T newValue) where T : struct {
        if (currentValue.Equals(newValue)) {
            return false;
        }

        currentValue = newValue;
        return true;
    }
    #endregion

    #region Nested Types
    public enum AspectMode {
        None,

        WidthControlsHeight,
        HeightControlsWidth
    }

    public enum LayoutProperty {
        Minimum,
        Preferred,
        Flexible,
    }
    #endregion
}
