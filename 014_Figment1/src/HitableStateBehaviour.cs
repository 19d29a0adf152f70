/*
 * Lets a set of colliders receive hits through HarmableManager. When a hit lands while the object
 * is active and its damage type matches harmedBy, it invokes the targets with an activated signal
 * and remembers that it did. Bool pings switch isActive, which is also what IsHarmable reports.
 * The bounds are measured once in Awake and kept as an offset from the transform, so Bounds
 * follows the object's movement without re-reading the colliders. The active flag and the fired
 * flag are saved packed into a single byte.
 */
using System.Collections.Generic;
using ZaldeLix;
using ZaldeLix.Identifiable;
using ZaldeLix.State;
using ZaldeLix.Utility;
using UnityEngine;

/// <summary>
/// Collider used in cooperation with hitter, can be activated and ping targets.
/// </summary>
public sealed class HitableStateBehaviour : PingableStateBehaviour, IHarmable, IActivationNode, IEnableable {

    public BehaviourTriggerCollection targets = new BehaviourTriggerCollection("Targets");

    public bool isActive = false;
    public BitStringEnumMask strikeEffects2 = new BitStringEnumMask(typeof(StrikeEffect2));
    /// <summary>
    /// Defaults to 0, so no damage type succeeds until at least one flag is set.
    /// </summary>
    [EnumFlag]
    public DamageType harmedBy = 0;
    public Collider[] colliders;

    private bool hasActivatedTargets = false;
    private Bounds bounds;
    private Vector3 boundsCenterOffset;

    public bool IsActive
    {
        get { return isActive; }
        set { isActive = value; }
    }

    public BitStringEnumMask StrikeEffects => strikeEffects2;

    public bool IsHarmable { get { return IsActive; } }

	#region MonoBehaviour
	private void Awake()
    {
        hasActivatedTargets = false;
        if (colliders.Length < 1)
        {
            this.Warning("{0} has no colliders defined.", name);
        }
		bounds = colliders.GetBounds();
		boundsCenterOffset = bounds.center - transform.position;
	}

	protected override void Start()
    {
        base.Start();
        ActivatableManager.RegisterSender(this);
        HarmableManager.Add(this, colliders);
    }
    #endregion

    #region IHitableStateBehaviour implementation
    public bool ReceiveDamage(int amount, Component source, DamageType damageType)
    {
        // The bitwise test succeeds when damageType shares any flag with harmedBy.
        bool successfulStrike = IsActive && (harmedBy & damageType) != 0;
        if (successfulStrike && targets != null)
        {
            targets.Invoke(this, true, 0f);
            // Apart from Awake and SetState, nothing clears this flag, so Propagate keeps
            // reporting the targets as activated after the first successful hit.
            hasActivatedTargets = true;
        }
        return successfulStrike;
    }
    #endregion

    public override void Propagate()
    {
        targets.Propagate(this, hasActivatedTargets, 0f);
    }

    #region PingableStateBehaviour implementation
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
            isActive = parameter.boolParameter;
        }
        else
        {
            LogWrongTypeError(parameter);
        }
    }
    #endregion

    #region IActivationNode implementation
    public override IEnumerable<IActivationNode> Receivers
    {
        get
        {
            foreach(IActivationNode receiver in base.Receivers)
            {
                yield return receiver;
            }
            foreach(IActivationNode receiver in targets.Receivers)
            {
                yield return receiver;
            }
        }
    }
	#endregion

	#region IState implementation
	public override void SetState(IReader reader)
    {
        byte packedBools = reader.ReadByte();

        // Bit 0 holds the active flag and bit 1 the fired flag, matching the order GetState packs
        // them in.
        IsActive = packedBools.Get(0);
        hasActivatedTargets = packedBools.Get(1);
    }

    public override void GetState(IWriter writer)
    {
        byte packedBools = 0;
        packedBools = packedBools.Set(0, IsActive);
        packedBools = packedBools.Set(1, hasActivatedTargets);
        writer.Write(packedBools);
    }
    #endregion

	public Bounds Bounds
	{
		get
		{
			// The center is moved to the current position plus the stored offset; the size stays
			// as measured in Awake.
			bounds.center = transform.position + boundsCenterOffset;
            return bounds;
		}
	}
}
