/*
 * One button on the video player's control bar. It cycles through a configured list of control
 * types and updates its icon and hover text for the current one. Pointer enter, exit and click are
 * not acted on here but forwarded as events to the owner, which calls Hover and ResetControl back.
 * Icons and texts come from two lookup tables, with Mute and Unmute swapped in the text table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Video;

namespace Brivono.Launcher
{
    class VideoControl : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
    {
        [SerializeField]
        Interpolator _colorInterpolator;

        public event Action<VideoControl> PointerClicked;
        public event Action<VideoControl, bool> PointerHover;

        /// <summary>
        /// Keys passed to IconUtility to fetch each type's icon.
        /// </summary>
        readonly Dictionary<ControlType, string> ControlToIcon = new Dictionary<ControlType, string>
        {
            { ControlType.Play, "play" },
            { ControlType.Pause, "pause" },
            { ControlType.Mute,"mute" },
            { ControlType.Unmute,"unmute"},
            { ControlType.Youtube,"youtube"},
            { ControlType.Minimize, "minimize"},
        };

        /// <summary>
        /// Localization keys for the hover text; Mute and Unmute map to each other's text.
        /// </summary>
        readonly Dictionary<ControlType, string> ControlToText = new Dictionary<ControlType, string>
        {
            { ControlType.Play, "play" },
            { ControlType.Pause, "pause" },
            { ControlType.Mute,"unmute" },
            { ControlType.Unmute,"mute"},
            { ControlType.Youtube, "youtube"},
            { ControlType.Minimize, "minimize"},
        };

        /// <summary>
        /// Types this control cycles through in order, the first being the reset state. The list
        /// must not be empty, because ResetControl calls First() and ChangeType indexes into it.
        /// </summary>
        [SerializeField]
        List<ControlType> _controls = new List<ControlType>();

        [SerializeField]
        RawImage _image;

        [SerializeField]
        AspectRatioFitter _aspectRatioFitter;

        [SerializeField]
        HoverBox _hoverBox;

        ControlType activeControlType;
        public ControlType ActiveControlType
        {
            get => activeControlType;
            set
            {
                // The icon update started below is not awaited, so the texture can change after
                // this setter returns.
                activeControlType = value;
                UpdateIcon(value);
            }

        }

        bool _youtubeActive;
        public bool YoutubeActive
        {
            get => _youtubeActive;
            set
            {
                _youtubeActive = value;
                // Only a control whose list contains Youtube shows or hides itself with this flag;
                // others just store the value.
                if (_controls.Any(t => t == ControlType.Youtube))
                {
                    gameObject.SetActive(value);
                }
            }
        }

        private async Task UpdateIcon(ControlType value)
        {
            // The hover text is set at once, before the icon load begins.
            _hoverBox.SetText(Localizations.GetString(ControlToText[value]));
            var key = ControlToIcon[value];

            var icon = await IconUtility.GetIcon(key);
            if (icon != null && icon.HasContent)
            {
                _image.texture = (await IconUtility.GetIcon(key))?.Texture;
                _aspectRatioFitter.aspectRatio = Utils.GetAspectRatio(_image.texture);
            }
        }

        public enum ControlType
        {
            Play,
            Pause,
            Mute,
            Unmute,
            Youtube,
            Minimize
        }

        /// <summary>
        /// Sets the associated texture with our pause/play button to oppose its current state
        /// </summary>
        public void ChangeType()
        {
            // Advances to the next type and wraps; for example, [Play, Pause] with Pause active
            // gives index 2, which wraps to 0 (Play). A type not in the list gives -1+1 = 0.
            var index = _controls.FindIndex(c => c == ActiveControlType);
            index++;

            if (index >= _controls.Count)
                index = 0;

            ActiveControlType = _controls[index];
        }

        public void Hover(bool active)
        {
            // The hover box and the colour fade both follow the hover state; the box then hides
            // itself after its hold time unless it is shown again.
            _hoverBox.SetActive(active);

            _colorInterpolator.SetTarget(active);
        }

        /// <summary>
        /// When we look at a new video it will get reset to the correct states
        /// </summary>
        public void ResetControl()
        {
            // Snaps the colour to its unhovered state and hides the hover box at once instead of
            // fading it.
            _colorInterpolator.SetT(0);

            ActiveControlType = _controls.First();

            _hoverBox.SetActive(false, true);
        }

        /// <summary>
        /// Forwarded to the owner; VideoViewer turns pointer enter into ActiveControl and a click
        /// into PerformControlAction.
        /// </summary>
        public void OnPointerEnter(PointerEventData eventData)
        {
            PointerHover?.Invoke(this, true);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            PointerHover?.Invoke(this, false);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            PointerClicked?.Invoke(this);
        }
    }
}
