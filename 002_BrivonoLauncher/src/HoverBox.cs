/*
 * Shows a tooltip-style box that fades in and out through an Interpolator and hides itself after a
 * hold time. SetActive never shows an empty text. Each call that shows the box pushes an
 * unscaled-time deadline forward. Once that deadline passes, Update drives the box hidden, so a
 * caller must keep calling SetActive(true) to keep it up.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

namespace Brivono.Launcher
{
    class HoverBox : MonoBehaviour
    {
        [SerializeField]
        float _hoverTime = 2;

        [SerializeField]
        TextMeshProUGUI _text;

        [SerializeField]
        Interpolator _interpolator;

        float _lastHoverTime = Mathf.NegativeInfinity;

        private void Awake()
        {
            _interpolator.SetT(0);
        }

        private void Update()
        {
            // Once the deadline has passed this runs, and it keeps running every frame while the
            // box is hidden, because the reset value is negative infinity.
            if (Time.unscaledTime > _lastHoverTime)
            {
                _lastHoverTime = Mathf.NegativeInfinity;
                SetActive(false);
            }
        }

        public void SetActive(bool active, bool instant = false)
        {
            // A null or empty text forces active to false, so an empty box never fades in.
            active = !string.IsNullOrEmpty(_text.text) & active;
            if (instant)
            {
                _interpolator.SetT(active ? 1 : 0);
            }
            else
            {
                _interpolator.SetTarget(active);
            }

            // When it's active we wanna push this just enough to keep it up past the point it expires
            _lastHoverTime = active ? (Time.unscaledTime + _hoverTime) : Mathf.NegativeInfinity;
        }

        public void SetText(string txt)
        {
            _text.SetText(txt, true);
        }
    }

}
