/*
 * Keeps an info panel placed just right of a grid and stretched up to the company logo, and fills
 * its header and body with a game's text. Initialize supplies the grid, the list of items and the
 * view; until it runs, Update does nothing. Highlighting an item in the list shows that item's
 * game. Highlighting any other DownloadableItem falls back to the active game, or to empty text if
 * no game was active before the latest change.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Brivono.Launcher
{
    internal sealed class InfoBox : MonoBehaviour
    {
        [SerializeField]
        private RectTransform _companyLogo;

        [SerializeField]
        private TextMeshProUGUI _headerText;

        [SerializeField]
        private TextMeshProUGUI _bodyText;

        [SerializeField]
        private float _leftOffset;

        [SerializeField]
        private float _rightOffset;

        private GridLayoutGroup _gridLayoutGroup;
        private RectTransform _rectTransform;
        private RectTransform _targetRectTransform;
        private List<DownloadableItem> _children;
        private RectTransform _parent;
        private Game _activeGame;
        private bool _firstRun;

        private bool _initialized;

        private void Awake()
        {
            _rectTransform = Utils.GetRectTransform(this);
            _parent = transform.parent as RectTransform;
        }

        private void Update()
        {
            if (!_initialized)
                return;
        
            // Left edge is the grid's x plus its width, its horizontal spacing and the offset. For
            // example, 100 + 400 + 20 + 10 gives 530.
            var left = _targetRectTransform.anchoredPosition.x + _targetRectTransform.sizeDelta.x + _gridLayoutGroup.spacing.x + _leftOffset;

            var anchoredPosition = _rectTransform.anchoredPosition;
            anchoredPosition.x = left;
            _rectTransform.anchoredPosition = anchoredPosition;
        
            var rect = _rectTransform.rect;
            var rectWidthOffset = anchoredPosition.x + rect.width;
            var parentWidthOffset = _parent.rect.width + _companyLogo.anchoredPosition.x - _rightOffset;
            // amount is how far the panel's right edge passes the limit. For example, x 530, width
            // 600 and a limit of 1000 give 130, so the width shrinks to 470. A negative amount
            // widens the panel instead.
            var amount = rectWidthOffset - parentWidthOffset;
            _rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, rect.width -amount);
        }

        private async Task SetText(Game game)
        {
            if (game == null)
            {
                _headerText.SetText("");
                _bodyText.SetText("");
                return;
            }

            var text = game.Text;
            _headerText.SetText(text.Header);
            _bodyText.SetText(text.Body);
        }

        private void ActiveGameChanged(Game game)
        {
            // _firstRun is true when no game was active before this change, and the text is then
            // cleared rather than showing the new game.
            _firstRun = _activeGame == null;
            _activeGame = game;
            SetText(_firstRun ? null : game);
        }

        private void NavigationOnHighlightChanged(GameObject highlight)
        {
            if (highlight == null)
                return;

            if (!highlight.TryGetComponent(out DownloadableItem downloadableItem))
                return;

            if (_children.Contains(downloadableItem))
            {
                SetText(downloadableItem.Downloadable as Game);
            }
            else
            {
                if (_firstRun)
                {
                    SetText(null);
                }
                else
                {
                    SetText(_activeGame);
                }
            }
        }

        public void Initialize(LauncherView launcherView, GridLayoutGroup gridLayoutGroup,
            List<DownloadableItem> children)
        {
            _children = children;
            _gridLayoutGroup = gridLayoutGroup;
            _targetRectTransform = Utils.GetRectTransform(gridLayoutGroup);
            launcherView.ActiveGameChanged += ActiveGameChanged;
            Navigation.HighlightChanged += NavigationOnHighlightChanged;
            _initialized = true;
        }

        private void OnDestroy()
        {
            Navigation.HighlightChanged -= NavigationOnHighlightChanged;
        }
    }
}
