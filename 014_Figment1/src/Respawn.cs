/*
 * Teleports the player to a saved point after it falls below y = -20. Left Shift saves the current
 * position as that point, and Left Control restores the start position.
 */
using UnityEngine;

public sealed class Respawn : MonoBehaviour
{
    Vector3 startPos;
    Vector3 respawnPos;
    void Start()
    {
        startPos = GlobalVars.player.position;
        respawnPos = startPos;
    }

    // Update is called once per frame
    void Update()
    {
        if (GlobalVars.player.position.y < -20f)
        {
            GlobalVars.player.position = respawnPos;
        }
        if (Input.GetKeyDown(KeyCode.LeftShift))
        {
            respawnPos = GlobalVars.player.position;
        }
        if (Input.GetKeyDown(KeyCode.LeftControl))
        {
            respawnPos = startPos;
        }
    }
}
