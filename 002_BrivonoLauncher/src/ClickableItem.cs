/*
 * Turns left pointer clicks and submit events on this object into calls to the serialized OnClick
 * event. Pointer clicks go to Navigation.TryClick, and the press happens only when Navigation
 * raises WasClicked with this object. Submit events press directly, without going through
 * Navigation.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace Brivono.Launcher
{
    /// <summary>
    /// This is pretty much 1:1 with Button, but without the need of a movable component.
    /// </summary>
    public class ClickableItem : MonoBehaviour, IPointerClickHandler, ISubmitHandler
    {
        [SerializeField] private ButtonClickedEvent _onClick = new ButtonClickedEvent();
        
        private void Awake()
        {
            // The handler is removed in OnDestroy so Navigation's event stops calling this
            // component once it is destroyed.
            Navigation.WasClicked += WasClicked;
        }

        private void OnDestroy()
        {
            Navigation.WasClicked -= WasClicked;
        }

        private void WasClicked(GameObject clicked)
        {
            if (clicked != gameObject)
                return;

            // If the object also has a SelectableItem and is not the current selection, the click
            // only asks Navigation to select it. A later click while it is selected reaches Press.
            if (clicked.TryGetComponent(out SelectableItem _) && Navigation.Selection != clicked)
            {
                Navigation.TrySelect(clicked);
                return;
            }
            
            Press();
        }

        /// <summary>
        /// UnityEvent that is triggered when this input is used.
        /// </summary>
        public ButtonClickedEvent OnClick => _onClick;
        
        private void Press()
        {
            UISystemProfilerApi.AddMarker("Button.onClick", this);
            _onClick.Invoke();
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            // Right and middle clicks are ignored.
            if (eventData.button != PointerEventData.InputButton.Left)
                return;
            
            Navigation.TryClick(gameObject);
        }

        public virtual void OnSubmit(BaseEventData eventData)
        {
            Press();
        }
        
        [System.Serializable]
        public class ButtonClickedEvent : UnityEvent {}
    }
}
