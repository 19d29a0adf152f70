using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Used for things like sprites to ensure they always 'face' the camera.
/// 
/// Only applies Update changes to the transform when <see cref="isVisible"/> is true.
/// Automatically detaches this script's Update method when not visible.
/// 
/// IMPORTANT: Requires parent being re-enabled manually if this scripts visibility is required.
/// </summary>
public sealed class LookAtCam : MonoBehaviour {
    public bool isVisible;
    private static readonly List<RendererEvents> RENDERER_EVENTS_BUFFER = new List<RendererEvents>();
    private static readonly List<Renderer> RENDERER_BUFFER = new List<Renderer>();
    private static readonly HashSet<GameObject> GAME_OBJECT_HASH_SET_BUFFER = new HashSet<GameObject>();
    
    private bool wasEnabledAtInstantiation;
    private Quaternion? targetRotation;
    private RendererEvents[] rendererEvents;
    
    public bool IsVisible {
        get {
            // Visible if any renderer in the hierarchy is visible. Null entries from destroyed
            // renderers count as hidden.
            for (int index = 0; index < rendererEvents.Length; index++) {
                RendererEvents rendererEvent = rendererEvents[index];
                bool isVisible = ((rendererEvent != null) && rendererEvent.IsVisible);

                if (isVisible) {
                    // Mirrors the result into the public field for inspection.
                    this.isVisible = true;

                    return true;
                }
            }

            this.isVisible = false;
            return false;
        }
    }

    private Quaternion? TargetRotation {
        get {
            // The camera rotation is captured once, on first access after the camera exists, and
            // reused after that. Sprites do not follow later camera turns.
            if (!targetRotation.HasValue && CameraManager.Exists) {
                targetRotation = CameraManager.Rotation;
            }

            return targetRotation;
        }
    }

    void Awake() {
        wasEnabledAtInstantiation = enabled;
        targetRotation = null;
        // Renderer events are hooked here only if this component starts enabled. Otherwise
        // they are hooked in Start.
        rendererEvents = wasEnabledAtInstantiation ? GetRendererEvents() : null;
    }

    void Start() {
        if (rendererEvents == null) {
            rendererEvents = GetRendererEvents();
        }

        // The script disables itself when not visible, and visibility callbacks turn it back on.
        enabled = IsVisible;

        if (enabled) {
            SetForward();
        }
    }

    void Update() {
        SetForward();
    }

    private RendererEvents[] GetRendererEvents() {
        // Static buffers avoid allocation but make this non-reentrant. All three buffers must be
        // cleared before returning.
        GetComponentsInChildren(RENDERER_BUFFER);

        foreach (Renderer renderer in RENDERER_BUFFER) {
            GameObject gameObject = renderer.gameObject;

            // One RendererEvents per GameObject, even if it holds several renderers, so the
            // handler is subscribed once.
            if (GAME_OBJECT_HASH_SET_BUFFER.Add(gameObject)) {
                RendererEvents rendererEvents = gameObject.GetComponent<RendererEvents>();

                if (rendererEvents == null) {
                    rendererEvents = gameObject.AddComponent<RendererEvents>();
                }

                rendererEvents.OnVisibleChanged += HandleVisibilityChanged;
                
                RENDERER_EVENTS_BUFFER.Add(rendererEvents);
            }
        }
        
        GAME_OBJECT_HASH_SET_BUFFER.Clear();
        RENDERER_BUFFER.Clear();

        RendererEvents[] result = RENDERER_EVENTS_BUFFER.ToArray();
        RENDERER_EVENTS_BUFFER.Clear();

        return result;
    }

    private void HandleVisibilityChanged(bool visible) {
        enabled = IsVisible;
    }

    private void SetForward() {
        if (TargetRotation.HasValue) {
            transform.rotation = TargetRotation.Value;
        }
    }
}
