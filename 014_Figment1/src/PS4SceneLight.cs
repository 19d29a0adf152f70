/*
 * Cycles the controller light through a per-world colour gradient and survives scene loads. Scene
 * state changes select the World.None entry when the intermediate scene is ready and the current
 * world's entry at target scene start; Update steps t by speed about once a second and sends the
 * evaluated colour to InputManager.
 */
using System.Collections.Generic;
using UnityEngine;

public class PS4SceneLight : MonoBehaviour
{
    [System.Serializable]
    private struct SceneLight
    {
        public World world;
        public Gradient levelGradient;
    }

    [SerializeField] private List<SceneLight> lights = new List<SceneLight>();
    [SerializeField] private float speed;

    [SerializeField] private SceneLight currentLight;
    [SerializeField] private Color currentColor;
    [SerializeField] private float t;
    private float lastTime;


    void Start()
    {
        SceneManager.OnStateChanged += HandleSceneStateChanged;
        DontDestroyOnLoad(gameObject);
    }

    void HandleSceneStateChanged(SceneManager.SceneState state)
    {
        switch (state)
        {
            case SceneManager.SceneState.IntermediateSceneReady:
                SetGradient(World.None);

                break;
            case SceneManager.SceneState.TargetSceneStart:
                SetGradient(SceneManager.World);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// With duplicate worlds the last entry wins; with no match currentLight is unchanged.
    /// </summary>
    void SetGradient(World world)
    {
        foreach (var light in lights)
        {
            if (light.world == world)
            {
                currentLight = light;
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
        if(currentLight.world == World.None)
        {
            if(!SceneManager.QueuedEntryPoint.HasValue)
                return;

            SetGradient(SceneManager.GetWorld(SceneManager.QueuedEntryPoint.Value));
        }

        float time = Time.time;
        if (time - lastTime < 1.0f)
            return;

        t += speed;
        currentColor = currentLight.levelGradient.Evaluate(t);

        InputManager.SetControllerLight(currentColor);

        // The colour for t at or past 1 is sent before the wrap, so with speed 0.25 the values are
        // 0.25, 0.5, 0.75, 1, then 0.25 again.
        if (t >= 1)
        {
            t = 0;
        }

        lastTime = time;
    }
}
