/*
 * Slides the objective panel's anchor point between in-game, pause-menu and inventory positions.
 * Menu and inventory events only change `target`, and `Update` moves both anchors toward it using
 * unscaled time, so the movement continues while time is scaled to zero. Movement pauses while the
 * objective fades out, and jumps straight to the target while the objective is nearly transparent.
 */
using TMPro;
using UnityEngine;

/// <summary>
/// Script to move objectiveui for readability.
/// </summary>
public class ObjectiveUIPlacement : MonoBehaviour
{
    private RectTransform rectTransform;
    
    [SerializeField]
    private ObjectiveUI objectiveUI;
    
    [SerializeField]
    private float speed = 5;
    
    [SerializeField]
    private Vector2 ingameAnchor;
    
    [SerializeField]
    private Vector2 menuAnchor;
    
    [SerializeField]
    private Vector2 inventoryAnchor;

    private Vector2 target;

    void Start()
    {
        rectTransform = GetComponent<RectTransform>();
        // Replaces any serialized reference with the first `ObjectiveUI` found on this object or
        // its children.
        objectiveUI = GetComponentInChildren<ObjectiveUI>();
        // Setting min and max to the same point makes the panel a point-anchored element.
        rectTransform.anchorMin = ingameAnchor;
        rectTransform.anchorMax = ingameAnchor;
        target = ingameAnchor;
        IngameUIManager.PauseMenu.OnActivation += OnMenuActivation;
        
        if (PlayerManager.PlayerManagerAndPlayerExists)
        {
            PlayerManager.Inventory.InventoryChanged += OnInventoryChanged;
        }
    }

    void Update()
    {
        // Holding position during a fade-out keeps the panel from sliding as it disappears.
        if (objectiveUI.interpolation.State == TInterpolatorState.MovingBackwards)
        {
            return;
        }
        
        // For example, a speed of 5 moves the anchor 5 units per second, so a full 0 to 1 crossing
        // takes 0.2 seconds.
        var a = Vector3.MoveTowards(rectTransform.anchorMin, target, Time.unscaledDeltaTime * speed);
        
        if (objectiveUI.Alpha < 0.1f)
        {
            // The panel jumps while nearly invisible, so the next fade-in starts at the right
            // place.
            a = target;
        }
        
        rectTransform.anchorMin = a;
        rectTransform.anchorMax = a;
    }

    private void OnMenuActivation(bool active)
    {
        target = active ? menuAnchor : ingameAnchor;
    }

    private void OnInventoryChanged(InventoryUpdateState state)
    {
        switch (state)
        {
            case InventoryUpdateState.Opened:
                target = inventoryAnchor;
                break;
            case InventoryUpdateState.Closed:
                target = ingameAnchor;
                break;
        }
    }
}
