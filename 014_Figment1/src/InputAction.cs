/*
 * Builds the gameplay action set for movement, use, attack, dodge, inventory, pause, cancel,
 * screenshot and tap. The constructor records the input type, creates the actions, then adds
 * defaults in two layers. First, the binding style decides which face button belongs to Use and
 * which to Dodge. Then a shared step adds keys for the current keyboard layout plus stick, D-pad,
 * mouse and system-button bindings. Both settings are read from InputManager once, when the set is
 * built, and Tap gets no default binding here.
 */
using InControl;

public sealed class InputAction : PlayerActionSet
{
	public PlayerAction Up { get; private set; }
	public PlayerAction Down { get; private set; }
	public PlayerAction Left { get; private set; }
	public PlayerAction Right { get; private set; }
	public PlayerAction Use { get; private set; }
	public PlayerAction Attack { get; private set; }
	public PlayerAction Dodge { get; private set; }
	public PlayerAction OpenInventory { get; private set; }
	public PlayerAction Pause { get; private set; }
	public PlayerAction Cancel { get; private set; }
	public PlayerAction Screenshot { get; private set; }
	public PlayerAction Tap { get; private set; }

	public InputAction(BindingSourceType inputType = BindingSourceType.None)
	{
		LastInputType = inputType;
		Assign();
		SetDefaults();
	}

	private void Assign()
	{
		Up = CreatePlayerAction("CONTROL_PLAYER_MOVE_UP");
		Down = CreatePlayerAction("CONTROL_PLAYER_MOVE_DOWN");
		Left = CreatePlayerAction("CONTROL_PLAYER_MOVE_LEFT");
		Right = CreatePlayerAction("CONTROL_PLAYER_MOVE_RIGHT");
		Use = CreatePlayerAction("CONTROL_PLAYER_USE");
		Attack = CreatePlayerAction("CONTROL_PLAYER_ATTACK");
		Dodge = CreatePlayerAction("CONTROL_PLAYER_DODGE");
		OpenInventory = CreatePlayerAction("CONTROL_INVENTORY_OPEN");
		Pause = CreatePlayerAction("CONTROL_MENU_PAUSE");
		Cancel = CreatePlayerAction("CONTROL_CANCEL");
		Screenshot = CreatePlayerAction("CONTROL_SCREENSHOT");
		Tap = CreatePlayerAction("CONTROL_TAP");
	}

	private void SetDefaults()
	{
		// The oriental and occidental styles differ only in swapping Action1 and Action2 between
		// Use and Dodge. Everything else comes from SetCommonDefaults, which both branches call.
		if ( InputManager.BindingStyle == BindingStyle.Oriental ) {
			SetOrientalDefaults();
		} else {
			SetOccidentalDefaults();
		}
	}

	private void SetOccidentalDefaults()
	{
		Use.AddDefaultBinding(InputControlType.Action1);
		Dodge.AddDefaultBinding(InputControlType.Action2);

		SetCommonDefaults();
	}

	private void SetOrientalDefaults()
	{
		Use.AddDefaultBinding(InputControlType.Action2);
		Dodge.AddDefaultBinding(InputControlType.Action1);

		SetCommonDefaults();
	}

	/// <summary>
	/// Picks six keys from the keyboard layout and adds them as defaults. Any layout other than
	/// Azerty or Dvorak falls back to W, A, S, D, with Q for inventory and E for use. Example:
	/// Azerty gives Z, Q, S, D for up, left, down, right, A for inventory and E for use.
	/// </summary>
	private void SetKeyboardLayout(KeyboardLayout layout)
	{
		Key up, down, left, right, use, openInventory;
		switch (layout) {
			case KeyboardLayout.Azerty:
				up = Key.Z;
				left = Key.Q;
				down = Key.S;
				right = Key.D;
				openInventory = Key.A;
				use = Key.E;
				break;
			case KeyboardLayout.Dvorak:
				up = Key.Comma;
				left = Key.A;
				down = Key.O;
				right = Key.E;
				openInventory = Key.Quote;
				use = Key.Period;
				break;
			default:
				up = Key.W;
				left = Key.A;
				down = Key.S;
				right = Key.D;
				openInventory = Key.Q;
				use = Key.E;
				break;
		}

		Up.AddDefaultBinding(up);
		Down.AddDefaultBinding(down);
		Right.AddDefaultBinding(right);
		Left.AddDefaultBinding(left);
		Use.AddDefaultBinding(use);
		OpenInventory.AddDefaultBinding(openInventory);
	}

	private void SetCommonDefaults()
	{
		// The layout keys are added first, and each direction ends with four defaults: a layout
		// key, the left stick, the D-pad and an arrow key.
		SetKeyboardLayout(InputManager.KeyboardLayout);

		Up.AddDefaultBinding(InputControlType.LeftStickUp);
		Up.AddDefaultBinding(InputControlType.DPadUp);
		Up.AddDefaultBinding(Key.UpArrow);

		Down.AddDefaultBinding(InputControlType.DPadDown);
		Down.AddDefaultBinding(InputControlType.LeftStickDown);
		Down.AddDefaultBinding(Key.DownArrow);

		Right.AddDefaultBinding(InputControlType.DPadRight);
		Right.AddDefaultBinding(InputControlType.LeftStickRight);
		Right.AddDefaultBinding(Key.RightArrow);

		Left.AddDefaultBinding(InputControlType.DPadLeft);
		Left.AddDefaultBinding(InputControlType.LeftStickLeft);
		Left.AddDefaultBinding(Key.LeftArrow);

		// Use gets LeftShift in addition to its layout key and face button, for three defaults in
		// all.
		Use.AddDefaultBinding(Key.LeftShift);

		Attack.AddDefaultBinding(Mouse.LeftButton);
		Dodge.AddDefaultBinding(Mouse.RightButton);

		// Attack can come from the left mouse button, Action3, the right trigger or Control. Dodge
		// can come from the right mouse button, its face button, the left trigger or Space.
		Attack.AddDefaultBinding(InputControlType.Action3);
		Attack.AddDefaultBinding(InputControlType.RightTrigger);
		Attack.AddDefaultBinding(Key.Control);

		Dodge.AddDefaultBinding(InputControlType.LeftTrigger);
		Dodge.AddDefaultBinding(Key.Space);

		OpenInventory.AddDefaultBinding(InputControlType.Action4);

		// Escape and every system-style gamepad button listed below all map to Pause.
		Pause.AddDefaultBinding(Key.Escape);
		Pause.AddDefaultBinding(InputControlType.Back);
		Pause.AddDefaultBinding(InputControlType.Start);
		Pause.AddDefaultBinding(InputControlType.System);
		Pause.AddDefaultBinding(InputControlType.Options);
		Pause.AddDefaultBinding(InputControlType.Pause);
		Pause.AddDefaultBinding(InputControlType.Menu);
		Pause.AddDefaultBinding(InputControlType.Home);
		Pause.AddDefaultBinding(InputControlType.View);
		Pause.AddDefaultBinding(InputControlType.Power);
		Pause.AddDefaultBinding(InputControlType.Plus);

		// Cancel pairs Backspace with the left bumper, and Screenshot pairs F12 with the Select
		// button.
		Cancel.AddDefaultBinding(Key.Backspace);
		Cancel.AddDefaultBinding(InputControlType.LeftBumper);

		Screenshot.AddDefaultBinding(Key.F12);
		Screenshot.AddDefaultBinding(InputControlType.Select);
	}
}
