/*
 * Removes a spawned smudge once more than eight seconds have passed since its Awake.
 */
using UnityEngine;

public sealed class RatSmudge : MonoBehaviour
{
    private float stayTime = 8f;
    private float spawnTime;

    private void Awake()
    {
        spawnTime = Time.time;
    }

    private void Update()
    {
        if (Time.time - spawnTime > stayTime)
        {
            Destroy(gameObject);
        }
    }
}
