/*
 * Bridges pings to a HealthBar. It keeps an integer health from 0 to maxHealth and turns each ping
 * into damage, healing, visibility or a full reset. It passes health to the bar as a fraction of
 * maxHealth and sizes the bar's chunks on Start. GetState and SetState carry visibility and
 * health.
 */
using System.Runtime.CompilerServices;
using ZaldeLix.Identifiable;
using ZaldeLix.State;
using ZaldeLix.Utility;
using UnityEngine;

public sealed class HealthbarPingable : PingableStateBehaviour
{
    
    public TargetMatcherCreator healthbarCreator;
    public int maxHealth;

    HealthBar healthBar;
    int health;
    
    private void Awake()
    {
        health = maxHealth;
    }

    protected override void Start()
    {
        base.Start();
        healthBar = healthbarCreator.TargetMatcher as HealthBar;
        if (healthBar == null) this.Error("Expected Healthbar Creator to contain health bar.");
        // One divider per health point, so each default ping removes one chunk.
        healthBar.SetChunks(maxHealth);
    }

    public override void AppearPinged(ErrorLessStateBehaviour sender, PingParameter parameter)
    {
        switch (parameter.parameterType)
        {
            // A ping with no parameter deals 1 damage; Int adds its value, so negative values deal
            // damage.
            case PingParameterType.None:
                AddHealth(-1);
                break;
            case PingParameterType.Bool:
                healthBar.SetVisible(parameter.boolParameter);
                break;
            case PingParameterType.Int:
                AddHealth(parameter.intParameter);
                break;
            case PingParameterType.Reset:
                health = maxHealth;
                healthBar.SetHealth(1, force: true);
                break;
            default:
                LogWrongTypeError(parameter);
                break;
        }
    }

    void AddHealth(int amount)
    {
        // Clamped to 0..maxHealth: with maxHealth 5, health 3 and amount -1, the bar gets 2/5 =
        // 0.4.
        this.health = Mathf.Clamp(this.health + amount, 0, maxHealth);
        healthBar.SetHealth((float)this.health / maxHealth);
    }

    public override void GetState(IWriter writer)
    {
        writer.Write(healthBar.Visible);
        writer.WriteByte(health);
    }

    public override void SetState(IReader reader)
    {
        healthBar.SetVisible(reader.ReadBoolean());
        health = reader.ReadByte();
        // In the plain mode, force snaps both rects to the restored value without a catch-up
        // animation.
        healthBar.SetHealth((float)health / maxHealth, force: true);
    }
}
