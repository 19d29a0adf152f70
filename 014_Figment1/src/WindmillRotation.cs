/*
 * Ties a sibling Windmill's rotation to this behaviour's Enabled state: Start finds it under the
 * parent and applies the current state, each enabled change reapplies it, and appearance changes
 * are ignored.
 */
using ZaldeLix.Identifiable;

public sealed class WindmillRotation : ActivatableStateBehaviour
{
    private Windmill windmill;

    protected override void Start()
    {
        base.Start();

        windmill = transform.parent.GetComponentInChildren<Windmill>();
        windmill.SetRotationActivated(Enabled);
    }

    protected override void HandleEnabledChanged(ErrorLessStateBehaviour sender, float animationDelay)
    {
        windmill.SetRotationActivated(Enabled);
    }

    protected override void HandleAppearanceChanged(ErrorLessStateBehaviour sender, bool enabled)
    {
        /* Ignore */
    }
}
