/*
 * Enables or disables every collider on this object and its children to match the activatable's
 * visible appearance. The collider list is cached in Awake. Start and SetState apply the logical
 * Enabled flag, while appearance changes apply the flag passed with them; logical enable changes
 * alone do not touch the colliders.
 */
using ZaldeLix.Identifiable;
using ZaldeLix.State;
using UnityEngine;

public sealed class ActivatableCollider : ActivatableStateBehaviour
{
    private Collider[] cachedColliders;

    protected override void Awake()
    {
        base.Awake();
        // GetComponentsInChildren also returns colliders on this GameObject itself.
        cachedColliders = GetComponentsInChildren<Collider>();
    }

    protected override void Start()
    {
        base.Start();
        SetColliderEnabled(Enabled);
    }

    void SetColliderEnabled(bool enabled)
    {
        for(int i = 0; i < cachedColliders.Length; i++)
        {
            cachedColliders[i].enabled = enabled;
        }
    }

    protected override void HandleEnabledChanged(ErrorLessStateBehaviour sender, float animationDelay)
    {
    }

    protected override void HandleAppearanceChanged(ErrorLessStateBehaviour sender, bool enabled)
    {
        SetColliderEnabled(enabled);
    }

    /// <summary>
    /// After the base class restores Enabled from the save, the colliders are resynchronized to it.
    /// </summary>
    public override void SetState(IReader reader)
    {
        base.SetState(reader);
        SetColliderEnabled(Enabled);
    }
}
