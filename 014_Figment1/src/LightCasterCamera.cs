/*
 * Component whose Start and Update methods both do nothing.
 */
using UnityEngine;

public class LightCasterCamera : MonoBehaviour
{
    void Start()
    {
    }

    void Update()
    {
    }
}
