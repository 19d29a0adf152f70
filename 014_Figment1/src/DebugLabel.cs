/*
 * Draws a colored line of text, right-aligned, in a 20-pixel strip 10 pixels above the bottom of
 * the screen.
 */
using UnityEngine;

public sealed class DebugLabel : MonoBehaviour
{
    public Color color;
    public string text;

    private void OnGUI()
    {
        GUI.color = color;

        // On a 1080-pixel screen the strip starts at y 1050, with 10-pixel margins at the sides.
        GUILayout.BeginArea(new Rect(new Vector2(10, (Screen.height - 20) - 10), new Vector2(Screen.width - 20, 20)));

        GUILayout.BeginHorizontal();
        GUILayout.FlexibleSpace();
        GUILayout.Label(text);
        GUILayout.EndHorizontal();

        GUILayout.EndArea();
    }
}
