/*
 * Sets the start color's red channel from the object's height once, in Start.
 */
using UnityEngine;

public sealed class ParticleYPosColor : MonoBehaviour
{
    private ParticleSystem partSys;

    private void Start()
    {
        partSys = base.GetComponent<ParticleSystem>();
        // Red is (y + 50) * 0.01, so y = -50 gives 0, y = 0 gives 0.5 and y = 50 gives 1; green
        // and blue are 0.
        partSys.startColor = new Color((base.transform.position.y + 50f) * 0.01f, 0f, 0f);
    }
}
