/*
 * Exposes a single inspector-assigned prefab reference and has no behaviour of its own.
 */
using UnityEngine;

public sealed class ObjectHealthDisplay : MonoBehaviour
{
    public GameObject healthObjectPrefab;
}
