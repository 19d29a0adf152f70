/*
 * Extends ScrollRect so code can glide the horizontal position to TargetPosition, and ignores
 * scroll-wheel input. Setting TargetPosition resets _moveT to 0. Update then raises _moveT toward
 * 1 at _speed per unscaled second and eases the position toward the target.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace Brivono.Launcher
{
    internal class SnapScrollRect : ScrollRect
    {
        [FormerlySerializedAs("interpolation")]
        public Interpolation _interpolation = Interpolation.ExpoEaseOut;

        [FormerlySerializedAs("moveT")]
        public float _moveT = 1;

        [FormerlySerializedAs("speed")]
        public float _speed = 1;
        
        private float _targetPosition;

        public float CurrentPosition => horizontalNormalizedPosition;

        public float TargetPosition
        {
            get => _targetPosition;
            set
            {
                _moveT = 0;
                _targetPosition = value;
            }
        }

        public RectTransform Content => content;
        
        protected override void Awake()
        {
            base.Awake();
        }

        public override void OnDrag(PointerEventData eventData)
        {
            base.OnDrag(eventData);
        }

        /// <summary>
        /// Left empty, so scroll-wheel events do not move the content.
        /// </summary>
        public override void OnScroll(PointerEventData data)
        {
           
        }

        private void Update()
        {
            if (_moveT >= 1)
                return;

            _moveT = Mathf.MoveTowards(_moveT, 1, (_speed * Time.unscaledDeltaTime));
            // Each frame lerps from the current position, not a saved start, by the eased factor.
            // With _speed 2, _moveT reaches 1 after half a second and the updates stop.
            var position = Mathf.Lerp(horizontalNormalizedPosition, _targetPosition, Interpolate.Get(_interpolation, _moveT));
            SetNormalizedPosition(position, 0);
        }
    }
}
