/// <summary>
/// Shows the attack touch control only while a player manager exists, the sword is visible and
/// attacking is enabled, and while sheathing is not forced (a null ForceSheath counts as not
/// forced).
/// </summary>
public class AttackButtonEnabler : TouchControlEnabler
{
    protected override bool IsActive()
    {
        return PlayerManager.HasInstance && PlayerManager.Sword.Visible && PlayerManager.Fight.attackEnabled && !(PlayerManager.Sword.ForceSheath ?? false);
    }
}
