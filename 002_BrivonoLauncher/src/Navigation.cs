/*
 * Keeps launcher-wide navigation state in statics: a selection (the position in the item tree) and
 * a highlight (what is being shown), over three UI rows of HighlightableItem objects. Initialize
 * must run before any navigation; it fills the rows from the view and sorts them by sibling order,
 * and Reset clears everything when the subsystem registers. Left and right wrap within a row and
 * skip inactive items, while up and down score candidates in the same or an adjacent row by
 * direction and distance. All input is ignored while IsActive is false, and changes are broadcast
 * through static events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Brivono.Launcher
{
    /// <summary>
    /// What is the currently selected node (aka the menu item on the direct path from the root of the hierarchy)
    /// What is the currently highlighted node (aka game's information)
    /// Navigate up/down/left/right between nodes allowing for exit at any node
    /// </summary>
    static class Navigation
    {
        //Represents the path of where we are in our launcher program
        //One selected per node
        //Your "position" in the tree

        static GameObject _selection;

        //Represents the leaf-(information its displaying)
        //the node our program is currently "hoving over"
        //One for the entire system
        static GameObject _highlight;
        /// <summary>
        /// Previous highlight, so that FindByDirection can prefer going back to it when it lies
        /// ahead.
        /// </summary>
        static GameObject _lastHighlight;

        /// <summary>
        /// Scroll rect that holds the selectable items; MoveToFront and UpdateScrollRectVisibility
        /// use it, and it stays null until Initialize runs.
        /// </summary>
        static SnapScrollRect _scrollRect;

        static bool _isActive;

        //Alerts to all the menu items when something has been selected

        //When the selected item is changed, the views will be notified
        public static event Action<GameObject> SelectionChanged;
        public static event Action<GameObject> HighlightChanged;
        public static event Action<GameObject> WasClicked;

        /// <summary>
        /// Raised only when IsActive actually changes value.
        /// </summary>
        public static event Action<bool> ActivationChanged;

        /// <summary>
        /// Runs at subsystem registration, so static fields and event handlers from a previous play
        /// session are not carried into the next one.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        static void Reset()
        {
            // Get rid of any garbage from previous iterations (not sure why this is an issue)
            _uiRows = new List<List<GameObject>>();
            gameObjectToRow = new Dictionary<GameObject, int>();
            _selection = null;
            _highlight = null;
            _lastHighlight = null;
            _scrollRect = null;
            _isActive = false;
            SelectionChanged = null;
            HighlightChanged = null;
            WasClicked = null;

            ActivationChanged = null;
        }

        public static bool IsActive
        {
            get => _isActive;
            private set
            {
                // An equal value returns early, so ActivationChanged fires only on real
                // transitions.
                if (value == _isActive)
                    return;

                _isActive = value;
                ActivationChanged?.Invoke(_isActive);
            }
        }

        public static void Initialize(LauncherView view, GameObject firstSelection = null)
        {
            // Passing true also collects inactive children, so hidden items are indexed too; later
            // activeSelf checks skip them.
            var items = view
                .GetComponentsInChildren<HighlightableItem>(true);

            _scrollRect = view.GetComponentInChildren<SnapScrollRect>();
            // Only three rows exist, so each item's Row must be 0, 1 or 2 or the Add below throws.
            for(var i = 0; i < 3; ++i)
            {
                _uiRows.Add(new List<GameObject>());
            }

            foreach( var item in items)
            {
                var rowIndex = item.Row;

                _uiRows[rowIndex].Add(item.gameObject);
                gameObjectToRow[item.gameObject] = rowIndex;
            }

            // ui rows are sorted by their hierarchical index (their left to right ordering)
            for (var i = 0; i < _uiRows.Count; i++)
            {
                // Sorting by sibling index makes list order match the left-to-right layout, so
                // FindHorizontal can step by index.
                _uiRows[i] = _uiRows[i]
                    .OrderBy(g => g.transform.GetSiblingIndex())
                    .ToList();
            }

            // A null object, or one without SelectableItem, is ignored by the setter and leaves
            // the selection unset.
            Selection = firstSelection;
        }

        public static GameObject Selection
        {
            get => _selection;
            private set
            {
                // Only objects with SelectableItem become the selection; selecting also tries to
                // highlight, which in turn needs HighlightableItem.
                if (!value || !value.GetComponent<SelectableItem>())
                    return;

                _selection = value;
                Highlight = value;
                
                SelectionChanged?.Invoke(value);
            }
        }

        public static GameObject Highlight
        {
            get => _highlight;
            private set
            {
                // Objects without HighlightableItem are ignored; the old highlight is stored
                // before it is overwritten.
                if (!value || !value.GetComponent<HighlightableItem>())
                    return;

                _lastHighlight = _highlight;
                _highlight = value;

                HighlightChanged?.Invoke(value);
            }
        }

        /// <summary>
        /// Returns false and changes nothing while inactive; otherwise it returns true even if the
        /// setter rejected the object.
        /// </summary>
        public static bool TryHighlight(GameObject item)
        {
            if (!IsActive)
                return false;

            Highlight = item.gameObject;
            return true;
        }

        /// <summary>
        /// Same gate as TryHighlight; in addition it scrolls the selected item into view.
        /// </summary>
        public static bool TrySelect(GameObject item)
        {
            if (!IsActive)
                return false;

            Selection = item.gameObject;
            UpdateScrollRectVisibility(item);
            return true;
        }

        /// <summary>
        /// Select raises WasClicked for from and Back does nothing; a direction picks a neighbour
        /// and, if one is found, selects it, highlights it and scrolls to it.
        /// </summary>
        public static void Navigate(GameObject from, InputNavigation inputNavigation)
        {
            if (!IsActive)
                return;

            GameObject newSelection = null;

            switch (inputNavigation)
            {
                case InputNavigation.Select:
                    TryClick(from);
                    break;
                case InputNavigation.Left:
                    newSelection = FindHorizontal(from, -1);
                    break;
                case InputNavigation.Right:
                    newSelection = FindHorizontal(from, 1);
                    break;
                case InputNavigation.Up:
                    newSelection = FindByDirection(from, Vector2.up);
                    break;
                case InputNavigation.Down:
                    newSelection = FindByDirection(from, Vector2.down);
                    break;
                case InputNavigation.Back:
                    Back();
                    break;
            }

            // When no neighbour is found (a fully inactive row, or nothing in that direction), the
            // current state is kept.
            if (newSelection != null)
            {
                from = newSelection;
                Selection = newSelection;
                Highlight = newSelection;
                UpdateScrollRectVisibility(newSelection);
            }


        }

        static void Back()
        {
        }

        /// <summary>
        /// News navigation starts from the selection rather than the highlight.
        /// </summary>
        public static void NavigateNews(InputNavigation inputNavigation)
        {
            Navigate(Selection, inputNavigation);
        }

        /// <summary>
        /// Plain navigation starts from the current highlight.
        /// </summary>
        public static void Navigate(InputNavigation inputNavigation)
        {
            Navigate(Highlight, inputNavigation);
        }

        public static void TryClick(GameObject gameObject)
        {
            if (!IsActive)
                return;

            if (gameObject == null)
                return;

            WasClicked?.Invoke(gameObject);
        }

        /// <summary>
        /// Targets the item's x position as a fraction of the content width, forced to 0 for the
        /// first sibling; for example, x 400 in content 2000 wide gives 0.2.
        /// </summary>
        public static void MoveToFront(GameObject gameObject)
        {
            if (!gameObject || !gameObject.GetComponent<SelectableItem>())
                return;

            var rectTransform = (RectTransform)gameObject.transform;
            var position = rectTransform.anchoredPosition.x / _scrollRect.Content.sizeDelta.x;
            if (rectTransform.GetSiblingIndex() == 0)
                position = 0;

            _scrollRect.TargetPosition = position;
        }

        /// <summary>
        /// Scrolls only as far as needed to bring the item fully inside the mask, measured in
        /// content-space pixels and then converted to a 0..1 scroll position.
        /// </summary>
        static void UpdateScrollRectVisibility(GameObject gameObject)
        {
            if (!gameObject || !gameObject.GetComponent<SelectableItem>())
                return;

            var content = _scrollRect.Content;
            var maskWindow = (RectTransform)_scrollRect.transform;
            var rectTransform = (RectTransform)gameObject.transform;

            float difference = 0;
            float extraPixels = 0;

            // These extra pixels are added to the hop only when scrolling right, moving the item
            // that much further in from the right edge.
            const float pixelOffset = 130;

            float maskMin = maskWindow.offsetMin.x;
            float maskMax = maskMin + maskWindow.rect.width;

            float newItemMin = rectTransform.anchoredPosition.x + content.anchoredPosition.x + maskMin;
            float newItemMax = newItemMin + rectTransform.rect.width;

            float direction = 1;
            // The item sticks out on the left: scroll back by the overhang.
            if (newItemMin < maskMin)
            {
                difference = maskMin - newItemMin;
                direction = -1;
            }
            else if (newItemMax > maskMax)
            {
                // The item sticks out on the right: difference is negative here, but only its
                // magnitude is used below.
                difference = maskMax - newItemMax;
                extraPixels = pixelOffset;
            }

            // The item is already fully inside the mask, so there is no scroll.
            if (difference == 0)
                return;

            // For example, a mask spanning 0..1000, content 4000 wide and an item at 950 that is
            // 200 wide: the overhang is 150, the hop is (130+150)/4000 = 0.07, and the target is
            // the current position plus 0.07, clamped to 0..1.
            float hop = (extraPixels + Mathf.Abs(difference)) / content.sizeDelta.x;

            _scrollRect.TargetPosition = Mathf.Clamp01(_scrollRect.CurrentPosition + direction * hop);
        }

        /// <summary>
        /// Steps along from's row, wrapping at both ends. An inactive or destroyed neighbour is
        /// skipped by recursing from it, and start holds the first object, so a full lap of
        /// inactive items returns null.
        /// </summary>
        static GameObject FindHorizontal(GameObject from, int stepsToTraverse, GameObject start = null)
        {
            if (!from)
                return null;

            // from must have been registered by Initialize; an unknown object throws
            // KeyNotFoundException.
            var rowIndex = gameObjectToRow[from];

            var row = _uiRows[rowIndex];

            // since the row is sorted, we can just do math to traverse up/down the row
            var foundIndex = row.IndexOf(from);
            var nextOrPreviousIndex = foundIndex + stepsToTraverse;

            // Wraps around: past the end goes to 0 and before the start goes to the last index;
            // for example, in a row of 4, index 3 stepping +1 goes to 0.
            if (nextOrPreviousIndex >= row.Count)
                nextOrPreviousIndex = 0;
            else if (nextOrPreviousIndex < 0)
                nextOrPreviousIndex = row.Count - 1;

            var next = row[nextOrPreviousIndex];

            // hit the end of the row. may need to hit the end a couple times to go past inactive things;
            // back at the start, the whole row is inactive and nothing is found
            if (!next || !next.activeSelf)
                return next == (start ??= from) ? null : FindHorizontal(next, stepsToTraverse, start);

            return next;
        }

        /// <summary>
        /// Gives the row and the position within it; unregistered objects throw.
        /// </summary>
        static (int row, int index) GetInfo(GameObject gameObject)
        {
            var rowIndex = gameObjectToRow[gameObject];
            var row = _uiRows[rowIndex];

            return (rowIndex, row.IndexOf(gameObject));
        }

        /// <summary>
        /// Chooses the best active item in the same or an adjacent row lying in direction dir,
        /// measured from the edge point of from. The previous highlight wins at once if it lies
        /// ahead, so moving up and then down returns to where navigation came from.
        /// </summary>
        static GameObject FindByDirection(GameObject from, Vector3 dir)
        {
            // Scales it so its larger component is 1, then maps it onto the rect's edge; for
            // example, up (0,1) on a 200x100 rect centred at the origin gives (0,50).
            Vector3 GetPointOnRectEdge(RectTransform rect, Vector2 it)
            {
                if (rect == null)
                    return Vector3.zero;
                if (it != Vector2.zero)
                    it /= Mathf.Max(Mathf.Abs(it.x), Mathf.Abs(it.y));
                it = rect.rect.center + Vector2.Scale(rect.rect.size, it * 0.5f);
                return it;
            }

            if (!from)
                return null;

            var fromTransform = (RectTransform)from.transform;

            dir = dir.normalized;
            // Converts the direction into from's local space so the edge point respects the item's
            // rotation.
            var localDir = Quaternion.Inverse(fromTransform.rotation) * dir;

            var pointA = fromTransform.TransformPoint(GetPointOnRectEdge(fromTransform, localDir));

            var maxScore = Mathf.NegativeInfinity;
            GameObject found = null;

            var fromInfo = GetInfo(from);

            foreach (var item in gameObjectToRow.Keys)
            {
                if (item == from || !item.activeSelf)
                    continue;

                // Only rows within one of from's row count, so with three rows the top and bottom
                // rows never reach each other directly.
                if (Mathf.Abs(fromInfo.row - GetInfo(item).row) > 1)
                    continue;

                var toTransform = (RectTransform)item.transform;
                var pointB = toTransform != null ? (Vector3)toTransform.rect.center : Vector3.zero;
                var worldPointB = item.transform.TransformPoint(pointB);

                var delta = worldPointB - pointA;
                var dot = Vector3.Dot(dir, delta);
                // Candidates at or behind the edge point along the travel direction are skipped.
                if (dot <= 0)
                    continue;

                if (item == _lastHighlight)
                    return _lastHighlight;

                // The score is dot / |delta|², which equals cos(angle) / distance; an item 50
                // units straight ahead scores 0.02 and one 100 units ahead scores 0.01, so the
                // nearer one wins.
                var score = dot / delta.sqrMagnitude;
                if (score > maxScore)
                {
                    maxScore = score;
                    found = item.gameObject;
                }
            }

            return found;
        }

        /// <summary>   The UI rows (one for each tag section, where the items are arranged left to right) </summary>
        static List<List<GameObject>> _uiRows = new List<List<GameObject>>();

        /// <summary>   A table allowing mapping to a UI row from the game object </summary>
        static Dictionary<GameObject, int> gameObjectToRow = new Dictionary<GameObject, int>();

        /// <summary>
        /// VideoViewer turns this off while a video is shown and back on after hiding it.
        /// </summary>
        public static void SetActive(bool active)
        {
            IsActive = active;
        }
    }
}
