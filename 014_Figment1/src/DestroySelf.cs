/*
 * Lets a call to DestroyGameObject remove the whole GameObject this component sits on.
 */
using UnityEngine;

public class DestroySelf : MonoBehaviour
{
    public void DestroyGameObject()
    {
        Destroy(gameObject);
    }
}
