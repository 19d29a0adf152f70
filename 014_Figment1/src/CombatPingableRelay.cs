/*
 * Relays CombatManager changes to three trigger collections: combat enter, victory exit and escape
 * exit. A Bool ping switches transmit; while it is off, combat events are ignored entirely,
 * including the inCombat update. Propagate resends the current state derived from inCombat and the
 * last exit type, and the state methods pack these as bools. CompanionInvisibilityWarp calls
 * CompanionManager.Warp(null) when its renderer stops being visible during normal play in the
 * active scene.
 */
using System.Collections.Generic;
using ZaldeLix.State;
using UnityEngine;
using ZaldeLix.Identifiable;
using LinqExtensions;

public sealed class CombatPingableRelay : PingableStateBehaviour
{
    [Tooltip("If true, triggers the targets when combat changes. If false, the targets are not triggered.")]
    public bool transmit = true;
    public CombatantType combatant;
    public BehaviourTriggerCollection combatEnterTargets = new BehaviourTriggerCollection("On Combat Enter");
    public BehaviourTriggerCollection combatExitVictoryTargets = new BehaviourTriggerCollection("On Combat Victory");
    public BehaviourTriggerCollection combatExitEscapeTargets = new BehaviourTriggerCollection("On Combat Escape");

	private bool inCombat;
    /// <summary>
    /// Null means no exit has been recorded yet, so Propagate then sends false to both exit
    /// collections.
    /// </summary>
    private CombatExitType? latestExitType;

	private void Awake()
	{
		inCombat = false;
		latestExitType = default;
	}

	protected override void Start()
    {
        base.Start();
        CombatManager.CombatChanged += CombatChanged;
        ActivatableManager.RegisterSender(this);
    }

    public override void Propagate()
    {
        combatEnterTargets.Propagate(this, inCombat);
        // E.g. inCombat false and a Victory exit send enter false, victory true and escape false.
        combatExitVictoryTargets.Propagate(this, !inCombat && latestExitType == CombatExitType.Victory);
        combatExitEscapeTargets.Propagate(this, !inCombat && latestExitType == CombatExitType.Escape);
    }

	private void CombatChanged(CombatChangedEventArgs eventArgs)
    {
        if (!transmit)
        {
            return;
        }

        // Taken from every combat change, even for other combatant types; only the invocations
        // below are limited to the configured type.
        inCombat = eventArgs.InCombat;
        if (eventArgs.Combatant != null && eventArgs.Combatant.CombatantType == combatant)
        {
            // Entering sets both exit collections to false, so a previous victory or escape output
            // is cleared.
            if (eventArgs.InCombat)
            {
                combatEnterTargets.Invoke(this, true);
                combatExitVictoryTargets.Invoke(this, false);
                combatExitEscapeTargets.Invoke(this, false);
                return;
            }

            latestExitType = eventArgs.CombatExitType;
            combatEnterTargets.Invoke(this, false);

            // For exit types other than Victory or Escape, only enter is set false, though the
            // type is still recorded.
            switch (eventArgs.CombatExitType)
            {
                case CombatExitType.Victory:
                    combatExitVictoryTargets.Invoke(this, true);
                    break;

                case CombatExitType.Escape:
                    combatExitEscapeTargets.Invoke(this, true);
                    break;
            }
        }
    }

    public override void Ping(ErrorLessStateBehaviour sender, PingParameter parameter, float animationDelay, int index)
    {
        if (parameter.parameterType == PingParameterType.Bool)
        {
            base.Ping(sender, parameter, animationDelay, index);
        }
        else
        {
            LogWrongTypeError(parameter);
        }
    }

    public override void AppearPinged(ErrorLessStateBehaviour sender, PingParameter parameter)
    {
        if (parameter.parameterType == PingParameterType.Bool)
        {
            // The ping value turns relaying of combat changes on or off.
            transmit = parameter.boolParameter;
        }
        else
        {
            LogWrongTypeError(parameter);
        }
    }

    #region State
    /// <summary>
    /// Written in the order transmit, inCombat, has-exit, then is-escape when an exit exists;
    /// SetState reads them in the same order. Any exit type other than Escape is read back as
    /// Victory.
    /// </summary>
    public override void GetState(IWriter writer)
    {
        var boolWriter = new BooleanWriter(writer);
        boolWriter.Write(transmit);
        boolWriter.Write(inCombat);

        boolWriter.Write(latestExitType != null);
        if (latestExitType != null)
        {
            boolWriter.Write(latestExitType == CombatExitType.Escape);
        }
        boolWriter.Close();
    }

    public override void SetState(IReader reader)
    {
        var boolReader = new BooleanReader(reader);
        transmit = boolReader.Read();
        inCombat = boolReader.Read();

        if (boolReader.Read())
        {
            latestExitType = boolReader.Read() ? CombatExitType.Escape : CombatExitType.Victory;
        }
        else
        {
            latestExitType = null;
        }
    }
    #endregion

    public override IEnumerable<IActivationNode> Receivers => combatEnterTargets.Receivers.Concat(combatExitVictoryTargets.Receivers).Concat(combatExitEscapeTargets.Receivers);
}

/// <summary>
/// Calls CompanionManager.Warp(null) when this object's renderer becomes invisible to all cameras.
/// </summary>
public sealed class CompanionInvisibilityWarp : MonoBehaviour
{
    private bool isApplicationQuitting;
    private bool isRunning;

    private bool IsInCorrectScene => gameObject.scene == UnityEngine.SceneManagement.SceneManager.GetActiveScene();

    private void Awake()
    {
        isApplicationQuitting = false;
        isRunning = false;
    }

    private void Start()
    {
        isRunning = true;
    }

    private void OnApplicationQuit()
    {
        isApplicationQuitting = true;
    }

    private void OnDestroy()
    {
        isRunning = false;
    }

    private void OnBecameInvisible()
    {
        // Skipped during scene changes, while quitting, before Start or after destroy, and outside
        // the active scene.
        if(!SceneManager.IsChangingScene && !isApplicationQuitting && isRunning && IsInCorrectScene)
        {
            CompanionManager.Warp(null);
        }
    }
}
