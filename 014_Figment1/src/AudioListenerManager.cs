/*
 * Keeps a single AudioListener object under the persistent manager root. On every physics step it
 * copies the position and rotation of the Transform set as Target, or falls back to the world
 * origin with identity rotation when none is set. Instance finds or creates the manager on first
 * access, and static properties expose its position and listener.
 */
using ZaldeLix.Utility;
using UnityEngine;
using Utility = ZaldeLix.Utility;
using ZaldeLix.LegacyManagers;

/// <summary>
/// Keeps the audio listener at the position and rotation of its target.
/// </summary>
public sealed class AudioListenerManager : MonoBehaviour
{
    private static AudioListenerManager instance;

    private Transform cachedTransform;
    private Transform target;
    private AudioListener cachedAudioListener;

    // ReSharper disable once ConvertToAutoProperty
    public static AudioListenerManager Instance
    {
        get
        {
            EnsureExistence();
            return instance;
        }
    }

    /// <summary>
    /// Check if a Audio Listener Manager instance exists and create one if it doesn't.
    /// </summary>
    public static void EnsureExistence()
    {
        if (instance != null)
        {
            return;
        }

        AudioListenerManager component = FindObjectOfType<AudioListenerManager>();

        if (component == null)
        {
            // A created manager gets its own AudioListener; a manager found in the scene only has
            // one if it was placed there with it, otherwise AudioListener is null.
            GameObject gameObject =
                new GameObject("AudioListenerManager", typeof(AudioListenerManager), typeof(AudioListener));
            component = gameObject.GetComponent<AudioListenerManager>();
        }

        instance = component;
        component.Initialize();
    }

    private void Initialize()
    {
        cachedTransform = this.GetComponent<Transform>();
        cachedAudioListener = cachedTransform.GetComponent<AudioListener>();
        // Passing true keeps the current world position when moving under the persistent root.
        transform.SetParent(ManagerRoot.PersistentRoot, true);
    }

    /// <summary>
    /// Initialize singleton when it is created. 
    /// </summary>
    private void Start()
    {
        if (instance == null)
        {
            instance = this;
            Initialize();
            return;
        }

        if (instance != this)
        {
            this.Warning("Multiple Audio Listener Managers in scene.");
            // Only the duplicate component is removed; its GameObject and any listener on it stay.
            Destroy(this);
        }
    }

    public static Transform Target
    {
        get => Instance.target;
        set => Instance.target = value;
    }

    public static Vector3 Position => Instance.cachedTransform.position;

    public static AudioListener AudioListener => Instance.cachedAudioListener;

    private void FixedUpdate()
    {
        // Following happens in FixedUpdate, so the listener moves at the physics rate, not every
        // rendered frame.
        if (target != null)
        {
            cachedTransform.position = target.position;
            cachedTransform.rotation = target.rotation;
        }
        else
        {
            cachedTransform.position = Vector3Utility.zero;
            cachedTransform.rotation = QuaternionUtility.identity;
        }
    }
}
