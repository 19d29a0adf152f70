using System.Collections.Generic;
using UnityEngine;

public sealed class DodgeTrailCreator : MonoBehaviour
{
    #region Fields

    public DodgeTrail dodgeTrailPrefab;
    public Transform trailParent;

    public List<DodgeTrail> trailList;

    #endregion Fields

    #region Functions

    private void Start()
    {
        PoolManager.PreAllocate(dodgeTrailPrefab, 1);
    }

    public void StartTrail()
    {
        trailList.Add(DodgeTrail.AddDodgeTrail(dodgeTrailPrefab, trailParent));
    }

    public void Unparent()
    {
        if (trailList.Count > 0)
        {
            trailList[0].GetComponent<XftWeapon.XWeaponTrail>().StopSmoothly(0.2f);
            trailList.RemoveAt(0);
        }
    }
    #endregion Functions
}
