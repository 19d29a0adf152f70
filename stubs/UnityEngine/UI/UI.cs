// Stand-in for UnityEngine.UI (Unity UI package): graphics, layout, Selectable/Button and ScrollRect as value holders;
// Button.onClick and ScrollRect's normalized position work, nothing is drawn or laid out.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public abstract partial class Graphic : UIBehaviour
	{
		public virtual Color color { get; set; } = Color.white;
		public virtual Material material { get; set; }
		public virtual bool raycastTarget { get; set; } = true;
		public RectTransform rectTransform => GetComponent<RectTransform>();
		public Canvas canvas => GetComponentInParent<Canvas>();
		public CanvasRenderer canvasRenderer => GetComponent<CanvasRenderer>() ?? gameObject.AddComponent<CanvasRenderer>();
		public virtual void SetAllDirty() { }
		public virtual void SetVerticesDirty() { }
		public virtual void SetLayoutDirty() { }
		/// <summary>
		/// This stub does nothing; Unity resizes the rect to the sprite's or texture's pixel size.
		/// </summary>
		public virtual void SetNativeSize() { }
		/// <summary>
		/// This stub sets the alpha of color at once and ignores the duration; Unity fades the
		/// CanvasRenderer's alpha over time and leaves color unchanged.
		/// </summary>
		public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) { var c = color; c.a = alpha; color = c; }
	}

	public abstract partial class MaskableGraphic : Graphic
	{
		public bool maskable { get; set; } = true;
	}

	public partial class Image : MaskableGraphic
	{
		public enum Type { Simple, Sliced, Tiled, Filled }
		public Sprite sprite { get; set; }
		public Sprite overrideSprite { get => m_Override ?? sprite; set => m_Override = value; }
		Sprite m_Override;
		public Type type { get; set; }
		public float fillAmount { get => m_Fill; set => m_Fill = Mathf.Clamp01(value); }
		float m_Fill = 1f;
		public bool preserveAspect { get; set; }
	}

	public partial class RawImage : MaskableGraphic
	{
		public Texture texture { get; set; }
		public Rect uvRect { get; set; } = new Rect(0f, 0f, 1f, 1f);
	}

	public partial class AspectRatioFitter : UIBehaviour
	{
		public enum AspectMode { None, WidthControlsHeight, HeightControlsWidth, FitInParent, EnvelopeParent }
		public AspectMode aspectMode { get; set; }
		public float aspectRatio { get; set; } = 1f;
	}

	public partial struct Navigation
	{
		[Flags] public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }
		public Mode mode { get; set; }
		public static Navigation defaultNavigation => new Navigation { mode = Mode.Automatic };
		public Selectable selectOnUp { get; set; }
		public Selectable selectOnDown { get; set; }
		public Selectable selectOnLeft { get; set; }
		public Selectable selectOnRight { get; set; }
	}

	public partial class Selectable : UIBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler, ISelectHandler, IDeselectHandler, IMoveHandler
	{
		public bool interactable { get; set; } = true;
		public Graphic targetGraphic { get; set; }
		public Navigation navigation { get; set; } = Navigation.defaultNavigation;
		public ColorBlock colors { get; set; } = ColorBlock.defaultColorBlock;
		public virtual bool IsInteractable() => interactable && IsActive();
		public virtual void Select() { if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject); }
		public virtual void OnPointerEnter(PointerEventData eventData) { }
		public virtual void OnPointerExit(PointerEventData eventData) { }
		public virtual void OnPointerDown(PointerEventData eventData) { }
		public virtual void OnPointerUp(PointerEventData eventData) { }
		public virtual void OnSelect(BaseEventData eventData) { }
		public virtual void OnDeselect(BaseEventData eventData) { }
		public virtual void OnMove(AxisEventData eventData) { }
	}

	public partial struct ColorBlock
	{
		public Color normalColor { get; set; }
		public Color highlightedColor { get; set; }
		public Color pressedColor { get; set; }
		public Color selectedColor { get; set; }
		public Color disabledColor { get; set; }
		/// <summary>
		/// All five colours are white in this stub; Unity's default block tints the highlighted,
		/// pressed, selected and disabled states grey, with the disabled state half transparent.
		/// </summary>
		public static ColorBlock defaultColorBlock => new ColorBlock { normalColor = Color.white, highlightedColor = Color.white, pressedColor = Color.white, selectedColor = Color.white, disabledColor = Color.white };
	}

	public partial class Slider : Selectable
	{
		[Serializable] public partial class SliderEvent : UnityEvent<float> { }
		float m_Value;
		public float minValue { get; set; }
		public float maxValue { get; set; } = 1f;
		public float value { get => m_Value; set { float v = Mathf.Clamp(value, minValue, maxValue); if (v == m_Value) return; m_Value = v; onValueChanged.Invoke(v); } }
		public SliderEvent onValueChanged { get; set; } = new SliderEvent();
	}

	public partial class Text : MaskableGraphic
	{
		public string text { get; set; } = "";
	}

	public interface ILayoutElement
	{
		float minWidth { get; }
		float preferredWidth { get; }
		float flexibleWidth { get; }
		float minHeight { get; }
		float preferredHeight { get; }
		float flexibleHeight { get; }
		int layoutPriority { get; }
		void CalculateLayoutInputHorizontal();
		void CalculateLayoutInputVertical();
	}

	public partial class Button : Selectable, IPointerClickHandler, ISubmitHandler
	{
		[Serializable] public partial class ButtonClickedEvent : UnityEvent { }
		public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
		void Press() { if (IsActive() && IsInteractable()) onClick.Invoke(); }
		public virtual void OnPointerClick(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left) Press(); }
		public virtual void OnSubmit(BaseEventData eventData) => Press();
	}

	public partial class ScrollRect : UIBehaviour, IInitializePotentialDragHandler, IBeginDragHandler, IDragHandler, IEndDragHandler, IScrollHandler
	{
		[Serializable] public partial class ScrollRectEvent : UnityEvent<Vector2> { }
		Vector2 m_Normalized;
		public RectTransform content { get; set; }
		public RectTransform viewport { get; set; }
		public bool horizontal { get; set; } = true;
		public bool vertical { get; set; } = true;
		public ScrollRectEvent onValueChanged { get; set; } = new ScrollRectEvent();
		public Vector2 normalizedPosition { get => m_Normalized; set { SetNormalizedPosition(value.x, 0); SetNormalizedPosition(value.y, 1); } }
		public float horizontalNormalizedPosition { get => m_Normalized.x; set => SetNormalizedPosition(value, 0); }
		public float verticalNormalizedPosition { get => m_Normalized.y; set => SetNormalizedPosition(value, 1); }
		/// <summary>
		/// In this stub, values are only stored, with no clamping, and content is never moved;
		/// Unity computes the position from where content sits in the viewport and moves content
		/// when the position is set.
		/// </summary>
		protected virtual void SetNormalizedPosition(float value, int axis)
		{
			var old = m_Normalized;
			if (axis == 0) m_Normalized.x = value; else m_Normalized.y = value;
			if (old != m_Normalized) onValueChanged.Invoke(m_Normalized);
		}
		public virtual void OnInitializePotentialDrag(PointerEventData eventData) { }
		public virtual void OnBeginDrag(PointerEventData eventData) { }
		public virtual void OnDrag(PointerEventData eventData) { }
		public virtual void OnEndDrag(PointerEventData eventData) { }
		public virtual void OnScroll(PointerEventData data) { }
		public virtual void StopMovement() { }
	}

	public abstract partial class LayoutGroup : UIBehaviour
	{
		public RectOffset padding { get; set; } = new RectOffset();
		public TextAnchor childAlignment { get; set; }
	}

	public abstract partial class HorizontalOrVerticalLayoutGroup : LayoutGroup
	{
		public float spacing { get; set; }
		public bool childControlWidth { get; set; } = true;
		public bool childControlHeight { get; set; } = true;
		public bool childForceExpandWidth { get; set; } = true;
		public bool childForceExpandHeight { get; set; } = true;
	}
	public partial class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
	public partial class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

	public partial class GridLayoutGroup : LayoutGroup
	{
		public enum Constraint { Flexible, FixedColumnCount, FixedRowCount }
		public Vector2 cellSize { get; set; } = new Vector2(100f, 100f);
		public Vector2 spacing { get; set; }
		public Constraint constraint { get; set; }
		public int constraintCount { get; set; } = 2;
	}

	public partial class ContentSizeFitter : UIBehaviour
	{
		public enum FitMode { Unconstrained, MinSize, PreferredSize }
		public FitMode horizontalFit { get; set; }
		public FitMode verticalFit { get; set; }
	}

	public partial class LayoutElement : UIBehaviour
	{
		public bool ignoreLayout { get; set; }
		public float minWidth { get; set; } = -1; public float minHeight { get; set; } = -1;
		public float preferredWidth { get; set; } = -1; public float preferredHeight { get; set; } = -1;
		public float flexibleWidth { get; set; } = -1; public float flexibleHeight { get; set; } = -1;
	}

	public static partial class LayoutRebuilder
	{
		/// <summary>
		/// This stub does nothing, so sizes and positions stay as they were; Unity recalculates the
		/// layout under the given root immediately.
		/// </summary>
		public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
		public static void MarkLayoutForRebuild(RectTransform rect) { }
	}
}

namespace UnityEngine
{

	[Serializable]
	public partial class RectOffset
	{
		public int left { get; set; } public int right { get; set; } public int top { get; set; } public int bottom { get; set; }
		public RectOffset() { }
		public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
		public int horizontal => left + right;
		public int vertical => top + bottom;
	}
}
