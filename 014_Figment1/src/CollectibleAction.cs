/*
 * Defines an InControl action set for moving through and choosing collectibles. The constructor
 * creates six named actions, then attaches their default keyboard and gamepad bindings. Directions
 * use the left stick plus WASD and the arrow keys. Selection uses Action1 or either Shift key, and
 * closing uses Action2 or Escape.
 */
using InControl;

public sealed class CollectibleAction : PlayerActionSet
{
    public PlayerAction Left { get; private set; }
    public PlayerAction Right { get; private set; }
    public PlayerAction Up { get; private set; }
    public PlayerAction Down { get; private set; }
    public PlayerAction Select { get; private set; }
    public PlayerAction Back { get; private set; }

    public CollectibleAction()
    {
        // Assign must run before SetDefaults, because the defaults are added to the PlayerAction
        // instances that Assign stores in the properties; in the reverse order those properties
        // would still be null.
        Assign();
        SetDefaults();
    }

    private void Assign()
    {
        Left = CreatePlayerAction("COLLECTIBLE_MOVE_LEFT");
        Right = CreatePlayerAction("COLLECTIBLE_MOVE_RIGHT");
        Up = CreatePlayerAction("COLLECTIBLE_MOVE_UP");
        Down = CreatePlayerAction("COLLECTIBLE_MOVE_DOWN");
        Select = CreatePlayerAction("COLLECTIBLE_SELECT");
        Back = CreatePlayerAction("COLLECTIBLE_CLOSE");
    }

    private void SetDefaults()
    {
        // Right /////////////////////////////////////////////////////////////
        Right.AddDefaultBinding(InputControlType.LeftStickRight);
        Right.AddDefaultBinding(Key.D);
        Right.AddDefaultBinding(Key.RightArrow);
        // Left /////////////////////////////////////////////////////////////
        Left.AddDefaultBinding(InputControlType.LeftStickLeft);
        Left.AddDefaultBinding(Key.A);
        Left.AddDefaultBinding(Key.LeftArrow);
        // Up /////////////////////////////////////////////////////////////
        Up.AddDefaultBinding(InputControlType.LeftStickUp);
        Up.AddDefaultBinding(Key.W);
        Up.AddDefaultBinding(Key.UpArrow);
        // Down /////////////////////////////////////////////////////////////
        Down.AddDefaultBinding(InputControlType.LeftStickDown);
        Down.AddDefaultBinding(Key.S);
        Down.AddDefaultBinding(Key.DownArrow);
        // Select /////////////////////////////////////////////////////////////
        Select.AddDefaultBinding(InputControlType.Action1);
        Select.AddDefaultBinding(Key.LeftShift);
        Select.AddDefaultBinding(Key.RightShift);
        // Back /////////////////////////////////////////////////////////////
        Back.AddDefaultBinding(InputControlType.Action2);
        Back.AddDefaultBinding(Key.Escape);
    }
}
