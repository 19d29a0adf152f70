/*
 * Tags an art prefab with the mapping it is registered under.
 */
using UnityEngine;
using InControl;

public sealed class DeviceControlArt : MonoBehaviour {
    public DeviceControlMapping mapping;
}
