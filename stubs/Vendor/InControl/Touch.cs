// Stand-in for InControl's touch controls (InControl input library): on-screen button/stick components holding their layout; no touch ever arrives.
using System;
using UnityEngine;

namespace InControl
{
	/// <summary>One finger on the screen.</summary>
	public class Touch
	{
	}

	/// <summary>Owns the touch controls; controlsEnabled switches them on and off.</summary>
	public class TouchManager : MonoBehaviour
	{
		public bool controlsEnabled = true;
	}

	/// <summary>A sprite drawn for a touch control, created as a child object.</summary>
	[Serializable]
	public class TouchSprite
	{
		public Sprite IdleSprite;
		public Color IdleColor = Color.white;
		/// <summary>
		/// Size is stored but never applied here. InControl scales the sprite to this size when the
		/// control updates.
		/// </summary>
		public Vector2 Size = new Vector2(10f, 10f);
		public SpriteRenderer spriteRenderer;
		public bool Dirty;

		public bool Ready => spriteRenderer != null;

		public Sprite Sprite
		{
			get => spriteRenderer != null ? spriteRenderer.sprite : IdleSprite;
			set
			{
				IdleSprite = value;
				if (spriteRenderer != null)
					spriteRenderer.sprite = value;
			}
		}

		public void Create(string gameObjectName, Transform parentTransform, int sortingOrder)
		{
			var go = new GameObject(gameObjectName);
			go.transform.SetParent(parentTransform, false);
			spriteRenderer = go.AddComponent<SpriteRenderer>();
			spriteRenderer.sprite = IdleSprite;
			spriteRenderer.color = IdleColor;
			spriteRenderer.sortingOrder = sortingOrder;
		}
	}

	public abstract class TouchControl : MonoBehaviour
	{
		[SerializeField] TouchControlAnchor anchor = TouchControlAnchor.BottomCenter;
		[SerializeField] TouchUnitType offsetUnitType = TouchUnitType.Percent;
		[SerializeField] Vector2 offset;

		public TouchControlAnchor Anchor { get => anchor; set => anchor = value; }
		public TouchUnitType OffsetUnitType { get => offsetUnitType; set => offsetUnitType = value; }
		public Vector2 Offset { get => offset; set => offset = value; }

		public abstract void CreateControl();
		public abstract void DestroyControl();
		public virtual void ConfigureControl() { }
		/// <summary>
		/// Empty here, so no button or stick state ever reaches an input device. In InControl each
		/// control submits its state every update.
		/// </summary>
		public virtual void SubmitControlState(ulong updateTick, float deltaTime) { }
		public virtual void TouchBegan(Touch touch) { }
		public virtual void TouchEnded(Touch touch) { }
	}

	public class TouchButtonControl : TouchControl
	{
		public TouchSprite button = new TouchSprite();
		public ButtonTarget target = ButtonTarget.Action1;
		protected Touch currentTouch;
		protected bool dirty;

		public bool ButtonState { get; protected set; }

		public override void CreateControl() => button.Create("Button", transform, 1000);
		/// <summary>
		/// Leaves the sprite object in place, whereas InControl's version deletes it.
		/// </summary>
		public override void DestroyControl() { }

		public override void TouchBegan(Touch touch)
		{
			if (currentTouch != null)
				return;
			currentTouch = touch;
			ButtonState = true;
		}

		public override void TouchEnded(Touch touch)
		{
			if (currentTouch != touch)
				return;
			currentTouch = null;
			ButtonState = false;
		}
	}

	public class TouchStickControl : TouchControl
	{
		public TouchSprite ring = new TouchSprite();
		public TouchSprite knob = new TouchSprite();
		public float knobRange = 7.5f;
		public bool allowDragging;
		[SerializeField] Rect activeArea = new Rect(0f, 0f, 50f, 100f);
		protected Touch currentTouch;
		protected Vector3 resetPosition;

		public Rect ActiveArea { get => activeArea; set => activeArea = value; }
		public Vector3 RingPosition { get; set; }
		public Vector3 KnobPosition { get; set; }

		public override void CreateControl()
		{
			ring.Create("Ring", transform, 1000);
			knob.Create("Knob", transform, 1001);
		}

		public override void DestroyControl() { }

		/// <summary>
		/// Takes the first touch wherever it lands and moves nothing. InControl checks the touch
		/// position against the control before it takes the touch.
		/// </summary>
		public override void TouchBegan(Touch touch)
		{
			if (currentTouch == null)
				currentTouch = touch;
		}

		public override void TouchEnded(Touch touch)
		{
			if (currentTouch != touch)
				return;
			currentTouch = null;
			RingPosition = KnobPosition = resetPosition;
		}
	}
}
