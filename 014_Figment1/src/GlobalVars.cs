/*
 * Publishes the Player-tagged object's transform and shared interaction settings as statics. Awake
 * needs an object tagged Player to exist.
 */
using UnityEngine;

public sealed class GlobalVars : MonoBehaviour {
    public static Transform player;
    
    public static float interactDist = 3f;
    public static bool powerAvailable = false;

    void Awake() {
        player = GameObject.FindWithTag("Player").transform;
    }
}
