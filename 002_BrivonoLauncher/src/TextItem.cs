/*
 * Slides a text holder between three heights in response to the item's state and Navigation's
 * highlight, and fills in the title and body when the download starts. SetHeight records a start
 * position and a target and resets _textT. Update then eases the holder between them at
 * textMoveSpeed per unscaled second. When the item is added, the text goes to its lowest height at
 * once. Once the item is presenting, the current highlight is applied at the end of that frame.
 */
using System.Collections;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Brivono.Launcher
{
    internal class TextItem : MonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI _title;

        [SerializeField]
        private TextMeshProUGUI _body;

        [SerializeField]
        private RectTransform _textHolder;

        [SerializeField]
        private TextHeight _highlightState;

        [SerializeField]
        private TextHeight _idleState;

        [SerializeField]
        private float textMoveSpeed = 5;

        [SerializeField]
        private Interpolation _textInterpolation;
        
        private DownloadableItem _downloadableItem;

        private float _textT = 1;
        private Vector2 _moveTarget;
        private Vector2 _startPosition;
        private bool _queuedHighlight;

        public void Initialize(DownloadableItem downloadableItem)
        {
            _downloadableItem = downloadableItem;
            _downloadableItem.StateChanged += DownloadableStateChanged;
        }

        private void DownloadableStateChanged(DownloadableItem.State state, IDownloadable downloadable)
        {
            switch (state)
            {
                case DownloadableItem.State.Added:
                    SetHeight(TextHeight.None, true);
                    break;
                case DownloadableItem.State.Downloading:
                    SetText(downloadable);
                    break;
                case DownloadableItem.State.Presenting:
                    // Deferring to the end of the frame applies the highlight after the rest of
                    // this frame's updates, in the same frame the object was just activated.
                    StartCoroutine(FirstFrameHighlightNonsense());
                    break;
                default:
                    break;
            }
        }

        private async Task SetText(IDownloadable downloadable)
        {
            var textData = downloadable.Text;
            _title.SetText(textData.Header);
            _body.SetText(textData.Body);
        }

        private void Awake()
        {
            Navigation.HighlightChanged += HighlightChanged;
        }

        private void OnDestroy()
        {
            Navigation.HighlightChanged -= HighlightChanged;
        }

        private void Update()
        {
            if (_textT > 1)
                return;
            
            _textT = Mathf.MoveTowards(_textT, 1, textMoveSpeed * Time.unscaledDeltaTime);
            _textHolder.anchoredPosition = Vector2.Lerp(_startPosition, _moveTarget,
                Interpolate.Get(_textInterpolation, _textT));
        }

        public void SetHeight(TextHeight height, bool instant = false)
        {
            var moveTarget = _textHolder.anchoredPosition;
            // min is the negative holder height. For example, a holder height of 200, a title
            // parent height of 40 and a preferred body height of 100 give None -200, Title -160
            // and Body -60.
            var min = -_textHolder.rect.height;
            var parentHeight = (_title.transform.parent as RectTransform).rect.height;
            var bodyHeight = _body.GetPreferredValues().y;
            switch (height)
            {
                case TextHeight.None:
                    moveTarget.y = min;
                    break;
                case TextHeight.Title:
                    moveTarget.y = parentHeight + min;
                    break;
                case TextHeight.Body:
                    moveTarget.y = parentHeight + bodyHeight + min;
                    break;
            }

            // Resetting _textT restarts the easing in Update from the current position toward the
            // new target.
            _textT = 0;
            _moveTarget = moveTarget;
            _startPosition = _textHolder.anchoredPosition;

            // An instant move places the holder and also sets the start to the target, so the lerp
            // in Update stays at that spot.
            if (instant)
            {
                _textHolder.anchoredPosition = moveTarget;
                _startPosition = moveTarget;
            }
        }

        private void Highlight(bool state)
        {
            // Which heights count as highlighted and idle is set in the inspector.
            SetHeight(state ? _highlightState : _idleState);
        }

        private void HighlightChanged(GameObject gameObject)
        {
            Highlight(gameObject == _downloadableItem.gameObject);
        }

        public enum TextHeight
        {
            None,
            Title,
            Body
        }
        
        private IEnumerator FirstFrameHighlightNonsense()
        {
            yield return new WaitForEndOfFrame();
            HighlightChanged(Navigation.Highlight);
        }
    }
}
