/*
 * Component with an empty Awake and no other behaviour.
 */
using UnityEngine;

public sealed class HealthOrbSpawnPingable : MonoBehaviour
{
    void Awake()
    {
    }
}
