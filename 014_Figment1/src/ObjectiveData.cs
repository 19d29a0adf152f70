using System;
using ZaldeLix.State;
using InControl;
/// <summary>
///     A input type wrappers.
/// </summary>
[Serializable]
public struct ObjectiveData
{
    /// <summary>
    ///     Constructs an instance of <see cref="ObjectiveData" />.
    /// </summary>
    /// <param name="duration"> Duration of the objective box. </param>
    /// <param name="playerAction"> Type of input to be used. </param>
    public ObjectiveData(float duration = 15f, InputType playerAction = InputType.None,
        bool overrideDuration = false)
    {
        this.duration = duration;
        this.playerAction = playerAction;
        this.overrideDuration = overrideDuration;
    }

    public bool overrideDuration;
    public float duration;

    [UnityEngine.SerializeField]
    private InputType playerAction;

    /// <summary>
    ///     Gets <see cref="InControl.PlayerAction" /> of <see cref="playerAction" />.
    /// </summary>
    /// <example>
    ///     <code>Debug.Log(PlayerAction.IsPressed);</code>
    /// </example>
    public PlayerAction PlayerAction
    {
        get
        {
            // Move maps to the Up action only; None and any unlisted value give null, so callers
            // must handle a missing action.
            switch (playerAction)
            {
                case InputType.Dodge:
                    return InputManager.GameAction.Dodge;
                case InputType.Attack:
                    return InputManager.GameAction.Attack;
                case InputType.Interact:
                    return InputManager.GameAction.Use;
                case InputType.Inventory:
                    return InputManager.GameAction.OpenInventory;
                case InputType.Pause:
                    return InputManager.GameAction.Pause;
                case InputType.Move:
                    return InputManager.GameAction.Up;
                default:
                    return null;
            }
        }
    }

    /// <summary>
    /// Field order here must match GetState exactly: duration, input type as an int, then the
    /// override flag.
    /// </summary>
    public void SetState(IReader reader)
    {
        duration = reader.ReadSingle();
        // The enum is stored by its integer value, so reordering or inserting InputType members
        // changes what saved data loads as.
        playerAction = (InputType) reader.ReadInt32();
        overrideDuration = reader.ReadBoolean();
    }

    public void GetState(IWriter writer)
    {
        writer.Write(duration);
        writer.Write((int) playerAction);
        writer.Write(overrideDuration);
    }

    public enum InputType
    {
        None,
        Dodge,
        Attack,
        Interact,
        Inventory,
        Pause,
        Move
    }
}
