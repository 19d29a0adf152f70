/*
 * Pooled wrapper around an XWeaponTrail. AddDodgeTrail takes an instance from PoolManager,
 * attaches it at the parent's origin with no rotation and activates the trail. Free deactivates
 * the trail when the pool reclaims it.
 */
using XftWeapon;
using UnityEngine;
using ZaldeLix.Utility;

public sealed class DodgeTrail : MonoBehaviour, IPoolable
{
    #region Fields

    [HideInInspector]
    public int dodgeNumber;
    public XWeaponTrail trail;

    [HideInInspector]
    public float creationTime;

    #endregion Fields

    #region Functions

    public static DodgeTrail AddDodgeTrail(DodgeTrail prefab, Transform parent)
    {
        DodgeTrail trail = PoolManager.Allocate(prefab);
        trail.transform.parent = parent;
        trail.transform.localPosition = Vector3Utility.zero;
        trail.transform.localRotation = QuaternionUtility.identity;

        trail.trail.Activate();

        return trail;
    }
    public void Allocate()
    {

    }

    public void Free()
    {
        trail.Deactivate();
    }

    #endregion Functions
}
