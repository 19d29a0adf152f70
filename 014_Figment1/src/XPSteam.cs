/*
 * Controls a steam particle effect drawn on a canvas tied to the UI camera, which is found by
 * name; without one, the object disables itself. Its position is the screen point of the XP bar's
 * steam exit, converted to world space on XPMaxChanged, after a load and at each Play. Pre-load
 * stops and clears all particles.
 */
using System.Linq;
using UnityEngine;
using ZaldeLix.Identifiable;
using ZaldeLix.Utility;

public sealed class XPSteam : MonoBehaviour
{
    const string UI_CAMERA_NAME = "UICamera";
    public Canvas steamCanvas;
    public XPBarUI xpBar;

    public ParticleSystem[] particles;
    public ControlledAudioSourceClip steamStartAudio;

    void Start()
    {
        // Takes the first camera whose name contains the constant, in allCameras order.
        Camera uiCamera = Camera.allCameras.Where(c => c.name.Contains(UI_CAMERA_NAME)).FirstOrDefault();

        if (uiCamera == null)
        {
            gameObject.SetActive(false);
            return;
        }

        steamCanvas.worldCamera = uiCamera;
        xpBar.XPMaxChanged += UpdatePosition;

        SaveManager.OnPostLoad += HandlePostLoad;
        SaveManager.OnPreLoad += HandlePreLoad;
    }

    void OnDestroy()
    {
        xpBar.XPMaxChanged -= UpdatePosition;
    }

    void HandlePreLoad()
    {
        Stop(ParticleSystemStopBehavior.StopEmittingAndClear);
    }

    void UpdatePosition()
    {
        transform.position = CameraManager.Camera.ScreenToWorldPoint(xpBar.steamExitScreenTransform.position);
    }

    void HandlePostLoad()
    {
        UpdatePosition();
    }

    public void Stop(ParticleSystemStopBehavior stopBehaviour)
    {
        foreach (var p in particles)
        {
            p.StopNonAlloc(false, stopBehaviour);
        }
    }

    public void Play()
    {
        UpdatePosition();
        // Local simulation makes emitted particles move with this transform.
        SetSpace(ParticleSystemSimulationSpace.Local);

        steamStartAudio.SafePlay();

        foreach (var p in particles)
        {
            // Each system is played with true as its argument.
            p.PlayNonAlloc(true);
        }
    }

    void SetSpace(ParticleSystemSimulationSpace space)
    {
        foreach (var p in particles)
        {
            var main = p.main;
            main.simulationSpace = space;
        }
    }
}
