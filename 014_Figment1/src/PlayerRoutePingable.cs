/*
 * Sends the player along an auto-walk path when pinged and fires follow-up triggers when the
 * player arrives. AppearPinged hands path.Path, with the speed factor, acceleration and rotation
 * speed, to PlayerManager.AutoMove.TravelPath, passing this object as the callback handler.
 * AutoMoveFinished then invokes onDestinationReached only on success and sets wasInvoked. That
 * flag is saved and restored through GetState and SetState, and Propagate sends it to the
 * receivers. Start registers the object as a sender with ActivatableManager.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using ZaldeLix.Identifiable;
using ZaldeLix.Utility;
using ZaldeLix.State;

/// <summary>
/// Similar to <seealso cref="PlayerSplinePingable"/> except that this moves the player on a path which updates movement speed.
/// Useful for preventing enemies getting stuck in cutscenes.
/// </summary>
public sealed class PlayerRoutePingable : PingableStateBehaviour, PlayerAutoMove.IPlayerAutoMoveCallbackHandler, IIdentifiable
{
    [Tooltip("The path to make the player walk.")]
    public AutoWalkPath path;

    [Tooltip ("Factor of the players maximum movement speed to use while walking. 1 is 100%, 0 is 0%.")]
    public float speedFactor = 1.0f;
    [Tooltip ("Acceleration and decelleration in max speed change per second.")]
    public float celleration = .8f;
    [Tooltip ("Rotation speed during walk in degrees per second.")]
    public float rotationSpeed = 200;

    [Tooltip ("Targets to invoke when the player is done walking.")]
    public BehaviourTriggerCollection onDestinationReached = new BehaviourTriggerCollection ("On Destination Reached");

    /// <summary>
    /// True once an arrival has fired onDestinationReached. It survives save and load through
    /// GetState and SetState.
    /// </summary>
    private bool wasInvoked;

    void Awake ()
    {
        wasInvoked = false;
    }

    protected override void Start ()
    {
        base.Start ();
        ActivatableManager.RegisterSender (this);
    }

    public override void Propagate ()
    {
        // Sends the stored flag, so receivers see true only after an arrival has happened.
        onDestinationReached.Propagate (this, wasInvoked, 0f);
    }

    public override void Ping (ErrorLessStateBehaviour sender, PingParameter parameter, float animationDelay, int index)
    {
        if (parameter.parameterType == PingParameterType.None)
            base.Ping (sender, parameter, animationDelay, index);
        else
            LogWrongTypeError (parameter);
    }

    public override void AppearPinged (ErrorLessStateBehaviour sender, PingParameter parameter)
    {
        if (parameter.parameterType == PingParameterType.None)
            PlayerManager.AutoMove.TravelPath(this, path.Path, speedFactor, celleration, rotationSpeed, this);
        else
            LogWrongTypeError (parameter);
    }

    private void HandleDestinationReached(bool destinationReached)
    {
        // A false result fires nothing and leaves wasInvoked unchanged.
        if(destinationReached)
        {
            onDestinationReached.Invoke(this, true, 0f);
            // The receivers are invoked before the flag is set.
            wasInvoked = true;
        }
    }

    public override System.Collections.Generic.IEnumerable<IActivationNode> Receivers => onDestinationReached.Receivers;

    public override void SetState (IReader reader)
    {
        // Reads exactly the one boolean that GetState writes, so the two methods must change
        // together.
        wasInvoked = reader.ReadBoolean ();
    }

    public override void GetState (IWriter writer)
    {
        writer.Write (wasInvoked);
    }

    public void AutoMoveFinished(bool success) => HandleDestinationReached(success);
}
