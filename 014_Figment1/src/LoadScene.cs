/*
 * Loads a scene entry point once, delay seconds of scaled time after Start. It uses a direct
 * transition or the load screen depending on mode.
 */
using UnityEngine;

public sealed class LoadScene : MonoBehaviour
{
    [Tooltip("The entrypoint to load.")]
    public SceneEntryPoint entryPoint;
    [Tooltip("The method used for loading the next scene.")]
    public SceneLoadMode mode;
    [Tooltip("Delay in seconds from start until the scene load is started.")]
    public float delay;
    private float loadTime;
    public enum SceneLoadMode
    {
        LoadImmediate,
        LoadWithLoadScreen
    }

    private void Start()
    {
        loadTime = Time.time + delay;
    }
    private void Update()
    {
        // The strict comparison means a zero delay loads on the first Update in which Time.time
        // has moved past the Start time.
        if (Time.time > loadTime) {
            Load();
            // An infinite load time keeps the check false from then on, so the load starts only
            // once.
            loadTime = float.PositiveInfinity;
        }
    }
    private void Load()
    {
        if (mode != SceneLoadMode.LoadWithLoadScreen)
            SceneManager.LoadScene(entryPoint, SceneManager.LoadMode.DirectTransition, true);
        else
            SceneManager.LoadScene(entryPoint, SceneManager.LoadMode.UseLoadscreen, true);
    }
}
