/*
 * Follows Navigation's highlight to drive a highlight interpolator, and asks Navigation to
 * highlight this object when a pointer enters it. With a mouse, entering is enough. With touch,
 * only a tap shorter than TAP_TIME_THRESHOLD seconds counts, so a longer touch does not highlight
 * the item.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Brivono.Launcher
{
    public class HighlightableItem : UIBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField]
        private Interpolator _highlightinterpolator;

        [SerializeField]
        private int _row;

        public int Row => _row;

        private const float TAP_TIME_THRESHOLD = 0.2f;
        private float _tapTime;

        protected override void Awake()
        {
            base.Awake();
            Navigation.HighlightChanged += HighlightChanged;
            // Applies the current highlight at once, so an item created after the last change
            // starts in the right state.
            HighlightChanged(Navigation.Highlight);
        }

        protected override void OnDestroy()
        {
            Navigation.HighlightChanged -= HighlightChanged;
            base.OnDestroy();
        }

        private void HighlightChanged(GameObject highlight)
        {
            _highlightinterpolator.SetTarget(highlight == gameObject);
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (Input.touchCount > 0)
            {
                // Unscaled time keeps the tap timing independent of Time.timeScale.
                var time = Time.unscaledTime;
                switch (Input.GetTouch(0).phase)
                {
                    case TouchPhase.Began:
                        _tapTime = time;
                        break;
                    case TouchPhase.Ended:
                        // For example, a touch that began at 3.00 s and ends at 3.15 s gives 0.15,
                        // which is under 0.2, so it counts as a tap.
                        if (time - _tapTime < TAP_TIME_THRESHOLD)
                        {
                            Navigation.TryHighlight(gameObject);
                        }
                        break;
                }

                return;
            }
            
            Navigation.TryHighlight(gameObject);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            // On touch, pointer exit is sent when the touch is released.
            if (Input.touchCount > 0 && Input.GetTouch(0).phase == TouchPhase.Ended &&
                Time.unscaledTime - _tapTime < TAP_TIME_THRESHOLD)
            {
                Navigation.TryHighlight(gameObject);
            }
        }
    }
}
