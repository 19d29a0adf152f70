/*
 * Links the scene's InControl input module to the menu actions and keeps mouse input in step with
 * the mouse state. Start assigns the move, submit and cancel actions and makes this object's
 * EventSystem the current one. It then subscribes to mouse state changes and applies the visible
 * state at once.
 */
using InControl;
using UnityEngine;
using UnityEngine.EventSystems;

[RequireComponent(typeof(InControlInputModule))]
public sealed class InputModuleActionAdapter : MonoBehaviour {
    private const SceneIdentifier MAIN_MENU_SCENE = SceneIdentifier.MainMenu;

    /// <summary>
    /// True in the main menu or while the game is paused, and false otherwise.
    /// </summary>
    private bool CanShowCursor => isMainMenu ? true : TimeManager.IsPaused ? true : false;

    private EventSystem eventSystem;

    private InControlInputModule inputModule;

    public bool IsPointerOverGameObject;


    private bool isMainMenu;

    private bool GetIsMouseEnabled() {
        return true;
    }

    private void Start() {
        isMainMenu = SceneManager.Scene == SceneIdentifier.MainMenu;

        var set = InputManager.MenuAction;
        inputModule = GetComponent<InControlInputModule>();

        if (inputModule != null) {
            inputModule.MoveAction = set.Movement;
            inputModule.SubmitAction = set.Select;
            inputModule.CancelAction = set.Back;
        }

        eventSystem = GetComponent<EventSystem>();

        if (eventSystem != null) {
            EventSystem.current = eventSystem;
        }

        if (GetIsMouseEnabled()) {
            InputManager.MouseStateChanged += HandleMouseStateChanged;

            // The visible state is applied once at start, so mouse input is on until the first
            // state change arrives.
            HandleMouseStateChanged(InputManager.MouseState.Visible);
        } else {
            inputModule.allowMouseInput = false;
        }
    }

    private void HandleMouseStateChanged(InputManager.MouseState state) {
        var allowMouse = state == InputManager.MouseState.Visible;

        // Only the visible state allows mouse input. Every other state turns it off.
        inputModule.allowMouseInput = allowMouse;

        var pointerData = new PointerEventData(EventSystem.current);

        // Sends a pointer-exit to the selected object, so any hover state it shows is cleared when
        // the mouse is switched on or off.
        ExecuteEvents.Execute(eventSystem.currentSelectedGameObject, pointerData, ExecuteEvents.pointerExitHandler);
    }
}
