/*
 * Simulates distance-based audio for a ControlledAudioSource by hand: the source is forced to 2D,
 * and volume and optional stereo panning are computed from the player's horizontal offset. Awake
 * resolves the player collision layer, and Start then builds a child sphere trigger on that layer.
 * Each frame, volume and panning step toward their targets. The component disables itself once the
 * player is outside the radius and the volume has reached zero. The trigger's enter event turns it
 * back on.
 */
using UnityEngine;
using UnityEngine.Serialization;
using ZaldeLix.Utility;

public sealed class Fake3DAudioListener : MonoBehaviour {
    /// <value>
    /// Maximum distance from the player at which the audio source can still be heard.
    /// </value>
    [Tooltip("The maximum distance in meters of the player to this object for the volume to be above zero")]
    public float radius = 5.0f;

    [Header("Volume")]
    [Tooltip("The maximum change in normalized volume per second for the audio source")]
    public float volumeSpeed = 1.0f;

    [Tooltip("The interpolation of the volume")]
    public ExtendedCurve interpolation = new ExtendedCurve(Interpolation.Linear);

    [FormerlySerializedAs("source")]
    [Tooltip("Controlled audio source on which to control the volume and optionally panning")]
    public ControlledAudioSource audioSource;

    [FormerlySerializedAs("onlyControlVolume")]
    [Tooltip("If true, this component will control panning of the audio source as well. If false, only volume will be controlled")]
    [Header("Panning")]
    public bool panStereo;

    [Tooltip("The maximum change in panning per second for the audio source")]
    [Optional("panStereo")]
    public float panningSpeed = 1.0f;

    private const float SMALL_SPEED = 0.0001f;
    /// <summary>
    /// Static, so every instance shares the last value resolved in Awake; GenerateTrigger in Start
    /// relies on Awake having set it.
    /// </summary>
    private static int PLAYER_COLLISION_LAYER;

    private float volume;
    private float panning;
    private bool isPlayerWithinBounds;

    private float targetVolume;
    private float targetPannning;

    private void Reset() {
        if (audioSource == null) audioSource = GetComponent<ControlledAudioSource>();
    }

    private void OnValidate() {
        // Keeps speeds strictly positive so volume and panning always move toward their targets.
        volumeSpeed = MathUtility.Clamp(volumeSpeed, SMALL_SPEED, float.MaxValue);

        if (panStereo) {
            panningSpeed = MathUtility.Clamp(panningSpeed, SMALL_SPEED, float.MaxValue);
        }
    }

    private void Awake() {
        PLAYER_COLLISION_LAYER = LayerMask.NameToLayer("PlayerCollidable");
    }

    // Use this for initialization
    private void Start() {
        // A spatial blend of 0 makes the engine treat the source as 2D, so only the volume and pan
        // set here shape its sound.
        audioSource.cachedAudioSource.spatialBlend = 0;

        if (PlayerManager.PlayerExists) {

            // Seeds the in-range flag from current overlaps before any trigger event has arrived.
            isPlayerWithinBounds = Physics.OverlapSphere(transform.position, radius, 1 << PlayerManager.Layer, QueryTriggerInteraction.Collide).Length != 0;
        }

        GenerateTrigger();
    }

    // Update is called once per frame
    private void Update() {
        UpdateVolumeAndPanning();
    }

    private void OnDrawGizmosSelected() {
        Color restore = Gizmos.color;
        Gizmos.color = new Color(0.2f, 0.8f, 0.9f, 0.4f);
        Gizmos.DrawWireSphere(transform.position, radius);
        Gizmos.color = restore;
    }

    private void UpdateVolumeAndPanning() {
        if (!PlayerManager.IsManagerLoaded || !PlayerManager.PlayerExists) {
            return;
        }

        // Uses only the x and z components, so height difference does not affect volume or
        // panning.
        Vector2 playerDirection = PlayerManager.Transform.position.xz() - transform.position.xz();
        float playerDirectionMagnitude = playerDirection.magnitude;
        // A zero offset yields a zero direction instead of dividing by zero.
        Vector2 playerDirectionNormal = playerDirectionMagnitude > 0f ? playerDirection / playerDirectionMagnitude : Vector2Utility.zero;

        UpdateVolume(playerDirectionMagnitude);
        UpdatePanning(playerDirectionNormal);

        // Self-disabling stops the per-frame work. HandleOnTriggerEnter re-enables it.
        if (!isPlayerWithinBounds && volume <= 0) {
            enabled = false;
        }

    }

    private void UpdateVolume(float playerDirectionMagnitude) {
        // Linear falloff: with radius 5 and the player 2 away, 2/5 = 0.4 and the target is 0.6; at
        // or beyond the radius it is 0.
        targetVolume = 1 - MathUtility.Clamp01(playerDirectionMagnitude / radius);

        volume = MathUtility.MoveTowards(volume, targetVolume, volumeSpeed, Time.deltaTime);

        // The stepped linear volume is shaped by the curve before being applied.
        audioSource.Volume = interpolation.Get(volume);
    }

    private void UpdatePanning(Vector2 playerDirection) {
        if (!panStereo) {
            return;
        }

        Vector2 right = (CameraManager.FlatRotation * Vector3Utility.left).xz();

        // Dot product of the unit player direction with the camera's flattened side axis. A player
        // directly along that axis gives magnitude 1, and a player straight ahead or behind gives
        // 0.
        targetPannning = Vector3.Dot(playerDirection, right);

        this.panning = MathUtility.MoveTowards(panning, targetPannning, panningSpeed, Time.deltaTime);

        audioSource.cachedAudioSource.panStereo = this.panning;
    }

    private void GenerateTrigger() {
        GameObject triggerGameObject = new GameObject("3DAudioListenerTrigger");
        triggerGameObject.transform.SetParent(transform, false);
        triggerGameObject.layer = PLAYER_COLLISION_LAYER;

        SphereCollider trigger = triggerGameObject.AddComponent<SphereCollider>();
        trigger.isTrigger = true;
        // Same radius as the volume falloff, so entering the trigger coincides with becoming
        // audible.
        trigger.radius = radius;

        ColliderEvents events = triggerGameObject.AddComponent<ColliderEvents>();
        events.TriggerEnter += HandleOnTriggerEnter;
        events.TriggerExit += HandleOnTriggerExit;
    }

    private void HandleOnTriggerEnter(ColliderEvents sender, Collider collider) {
        isPlayerWithinBounds = true;
        enabled = true;
    }

    private void HandleOnTriggerExit(ColliderEvents sender, Collider collider) {
        isPlayerWithinBounds = false;
    }
}
