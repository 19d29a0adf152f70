/*
 * Shows a ring of pooled orb graphics evenly spaced around a rotating holder and removes one on
 * each plain ping. A removed orb plays its particles and hands its transform to orbSpawner as the
 * position override. A Reset ping refills the ring up to orbTotal. Orbs are keyed by their angle
 * in whole degrees, so AddOrb, RemoveOrb and the gizmo all walk the same 360 / orbTotal grid. Only
 * the removed and depleted flags are saved; after a load HandlePostLoad rebuilds the full ring and
 * reactivates the hit component.
 */
using ZaldeLix.Identifiable;
using ZaldeLix.State;
using ZaldeLix.Utility;
using LinqExtensions;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
///     A Health orb spawner. Produces <see cref="HealthOrb"/>s.
/// </summary>
public sealed class HealthSpawner : PingableStateBehaviour
{
    /// <summary>
    ///     Instance setup.
    /// </summary>
    [System.Serializable]
    public class Setup
    {
        public Transform centerGlow;
        public Transform orbHolder;
        public Transform orbGraphics;
        public HitableStateBehaviour onHit;
        public CapsuleCollider collider;
        public OrbSpawnPingable orbSpawner;
        public OneShotParticles[] orbSpawnParticles;
    }

    public Setup setup;

    public BehaviourTriggerCollection onOrbRemove;
    public BehaviourTriggerCollection onOrbsDepleted;

    [Range(1, 8)]
    public int orbTotal = 3;
    public float radius = 1f;
    public float rotationSpeed = 100f;

    private bool wasOrbRemoved;
    private bool wasOrbsDepleted;
    /// <summary>
    /// Keyed by angle in degrees; with orbTotal 3 the keys are 0, 120 and 240.
    /// </summary>
    private Dictionary<int, Transform> orbs = new Dictionary<int, Transform>();
    /// <summary>
    /// Base glow scale, multiplied by radius in OnValidate.
    /// </summary>
    private Vector3 orgGlowSize = new Vector3(3, 2.5f, 1f);

    /// <summary>
    /// Editor hook: clamps orbTotal, moves existing orbs onto the current radius, and resizes the
    /// glow and capsule collider to match.
    /// </summary>
    public void OnValidate()
    {
        if (orbTotal < 1)
            orbTotal = 1;

        foreach (int key in orbs.Keys)
        {
            orbs[key].position = GetOrbPosition(key, radius);
        }

        if (setup.centerGlow != null)
            setup.centerGlow.localScale = orgGlowSize * radius;

        if (setup.collider != null && setup.orbHolder != null)
        {
            Vector3 center = setup.orbHolder.position;
            // The collider centre sits over the holder, one unit above the spawner, and is written
            // as an offset from the spawner's position.
            center.y = transform.position.y + 1f;
            setup.collider.center = (center - transform.position);
            setup.collider.radius = radius;
        }
    }
    
    private void Awake()
    {
        wasOrbRemoved = false;
        wasOrbsDepleted = false;
    }
    
    protected override void Start()
    {
        base.Start();
        PoolManager.PreAllocate(setup.orbGraphics);
        foreach (var p in setup.orbSpawnParticles)
            PoolManager.PreAllocate(p);
        
        SaveManager.OnPostLoad += HandlePostLoad;
        ActivatableManager.RegisterSender(this);
    }

    private void Update()
    {
        // The orbs are parented to the holder, so rotating it spins the whole ring.
        setup.orbHolder.Rotate(Vector3Utility.up, rotationSpeed * Time.deltaTime);
    }
    
    public override void Propagate()
    {
        onOrbRemove.Propagate(this, wasOrbRemoved);
        onOrbsDepleted.Propagate(this, wasOrbsDepleted);
    }

    private void HandlePostLoad()
    {
        // Forcing clears any existing orbs and rebuilds all orbTotal of them, whatever the current
        // count.
        SetOrbAmount(orbTotal, true);
        setup.onHit.IsActive = true;
    }

    private void SetOrbAmount(int newAmount, bool force = false)
    {
        // Growing past orbTotal or forcing frees every orb and adopts the new total, so the angle
        // grid is rebuilt for the new count.
        if (newAmount > orbTotal || force)
        {
            foreach(var orb in orbs.Values)
                PoolManager.Free(orb);

            orbs.Clear();
            orbTotal = newAmount;
            
        }

        // Example: 3 orbs and newAmount 2 give dif -1, so RemoveOrb runs once. A forced rebuild to
        // 3 gives dif 3, so AddOrb runs three times. A dif of 0 leaves the loop at once.
        var dif = newAmount - orbs.Count;
        var polarity = dif > 0 ? 1 : -1;
        for (int i = 0; i != dif; i += polarity)
        {
            if (polarity > 0)
            {
                AddOrb(newAmount);
            }
            else
            {
                RemoveOrb();
            }
        }

        // Reaching zero orbs sets the depleted flag and notifies its receivers.
        if (orbs.Count == 0)
        { 
            wasOrbsDepleted = true;
            onOrbsDepleted.Invoke(this, wasOrbsDepleted);
        }
        
    }

