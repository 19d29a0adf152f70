using UnityEngine;

/// <summary>
/// An extension to the orb that grants xp to the player upon collection
/// </summary>
public sealed class XPOrb : Orb
{
    protected override void OnOrbCollected()
    {
        GiveXP();
        // The XP is given before despawning, so valuePoints is read while the orb is still set up.
        Despawn();
    }

    protected override void OnTouch()
    {
        IngameUIManager.BarUIs.fading.ShowUI();
    }

    private void GiveXP()
    {
        PlayerManager.Health.XP += valuePoints;
    }

    protected override void OnPickup()
    {
        base.OnPickup();

        PlayerManager.PlayerAppearance.glow.Glow();
    }
}
