/*
 * While CheatsEnabled is true, the keypad shifts the default camera behaviour's screen offset and
 * orthographic size, and both values are written back every frame. The reset key restores a zero
 * offset and the size recorded in Start.
 */
using UnityEngine;

using ZaldeLix.Utility;

/// <summary>
/// Press keypad 8, 4, 5 and 6 to move, keypad plus and minus to zoom, keypad 0 to reset.
/// </summary>
public sealed class DebugMoveCamera : MonoBehaviour
{
    CameraController cam;
    float startingOrthographicSize;

    bool CheatsEnabled = false;

    private void Awake()
    {
        cam = GetComponent<CameraController>();
    }

    private void Start()
    {
        // Captured in Start, after Awake has cached the controller, so the reset target is the
        // size the scene begins with.
        startingOrthographicSize = cam.DefaultBehaviour.target.orthographicSize;
    }

    private void Update()
    {
        if (CheatsEnabled)
        {
            Vector2 screenMOffset = cam.DefaultBehaviour.target.screenOffset;
            float orthoSize = cam.DefaultBehaviour.target.orthographicSize;

            if (Input.GetKey(KeyCode.Keypad8))
            {
                // The offset moves at 10 units per second, and opposite keys held together cancel
                // out.
                screenMOffset.y += 10f * Time.deltaTime;
            }
            if (Input.GetKey(KeyCode.Keypad5))
            {
                screenMOffset.y -= 10f * Time.deltaTime;
            }
            if (Input.GetKey(KeyCode.Keypad4))
            {
                screenMOffset.x -= 10f * Time.deltaTime;
            }
            if (Input.GetKey(KeyCode.Keypad6))
            {
                screenMOffset.x += 10f * Time.deltaTime;
            }

            //Zoom
            if (Input.GetKey(KeyCode.KeypadPlus) && orthoSize > 0f)
            {
                orthoSize -= 5f * Time.deltaTime;
            }
            if (Input.GetKey(KeyCode.KeypadMinus))
            {
                orthoSize += 5f * Time.deltaTime;
            }

            //Reset
            if (Input.GetKey(KeyCode.Keypad0))
            {
                // The reset is applied after the movement and zoom keys, so it wins when held
                // together with them.
                screenMOffset = Vector2Utility.zero;
                orthoSize = startingOrthographicSize;
            }

            cam.DefaultBehaviour.target.screenOffset = screenMOffset;
            cam.DefaultBehaviour.target.orthographicSize = orthoSize;
        }
    }
}
