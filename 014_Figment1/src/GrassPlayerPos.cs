/*
 * Publishes this object's world position every frame as the global shader vector _PlayerPos.
 */
using UnityEngine;


public sealed class GrassPlayerPos : MonoBehaviour
{
    void Update ()
    {
        Shader.SetGlobalVector("_PlayerPos", transform.position);
    }
}
