/*
 * Caches the scene's main camera, its controller and rotations derived from it. It also holds
 * lazily found post-process volumes, a light caster camera and a table of image effects indexed by
 * ImageEffectType. Instance finds or creates the manager and runs Initialize, which registers
 * Camera.main and resets the effect table and volume caches. EnsureExistence repeats that whenever
 * the current instance is not in the scene cached by CurrentScene. Static accessors read through
 * Instance, so each call can trigger that check.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.SceneManagement;
using Utility = ZaldeLix.Utility;
using ZaldeLix.LegacyManagers;

/// <summary>
/// Tracks current active camera. 
/// </summary>
public sealed class CameraManager : MonoBehaviour
{
    private static CameraManager instance;

    /// <summary>
    /// Shadows Component.transform and holds the camera's Transform, not the manager's own;
    /// Initialize uses base.transform to move the manager itself.
    /// </summary>
    private Transform transform;
    private Camera camera;
    private CameraController controller;
    private Quaternion rotation;
    private Quaternion inverseRotation;
    /// <summary>
    /// Yaw-only rotation built from the camera's forward with its vertical part removed.
    /// </summary>
    private Quaternion flatRotation;
    private PostProcessVolume mainGlobalPostProcessVolume;
    private PostProcessVolume frontGlobalPostProcessVolume;
    private ShaderImageEffect[] imageEffects;
    private static GameObject lightCasterCamera;
    /// <summary>
    /// Filled on the first read of CurrentScene and not refreshed afterwards.
    /// </summary>
    private Scene? currentScene;

    public static bool Exists => instance != null && Camera != null;

    public static Camera Camera => Instance.camera;

    public static Transform Transform => Instance.transform;

    public static CameraController CameraController => Instance.controller;

    public static Quaternion Rotation => Instance.rotation;

    public static Quaternion InverseRotation => Instance.inverseRotation;

    public static Quaternion FlatRotation => Instance.flatRotation;

    public static PostProcessVolume MainGlobalPostProcessVolume
    {
        get
        {
            if (Instance.mainGlobalPostProcessVolume == null)
            {
                // Scans every PostProcessVolumeType while nothing is cached; if several are
                // MainGlobal, the last one in the returned array wins, and when none match the
                // scan repeats on the next read.
                PostProcessVolumeType[] results = FindObjectsOfType<PostProcessVolumeType>();

                foreach (PostProcessVolumeType result in results)
                {
                    if (result.volumeType == PostProcessVolumeType.VolumeType.MainGlobal)
                    {
                        Instance.mainGlobalPostProcessVolume = result.GetComponent<PostProcessVolume>();
                    }
                }
            }

            if (Instance.mainGlobalPostProcessVolume != null)
            {
                return Instance.mainGlobalPostProcessVolume;
            }

            return null;
        }
    }

    public static PostProcessVolume FrontGlobalPostProcessVolume
    {
        get
        {
            if (Instance.frontGlobalPostProcessVolume == null)
            {
                PostProcessVolumeType[] results = FindObjectsOfType<PostProcessVolumeType>();

                foreach (PostProcessVolumeType result in results)
                {
                    if (result.volumeType == PostProcessVolumeType.VolumeType.FrontGlobal)
                    {
                        Instance.frontGlobalPostProcessVolume = result.GetComponent<PostProcessVolume>();
                    }
                }
            }

            if (Instance.frontGlobalPostProcessVolume != null)
            {
                return Instance.frontGlobalPostProcessVolume;
            }

            return null;
        }
    }

    public static GameObject LightCasterCamera
    {
        get
        {
            if (lightCasterCamera == null)
            {
                // Stored in a static field, so it survives Initialize and is looked up only while
                // null, among the children of the registered camera's Transform.
                lightCasterCamera = Transform.GetComponentInChildren<LightCasterCamera>().gameObject;
            }

            return lightCasterCamera;
        }
    }

    public static ShaderImageEffect GetImageEffect(ImageEffectType type)
    {
        ShaderImageEffect[] imageEffects = Instance.imageEffects;
        int index = (int)type;

        // Enum values are used directly as indexes, so a value outside 0 to Length-1 returns null
        // instead of throwing.
        if (index < 0 || index >= imageEffects.Length)
        {
            return null;
        }

        return imageEffects[(int)type];
    }

    public static void Register(ShaderImageEffect imageEffect)
    {
        ShaderImageEffect[] imageEffects = Instance.imageEffects;
        int index = (int)imageEffect.type;

        // Effects registered before Initialize creates the array, or with an out-of-range type,
        // are ignored.
        if (imageEffects == null || index < 0 || index >= imageEffects.Length)
        {
            return;
        }

        imageEffects[index] = imageEffect;
    }

    public static CameraManager Instance
    {
        get
        {
            EnsureExistence();
            return instance;
        }
    }

    public Scene CurrentScene
    {
        get
        {
            if(!currentScene.HasValue)
            {
                currentScene = UnityEngine.SceneManagement.SceneManager.GetActiveScene();
            }

            return currentScene.Value;
        }
    }

    public static void EnsureExistence()
    {
        // The instance is reused only while its GameObject sits in the scene cached by
        // CurrentScene; otherwise a manager is found or created and initialized again.
        if (instance != null && instance.gameObject.scene == instance.CurrentScene)
        {
            return;
        }

        CameraManager component = FindObjectOfType<CameraManager>();

        if (component == null)
        {
            GameObject gameObject = new GameObject("CameraManager", typeof(CameraManager));
            component = gameObject.GetComponent<CameraManager>();
        }

        instance = component;
        component.Initialize();
    }

    private void Start()
    {
        if (instance == null)
        {
            instance = this;
            Initialize();
        }
        else if (instance != this)
        {
            this.Warning("Multiple Camera Managers in scene.");
            Destroy(this);
        }
    }

    private void Initialize()
    {
        Register(Camera.main);
        // Creating a new array drops every effect registered earlier, so effects must register
        // after this runs.
        imageEffects = new ShaderImageEffect[Enum.GetValues(typeof(ImageEffectType)).Length];
        mainGlobalPostProcessVolume = null;
        frontGlobalPostProcessVolume = null;
        base.transform.parent = ManagerRoot.SceneRoot;
    }

    public void Register(Camera camera)
    {
        this.camera = camera;

        // A null camera is stored, but the previous transform, controller and rotations stay in
        // place.
        if (camera == null)
        {
            return;
        }

        transform = camera.transform;
        controller = camera.GetComponent<CameraController>();
        rotation = transform.rotation;
        inverseRotation = Quaternion.Inverse(rotation);
        // Example: for a camera facing along +Z and pitched down 30 degrees, zeroing y leaves
        // forward pointing along +Z, so flatRotation faces +Z with no pitch.
        flatRotation = Quaternion.LookRotation(transform.forward.ReplaceY(0));
    }

    public void DestroyManager()
    {
        // Destroys the manager component held in instance, whichever object calls it.
        Destroy(instance);
    }

    public void RegisterMainGlobalPostProcessVolume(PostProcessVolume volume)
    {
        mainGlobalPostProcessVolume = volume;
    }

    public void RegisterFrontGlobalPostProcessVolume(PostProcessVolume volume)
    {
        frontGlobalPostProcessVolume = volume;
    }
}
