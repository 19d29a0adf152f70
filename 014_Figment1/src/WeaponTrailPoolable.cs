using ZaldeLix.Utility;
using XftWeapon;

/// <summary>
/// Serializable XWeaponTrail that can be stored in the PoolManager.
/// </summary>
public sealed class WeaponTrailPoolable : UnityEngine.MonoBehaviour, IPoolable {
    /// <summary>
    /// The trail itself.
    /// </summary>
    public XWeaponTrail trail;

    /// <summary>
    /// How many attacks have been executed with this trail instance.
    /// </summary>
    [UnityEngine.HideInInspector] public int attackNumber;

    /// <summary>
    /// First time in seconds trail gets activated.
    /// </summary>
    [UnityEngine.HideInInspector] public float creationTime;

    /// <summary>
    /// Width of xft weapon trail particle system.
    /// Use this to find a good height for hitboxes from weapon trail particle system.
    /// </summary>
    public float trailWidth;
    
    
    /// <summary>
    /// Spawns a weapon trail in
    /// </summary>
    /// <param name="prefab">WeaponTrail to spawn.</param>
    /// <param name="parent">Parent to spawn it under.</param>
    /// <param name="attackNumber">Attack multiplier to allocate trail for.</param>
    public static WeaponTrailPoolable AddWeaponTrail(WeaponTrailPoolable prefab, UnityEngine.Transform parent, int attackNumber) {
        // Places the pooled trail at the parent's origin with no rotation and stamps it with the
        // current time and attack number before activating it.
        WeaponTrailPoolable result = PoolManager.Allocate(prefab);
        result.transform.parent = parent;
        result.transform.localPosition = Vector3Utility.zero;
        result.transform.localRotation = QuaternionUtility.identity;
        result.creationTime = UnityEngine.Time.time;
        result.attackNumber = attackNumber;
        result.trail.Activate();
        // Width is read after Activate, so it reflects the trail in its active state.
        result.trailWidth = result.trail.TrailWidth;
        
        return result;
    }

    public void Allocate() {}

    /// <summary>
    /// Free trail if it is no more needed.
    /// </summary>
    public void Free() {
        // Called when the pool takes the trail back; it is only deactivated, not destroyed, so it
        // can be reused.
        trail.Deactivate();
    }
}
