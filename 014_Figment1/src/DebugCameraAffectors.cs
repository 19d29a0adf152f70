/*
 * Shows an on-screen label listing the names of the camera controller's current affectors. It
 * starts disabled and is switched on and off by the ToggleCameraAffectors cheat.
 */
using System.Linq;

using UnityEngine;
using ZaldeLix.Cheats;

public class DebugCameraAffectors : MonoBehaviour
{
    CameraController cam;

    const char SEPARATOR = ' ';
    const string CONTROLLER_FORMAT = "[{0}]";

    private void Awake()
    {
        cam = GetComponent<CameraController>();
        // A disabled component gets no OnGUI calls, so the overlay stays hidden until toggled.
        enabled = false;
    }

    [Cheat]
    public static void ToggleCameraAffectors()
    {
        var debugAffectors = FindObjectOfType<DebugCameraAffectors>();
        debugAffectors.enabled = !debugAffectors.enabled;
    }

    private void OnGUI()
    {
        var textBuilder = new System.Text.StringBuilder();
        textBuilder.Append("CAM AFFECTORS:");

        // Produces "CAM AFFECTORS: None" when there are none; otherwise each name follows in
        // brackets after a space.
        if (!cam.Affectors.Any())
        {
            textBuilder.Append(SEPARATOR);
            textBuilder.Append("None");
        }
        else
        {
            foreach (var affector in cam.Affectors)
            {
                textBuilder.Append(SEPARATOR);
                textBuilder.AppendFormat(CONTROLLER_FORMAT, affector.name);
            }
        }

        string text = textBuilder.ToString();
        GUI.Label(GetScreenPos(text, GUI.skin.box), text, GUI.skin.box);
    }

    public static Rect GetScreenPos(string text, GUIStyle style)
    {
        Vector2 pos = new Vector2(0f, 0f);
        Vector2 size = style.CalcSize(new GUIContent(text));
        // Places the box at the left edge one text line down, so a label 22 pixels high starts at
        // y 22.
        pos.y += size.y;

        return new Rect(pos, size);
    }
}