    private Vector3 GetOrbPosition(int angle, float radius)
    {
        // The slot angle is turned about the Y axis, then by the holder's rotation; angle 0 gives
        // holder position plus holder rotation times forward times radius.
        Quaternion rot = Quaternion.Euler(0f, angle, 0f);

        return setup.orbHolder.position + (setup.orbHolder.rotation * rot * Vector3Utility.forward * radius);
    }

    private void AddOrb(int total)
    {
        // Integer step: total 3 gives 120. Total 7 gives 51, producing eight slots (0 to 357), of
        // which only the first seven get filled.
        var step = 360 / total;
        for (int angle = 0; angle < 360; angle += step)
        { 
            // Fills the lowest free angle and stops; if every slot is taken, nothing is added.
            if(!orbs.ContainsKey(angle))
            {
                Transform orb = PoolManager.Allocate(setup.orbGraphics);

                orb.parent = setup.orbHolder;
                orb.position = GetOrbPosition(angle, radius);

                orbs[angle] = orb;

                break;
            }
        }
    }

    private void RemoveOrb()
    {
        // Uses orbTotal rather than the current count so the angles match those AddOrb used.
        var step = 360 / orbTotal;
        for (int angle = 0; angle < 360; angle += step)
        {
            Transform orb;
            if(orbs.TryGetValue(angle, out orb))
            {          
                // Particles play at the orb's position before it goes back to the pool.
                for (int j = 0; j < setup.orbSpawnParticles.Length; j++)
                    PoolManager.Allocate<OneShotParticles>(setup.orbSpawnParticles[j], true, orb.position).Play();

                setup.orbSpawner.positionOverride = orb;
                PoolManager.Free(orb);
                orbs.Remove(angle);
                // destroy the first orb in the orb holder.
                wasOrbRemoved = true;
                onOrbRemove.Invoke(this, wasOrbRemoved);

                break;
            }
        }
    }
    
    public override void Ping(ErrorLessStateBehaviour sender, PingParameter parameter, float animationDelay, int index)
    {
        // Only None and Reset are forwarded to the base handler; any other type is logged.
        switch (parameter.parameterType)
        {
            case PingParameterType.None:
            case PingParameterType.Reset:
                base.Ping(sender, parameter, animationDelay, index);
                break;
            default:
                LogWrongTypeError(parameter);
                break;
        }
    }

    public override void AppearPinged(ErrorLessStateBehaviour sender, PingParameter parameter)
    {
        switch (parameter.parameterType)
        {
            case PingParameterType.None:
                // Each plain ping removes one orb until none remain; further pings do nothing.
                if(orbs.Count > 0)
                    SetOrbAmount(orbs.Count - 1);
                break;
            case PingParameterType.Reset:
                // Not forced and not above orbTotal, so existing orbs stay and only missing slots
                // are refilled; with 1 of 3 left, two are added.
                SetOrbAmount(orbTotal);
                break;
            default:
                LogWrongTypeError(parameter);
                break;
        }
    }

    public override void SetState(IReader reader)
    {
        // Only the two flags are restored, in the order GetState wrote them; the orbs themselves
        // come from HandlePostLoad.
        var boolReader = new BooleanReader(reader);
        wasOrbRemoved = boolReader.Read();
        wasOrbsDepleted = boolReader.Read();
    }

    public override void GetState(IWriter writer)
    {
        var boolWriter = new BooleanWriter(writer);
        boolWriter.Write(wasOrbRemoved);
        boolWriter.Write(wasOrbsDepleted);
        boolWriter.Close();
    }
    private void OnDrawGizmos()
    {
        Color gizColor = Gizmos.color;
        if (setup.orbHolder != null && orbTotal > 0)
        {
            // Slot spheres are drawn only outside play mode, using the same integer step as
            // AddOrb; the circle is drawn in both modes.
            if (!UnityEngine.Application.isPlaying)
            {
                var step = 360 / orbTotal;

                float size = 0.2f;
                for (int angle = 0; angle < 360; angle += step)
                {
                    Gizmos.color = new Color(0.1f, 4f, 0.1f, 0.8f);
                    Gizmos.DrawSphere(GetOrbPosition(angle, radius), size);
                }
            }

            GizmosUtility.DrawCircle(setup.orbHolder.position, radius, setup.orbHolder.rotation);
        }
        // Restores the caller's gizmo colour.
        Gizmos.color = gizColor;
    }

    public override IEnumerable<IActivationNode> Receivers { get { return onOrbRemove.Receivers.Concat(onOrbsDepleted.Receivers); } }
    public override IIdentifiableStateType StateBehaviourType
    {
        // Takes the lower enum value of the two trigger collections' state types.
        get { return (IIdentifiableStateType)Mathf.Min((int)onOrbRemove.GetStateType(IIdentifiableStateType.Normal), (int)onOrbsDepleted.GetStateType(IIdentifiableStateType.Normal)); }
    }
}
