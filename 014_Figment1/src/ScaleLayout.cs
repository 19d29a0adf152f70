/*
 * Acts as a layout element that reports its own rect size, multiplied by width and height scales,
 * to the UI layout system. It reports that size as only one of minimum, preferred or flexible, and
 * returns -1 for the others, which the layout system treats as unset. A dimension change
 * recomputes the driven sizes. Each property setter uses `SetStruct`, so it only marks the layout
 * for rebuild when the value actually changes.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

[ExecuteInEditMode]
[RequireComponent(typeof(RectTransform))]
public class ScaleLayout : UIBehaviour, ILayoutElement
{
    public enum LayoutProperty
    {
        Minimum,
        Preferred,
        Flexible
    }
    
    [SerializeField] public RectTransform m_sourceTransform;
    [SerializeField] private LayoutProperty m_layoutProperty;
    
    [SerializeField] private float m_WidthScale = 1;
    [SerializeField] private float m_HeightScale = 1;
    [NonSerialized] private float m_DrivenHeight;
    [NonSerialized] private float m_DrivenWidth;
    [NonSerialized] private RectTransform m_Rect;
    /// <summary>
    /// Fetches the `RectTransform` lazily and caches it.
    /// </summary>
    private RectTransform rectTransform { get { if (m_Rect == null) m_Rect = GetComponent<RectTransform>(); return m_Rect; } }

    public virtual float minWidth { get { return layoutProperty != LayoutProperty.Minimum ? -1 : drivenWidth; } }
    
    public virtual float minHeight { get { return layoutProperty != LayoutProperty.Minimum ? -1 : drivenHeight; } }
    
    public virtual float preferredWidth { get { return layoutProperty != LayoutProperty.Preferred ? -1 : drivenWidth; } }
    
    public virtual float preferredHeight { get { return layoutProperty != LayoutProperty.Preferred ? -1 : drivenHeight; } }
    
    public virtual float flexibleWidth { get { return layoutProperty != LayoutProperty.Flexible ? -1 : drivenWidth; } }
    
    public virtual float flexibleHeight { get { return layoutProperty != LayoutProperty.Flexible ? -1 : drivenHeight; } }
    
    public virtual LayoutProperty layoutProperty { get { return m_layoutProperty; } set { if (SetStruct(ref m_layoutProperty, value)) SetDirty(); } }
    
    /// <summary>
    /// A priority of 1 makes these values win over priority-0 elements on the same object.
    /// </summary>
    public virtual int layoutPriority { get { return 1; } }

    public float widthScale
    {
        get { return m_WidthScale; }
        set { if (SetStruct(ref m_WidthScale, value)) SetDirty(); }
    }

    public float heightScale
    {
        get { return m_HeightScale; }
        set { if (SetStruct(ref m_HeightScale, value)) SetDirty(); }
    }

    public float drivenWidth
    {
        get { return m_DrivenWidth; }
        set { if (SetStruct(ref m_DrivenWidth, value)) SetDirty(); }
    }
    
    public float drivenHeight
    {
        get { return m_DrivenHeight; }
        set { if (SetStruct(ref m_DrivenHeight, value)) SetDirty(); }
    }

    protected ScaleLayout()
    {}

    protected override void OnEnable()
    {
        base.OnEnable();
        SetDirty();
    }

    protected override void OnDisable()
    {
        // Marks a rebuild on disable so parent layouts stop counting this element.
        LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
        
        base.OnDisable();
    }

    protected override void OnRectTransformDimensionsChange()
    {
        UpdateLayout();
    }
    
    private void UpdateLayout()
    {
        if (!IsActive())
        {
            return;
        }

        // For example, a rect 200 wide with `widthScale` 0.5 drives a width of 100, which is
        // reported through whichever property `layoutProperty` selects.
        drivenHeight = DrivingHeight * heightScale;
        drivenWidth = DrivingWidth * widthScale;
    }
    
    private float DrivingHeight => rectTransform.rect.height;
    
    private float DrivingWidth => rectTransform.rect.width;
    
    /// <summary>
    /// Called by the layout system
    ///
    /// Also see ILayoutElement
    /// </summary>
    public void CalculateLayoutInputHorizontal()
    { }
    
    /// <summary>
    /// Called by the layout system
    /// Also see ILayoutElement
    /// </summary>
    public void CalculateLayoutInputVertical()
    { }

    public void SetDirty()
    {
        // The setters call back into `SetDirty`, but the recompute yields unchanged values, so the
        // recursion ends there.
        if (!IsActive()) return;

        UpdateLayout();
        LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
    }
    
    /// <summary>
    /// Set a struct to a new value.
    /// If the struct contains different values, the reference struct is updated to reflect this.
    /// </summary>
    public static bool SetStruct<T>(ref T currentValue, T newValue) where T : struct
    {
        // Returns whether the value changed, so callers skip a rebuild when it did not.
        if (currentValue.Equals(newValue)) 
        { 
            return false;
        }

        currentValue = newValue;
        return true;
    }
}
