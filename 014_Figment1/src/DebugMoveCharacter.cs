/*
 * Marks a spot in the scene for placing the player during debugging. MovePlayer puts the player at
 * this transform, raised by the character controller's skin width, and sets the camera move speed
 * to 3000. Edit-mode gizmos show the spot in green or red depending on testingMode.
 */
using System.Collections;

using UnityEngine;

using ZaldeLix.Utility;

public sealed class DebugMoveCharacter : MonoBehaviour
{
    /// <summary>
    /// Null until HandlePostLoad sets it to false after two end-of-frame waits.
    /// </summary>
    public static bool? WillDebugMove { get; private set; } = null;
    public bool testingMode = false;

    Transform player;
    CharacterController controller;
    public Mesh playerMesh;

    Color CurrentColor => testingMode ? Color.green : Color.red;
    Color GetColor(float alpha)
    {
        // Subtracting 1 minus alpha from the alpha channel leaves it at alpha, so 0.5 gives a
        // half-transparent color.
        return CurrentColor - new Color(0f, 0f, 0f, 1f - alpha);
    }

    Vector3 Target => transform.position;
    public CharacterController Controller
    {

        get
        {
            // Found on first access and then cached.
            if (controller == null)
                controller = FindObjectOfType<CharacterController>();
            return controller;
        }
    }

    private void Start()
    {
        if (player == null)
            player = GameObject.FindGameObjectWithTag("Player").transform;
    }

    private IEnumerator HandlePostLoad()
    {
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        WillDebugMove = false;
    }

    private void MovePlayer()
    {
        player.position = Target + Vector3Utility.up * Controller.skinWidth;

        CameraManager.CameraController.DefaultBehaviour.moveSpeed = 3000f;
    }

    private void OnDrawGizmos()
    {
        if (!Application.isPlaying)
        {
            Vector3 size = Vector3Utility.one;
            Color previousColor = Gizmos.color;

            // Draws four marks at sizes 0.2, 1.0, 1.8 and 2.6, each with alpha lowered by a third
            // of its size: about 0.93, 0.67, 0.4 and 0.13.
            for (float i = 0.2f; i < 3f; i += 0.8f)
            {
                Gizmos.color = CurrentColor - new Color(0f, 0f, 0f, i / 3f);
                GizmosUtility.DrawPositionMark(Target, i);
            }

            Gizmos.color = GetColor(0.5f);
            Gizmos.DrawCube(Target, size);
            Gizmos.color = GetColor(1f);
            if (playerMesh != null)
                Gizmos.DrawMesh(playerMesh, Target, Quaternion.AngleAxis(-90f, Vector3Utility.right));

            Gizmos.color = GetColor(1f);
            Gizmos.DrawLine(Target, Target + Vector3Utility.up * 1000f);

            Gizmos.color = previousColor;
        }
    }
}
