/*
 * Keeps active dodge trails in first-in, first-out order. StartTrail appends a pooled trail, and
 * Unparent fades the oldest one out and returns it to the pool after FADE_OUT_DURATION.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public sealed class DodgeTrailCreator : MonoBehaviour
{
    #region Fields

    public DodgeTrail dodgeTrailPrefab;
    public Transform trailParent;

    public List<DodgeTrail> trailList;

    private const float FADE_OUT_DURATION = 0.2f;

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
        // With an empty list, the call does nothing.
        if (trailList.Count > 0)
        {
            trailList[0].GetComponent<XftWeapon.XWeaponTrail>().StopSmoothly(FADE_OUT_DURATION);
            // The coroutine keeps its own reference, so the entry can be removed from the list
            // right away.
            StartCoroutine(FreeAfterFade(trailList[0]));
            trailList.RemoveAt(0);
        }
    }

    // The trail goes back to the pool once it has faded out.
    private IEnumerator FreeAfterFade(DodgeTrail trail)
    {
        yield return new WaitForSeconds(FADE_OUT_DURATION);
        PoolManager.Free(trail);
    }
    #endregion Functions
}
