/*
 * Loads a scene entry point through the load screen when one of F1 to F6 is pressed, testing every
 * mapping each frame.
 */
using System.Collections.Generic;

using UnityEngine;

public sealed class DebugLevelChange : MonoBehaviour
{
    /// <summary>
    /// Keys F1 to F6 map in order to W01_L01_E01 through W01_L06_E01.
    /// </summary>
    public static readonly KeyValuePair<KeyCode, SceneEntryPoint>[] MAPPINGS = new KeyValuePair<KeyCode, SceneEntryPoint>[]
    {
        new KeyValuePair<KeyCode, SceneEntryPoint>(KeyCode.F1, SceneEntryPoint.W01_L01_E01),
        new KeyValuePair<KeyCode, SceneEntryPoint>(KeyCode.F2, SceneEntryPoint.W01_L02_E01),
        new KeyValuePair<KeyCode, SceneEntryPoint>(KeyCode.F3, SceneEntryPoint.W01_L03_E01),
        new KeyValuePair<KeyCode, SceneEntryPoint>(KeyCode.F4, SceneEntryPoint.W01_L04_E01),
        new KeyValuePair<KeyCode, SceneEntryPoint>(KeyCode.F5, SceneEntryPoint.W01_L05_E01),
        new KeyValuePair<KeyCode, SceneEntryPoint>(KeyCode.F6, SceneEntryPoint.W01_L06_E01),
    };

    private void Update()
    {
        for (int i = 0; i < MAPPINGS.Length; i++)
        {
            if (Input.GetKeyDown(MAPPINGS[i].Key))
            {
                SceneManager.LoadScene(MAPPINGS[i].Value, SceneManager.LoadMode.UseLoadscreen);
            }
        }
    }
}
