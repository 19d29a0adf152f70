/*
 * Builds the menu navigation action set. The constructor records the input type, creates the named
 * actions and a two-axis Movement action composed from the four directions, then adds defaults.
 * The binding style read from InputManager decides whether Action1 selects and Action2 goes back,
 * or the reverse. Every other binding is shared: directions accept the D-pad, both sticks, WASD
 * and the arrows, and Back accepts Escape, two mouse buttons and a long list of system-style
 * gamepad buttons.
 */
using InControl;

public sealed class MenuAction : PlayerActionSet
{
    public PlayerAction Left { get; private set; }
    public PlayerAction Right { get; private set; }
    public PlayerAction Up { get; private set; }
    public PlayerAction Down { get; private set; }
    public PlayerAction Select { get; private set; }
    public PlayerAction Back { get; private set; }
    public PlayerAction Close { get; private set; }
    public PlayerAction Revert { get; private set; }
    public PlayerAction Apply { get; private set; }
    public PlayerTwoAxisAction Movement { get; private set; }
    public PlayerAction OpenPhotoBooth { get; private set; }
    public PlayerAction SharePhoto { get; private set; }

    public MenuAction(BindingSourceType inputType = BindingSourceType.None)
    {
        LastInputType = inputType;
        Assign();
        SetDefaults();
    }

    private void Assign()
    {
        Left = CreatePlayerAction("MENU_MOVE_LEFT");
        Right = CreatePlayerAction("MENU_MOVE_RIGHT");
        Up = CreatePlayerAction("MENU_MOVE_UP");
        Down = CreatePlayerAction("MENU_MOVE_DOWN");
        Select = CreatePlayerAction("MENU_SELECT");
        Back = CreatePlayerAction("MENU_BACK");
        Close = CreatePlayerAction("MENU_CLOSE");
        Revert = CreatePlayerAction("MENU_REVERT");
        Apply = CreatePlayerAction("MENU_APPLY");
        // Movement must be created after the four directions because it is built from them.
        // InControl takes them as negative X, positive X, negative Y and positive Y, so Left and
        // Down give the negative ends.
        Movement = CreateTwoAxisPlayerAction(Left, Right, Down, Up);
        OpenPhotoBooth = CreatePlayerAction("MENU_OPEN_PHOTOBOOTH");
        SharePhoto = CreatePlayerAction("MENU_SHARE_PHOTO");
    }

    private void SetDefaults()
    {
        // Only the Select and Back face buttons depend on the style; both branches then call
        // SetCommonDefaults.
        if ( InputManager.BindingStyle == BindingStyle.Oriental ) {
            SetOrientalDefaults();
        }
        else {
            SetOccidentalDefaults();
        }
    }

    private void SetOccidentalDefaults()
    {
        Select.AddDefaultBinding(InputControlType.Action1);
        Back.AddDefaultBinding(InputControlType.Action2);

        SetCommonDefaults();
    }

    private void SetOrientalDefaults()
    {
        Select.AddDefaultBinding(InputControlType.Action2);
        Back.AddDefaultBinding(InputControlType.Action1);

        SetCommonDefaults();
    }

    private void SetCommonDefaults()
    {
        // back is only a local alias of the Back property, so bindings added through it land on
        // the same action.
        var back = Back;
        // Right
        Right.AddDefaultBinding(InputControlType.DPadRight);
        // Directions accept the right stick as well as the left, which the gameplay and
        // collectible sets do not.
        Right.AddDefaultBinding(InputControlType.RightStickRight);
        Right.AddDefaultBinding(InputControlType.LeftStickRight);
        Right.AddDefaultBinding(Key.D);
        Right.AddDefaultBinding(Key.RightArrow);
        // Left
        Left.AddDefaultBinding(InputControlType.DPadLeft);
        Left.AddDefaultBinding(InputControlType.RightStickLeft);
        Left.AddDefaultBinding(InputControlType.LeftStickLeft);
        Left.AddDefaultBinding(Key.A);
        Left.AddDefaultBinding(Key.LeftArrow);
        // Up
        Up.AddDefaultBinding(InputControlType.LeftStickUp);
        Up.AddDefaultBinding(InputControlType.RightStickUp);
        Up.AddDefaultBinding(InputControlType.DPadUp);
        Up.AddDefaultBinding(Key.W);
        Up.AddDefaultBinding(Key.UpArrow);
        // Down
        Down.AddDefaultBinding(InputControlType.DPadDown);
        Down.AddDefaultBinding(InputControlType.RightStickDown);
        Down.AddDefaultBinding(InputControlType.LeftStickDown);
        Down.AddDefaultBinding(Key.S);
        Down.AddDefaultBinding(Key.DownArrow);
        // Select
        Select.AddDefaultBinding(Key.Space);
        Select.AddDefaultBinding(Key.Return);
        // Back
        back.AddDefaultBinding(Key.Escape);
        // Back also takes the right and fourth mouse buttons. Its gamepad list ends with Minus,
        // which the gameplay Pause bindings do not include.
        back.AddDefaultBinding(Mouse.Button4);
        back.AddDefaultBinding(Mouse.RightButton);
        back.AddDefaultBinding(InputControlType.Back);
        back.AddDefaultBinding(InputControlType.Start);
        back.AddDefaultBinding(InputControlType.System);
        back.AddDefaultBinding(InputControlType.Options);
        back.AddDefaultBinding(InputControlType.Pause);
        back.AddDefaultBinding(InputControlType.Menu);
        back.AddDefaultBinding(InputControlType.Home);
        back.AddDefaultBinding(InputControlType.View);
        back.AddDefaultBinding(InputControlType.Power);
        back.AddDefaultBinding(InputControlType.Plus);
        back.AddDefaultBinding(InputControlType.Minus);
        // Apply
        Apply.AddDefaultBinding(InputControlType.Action3);
        // Reset
        Revert.AddDefaultBinding(InputControlType.Action4);

        // The photo booth actions use numbered gamepad buttons instead of named controls.
        OpenPhotoBooth.AddDefaultBinding(InputControlType.Button10);
        SharePhoto.AddDefaultBinding(InputControlType.Button11);
    }
}
