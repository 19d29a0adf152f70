/*
 * At start-up, fires one of two trigger collections depending on whether a relay can currently be
 * used.
 */
using ZaldeLix;
using ZaldeLix.Identifiable;
using ZaldeLix.State;
using UnityEngine;

public class GeometrySquareWebsFixer : ErrorLessStateBehaviour
{
    public UseableRelay doorKnockInteraction;
    public BehaviourTriggerCollection enable;
    public BehaviourTriggerCollection disable;

    protected override void Start()
    {
        base.Start();
        if (doorKnockInteraction.canBeUsed)
            disable.Invoke(this, true, 0f);
        else
            enable.Invoke(this, true, 0f);
    }

    /// <summary>
    /// Both state hooks are empty, so nothing is saved and Start re-derives the choice each time.
    /// </summary>
    public override void SetState(IReader reader)
    {

    }

    public override void GetState(IWriter writer)
    {

    }

}
