/*
 * Applies the offset to the renderer's pivot once in Start; later changes to offset have no
 * effect.
 */
using UnityEngine;

public sealed class ParticleOffset : MonoBehaviour
{
    private ParticleSystemRenderer pSys;

    public Vector3 offset = ZaldeLix.Utility.Vector3Utility.zero;

    private void Start()
    {
        pSys = base.GetComponent<ParticleSystemRenderer>();
        pSys.pivot = offset;
    }
}
