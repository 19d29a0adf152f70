/*
 * Pingable state behaviour that spawns a pooled one-shot particle effect when pinged, at
 * positionTransform if set or else at its own position. Only parameters of type None are accepted;
 * Ping and AppearPinged log any other type through LogWrongTypeError and do nothing else. Spawning
 * happens in AppearPinged, while Ping only passes the call on to the base class.
 */
using ZaldeLix.Identifiable;
using ZaldeLix.State;
using UnityEngine;

/// <summary>
/// A pingable component that does an effect of triggering a one shot particle system
/// </summary>
public sealed class OneShotParticleSystemPingable : PingableStateBehaviour
{
    //The particle system to trigger
    public OneShotParticles particles;

    //Optional spawn position transform
    [Header("Optional")]
    public Transform positionTransform;

    public override IIdentifiableStateType StateBehaviourType => IIdentifiableStateType.Normal;

    protected override void Start()
    {
		base.Start();

        PoolManager.PreAllocate(particles, 1);
    }

    public override void Ping(ErrorLessStateBehaviour sender, PingParameter parameter, float animationDelay, int index)
    {
        if (parameter.parameterType == PingParameterType.None)
            base.Ping(sender, parameter, animationDelay, index);
        else
            LogWrongTypeError(parameter);
    }

    private void SpawnParticles()
    {
        Vector3 position = positionTransform != null ? positionTransform.position : transform.position;

        //Spawn the particles
        PoolManager.Allocate(particles, position).Play();
    }

    public override void AppearPinged(ErrorLessStateBehaviour sender, PingParameter parameter)
    {
        if (parameter.parameterType == PingParameterType.None)
            SpawnParticles();
        else
            LogWrongTypeError(parameter);
    }

    /// <summary>
    /// Nothing is written or read, so spawned particles are not part of saved state.
    /// </summary>
    public override void SetState(IReader reader)
    {
    }

    public override void GetState(IWriter writer)
    {   
    }
}
