/// <summary>
/// Spider collider setups: no collision, agent, projectile, or projectile trigger.
/// </summary>
public enum SpiderColliderMode
{
    NoCollision = 0,
    Agent = 1,
    Projectile = 2,
    ProjectileTrigger = 3,
}
