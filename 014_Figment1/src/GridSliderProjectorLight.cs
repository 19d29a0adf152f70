using ZaldeLix.Identifiable;
using ZaldeLix.State;
using ZaldeLix.Utility;
using System;
using UnityEngine;
using static ZaldeLix.Identifiable.StateBehaviour;

/// <summary>
/// A light given off by sliders which is displayed using Projectors and Decal shader.
/// </summary>
public sealed class GridSliderProjectorLight : ErrorLessStateBehaviour
{
    /// <summary>
    /// One grid cell is two world units, as GetSlideDistance halves the hit distance to get cells.
    /// </summary>
    private const float HALF_GRID_SIZE = 1f;

    /// <summary>
    /// States a light can be in.
    /// </summary>
    public enum LightState
    {
        Deactivated,
        FadingIn,
        FadingOut,
        Activated
    }

    /// <summary>
    /// A reference to the Slider this light belongs to. It will be required to activate this light.
    /// </summary>
    [Tooltip("The Grid Slider to control the light for")]
    public GridSliderPingable gridSlider;

    /// <summary>
    /// A reference to the transform this projector originates from. Used for rotating the projector.
    /// </summary>
    [Tooltip("A transform containing the projector (used for rotation)")]
    public Transform projectorOrigo;

    /// <summary>
    /// A reference to the projector. Used for projecting the light, displaying it on surfaces.
    /// </summary>
    [Tooltip("The projector generating the light effect")]
    public Projector projector;

    [Header("Shader")]
    /// <summary>
    /// How fully opaque a projected light can be. Use to adjust how intense the light appears.
    /// </summary>
    [Tooltip("Maximum opacity allowed on shader")]
    [Range(0, 1)]
    public float maximumOpacity = 1;

    /// <summary>
    /// The name of the material property on the shader which controls the brightness of the light.
    /// </summary>
    [Tooltip("Name of the shader property which controls opacity of the light")]
    public string shaderFadePropertyName = "_Str";

    /// <summary>
    /// The name of the material property on the shader which controls the tiling length of the texture.
    /// </summary>
    [Tooltip("Name of the shader property which controls the tiling length of the light")]
    public string shaderDistancePropertyName = "_Length";

    [Header("Player Distance")]
    /// <summary>
    /// The maximum possible distance between the player and the light before the light becomes hidden.
    /// </summary>
    [Tooltip("The distance from the player at which point the light will be hidden")]
    public float maximumPlayerRadius;

    /// <summary>
    /// The minimum possible distance between the player and the light before the light becomes fully opaque.
    /// </summary>
    [Tooltip("The distance from the player at which point the light will be fully opaque")]
    public float minimumPlayerRadius;

    [Header("Fading")]
    /// <summary>
    /// The duration in seconds for the light to fade from fully transparent to fully opaque.
    /// </summary>
    [Tooltip("Duration in seconds for the light to fade from completely invisible to fully visible")]
    public float fadeInDuration;

    /// <summary>
    /// An interpolation factor used when fading light from invisible to visible.
    /// </summary>
    [Tooltip("Interpolation used when fading in the light")]
    public ExtendedCurve fadeInInterpolation;

    /// <summary>
    /// The duration in seconds for the light to fade from opaque to transparent.
    /// </summary>
    [Tooltip("Duration in seconds for the light to fade from fully visible to completely invisible")]
    public float fadeOutDuration;

    [Tooltip("Interpolation used when fading out the light")]
    public ExtendedCurve fadeOutInterpolation;

    // Cached shader property IDs
    // These are faster than using the name, as it requires conversion.
    private int shaderFadeProperty;
    private int shaderDistanceProperty;

    /// <summary>
    /// Measured in grid cells, from 0 to 40.
    /// </summary>
    private int currentSlideDistance;
    private Vector2 currentSlideDirection;

    /// <summary>
    /// Current fade factor before the curve is applied; 0 is hidden, and maximumOpacity times
    /// proximity is the most it can reach.
    /// </summary>
    private float t;

    /// <summary>
    /// The state which the light is currently in.
    /// </summary>
    public LightState State { get; private set; }

    /// <summary>
    /// Whether or not this light is allowed to be shown.
    /// </summary>
    public bool IsActive { get; set; }

    /// <summary>
    /// The rate at which the light fades out.
    /// </summary>
    public float FadeOutSpeed => 1 / fadeOutDuration;

    /// <summary>
    /// Like FadeOutSpeed, this becomes infinite when the duration is zero, which turns the fade
    /// into a one-frame jump.
    /// </summary>
    public float FadeInSpeed => 1 / fadeInDuration;

    /// <summary>
    /// The interpolation curve used by the slider to fade in/out the light.
    /// </summary>
    private ExtendedCurve Interpolation
    {
        get
        {
            switch (State)
            {
                case LightState.FadingIn:
                case LightState.Activated:
                    return fadeInInterpolation;
                default:
                    return fadeOutInterpolation;
            }
        }
    }

    /// <summary>
    /// Lets TargetT reach zero while fading out or deactivated, so the light fades to nothing.
    /// </summary>
    private float StateFactor
    {
        get
        {
            switch (State)
            {
                case LightState.FadingIn:
                case LightState.Activated:
                    return 1;
                default:
                    return 0;
            }
        }
    }

    /// <summary>
    /// The current faded distance of the light from the player. This value is used when displaying the light.
    /// </summary>
    public float PlayerProximityFactor => 1 - Mathf.InverseLerp(minimumPlayerRadius, maximumPlayerRadius, Vector2.Distance(VectorExtensions.xz(PlayerManager.Position), VectorExtensions.xz(transform.position)));

    /// <summary>
    /// The target interpolation factor the slider will strive for based on the current state of the slider.
    /// </summary>
    public float TargetT
    {
        get
        {
            // While the slider runs the target is always 0, and UpdateT also zeroes t immediately.
            float targetT = gridSlider.IsRunning ? 0 : 1;
            if (targetT != 0) targetT *= StateFactor * maximumOpacity;
            // Example: maximumOpacity 0.8 with the player halfway between the radii gives 0.8 ×
            // 0.5 = 0.4.
            if (targetT != 0) targetT *= PlayerProximityFactor;
            return targetT;
        }
    }

    /// <summary>
    /// Whether or not the current slide direction is correct, according to the slide this light belongs to.
    /// </summary>
    private bool IsSlideDirectionCorrect => currentSlideDirection == gridSlider.storedDirection;

    // ------------------
    // -- PRE BASE ----
    // ------------------

    /// <summary>
    /// <inheritdoc/>
    /// </summary>
    private void Awake()
    {
        // Cache properties
        IsActive = false;
        // Property IDs are resolved once, so renaming the properties at runtime has no effect.
        shaderFadeProperty = Shader.PropertyToID(shaderFadePropertyName);
        shaderDistanceProperty = Shader.PropertyToID(shaderDistancePropertyName);
    }

    // ----------------
    // -- LISTEN ----
    // ----------------

    /// <summary>
    /// <inheritdoc/>
    /// </summary>
    protected override void Start()
    {
        base.Start();

        // Create a new material (which can not be shared)
        projector.material = new Material(projector.material);

        // Add for shader manager
        GridSliderShaderManager.Add(this);

        // It is important the save manager handle the event before we do.
        SaveManager.OnPostLoad += HandlePostLoad;
    }

    private void HandlePostLoad()
    {
        // Forced so that the projector's rotation matches the loaded slider direction even when
        // the cached direction already compares equal.
        UpdateProjectorDirection(true);
    }

    /// <summary>
    /// <inheritdoc/>
    /// </summary>
    private void Update()
    {
        float targetT = TargetT;

        // T is updated before UpdateState, so the state sees this frame's t; UpdateProjector in
        // between uses the state from the previous frame.
        UpdateT(targetT);
        UpdateProjector();
        UpdateState(targetT);
    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.green;
        GizmosUtility.DrawCircle(transform.position, minimumPlayerRadius, QuaternionUtility.identity);

        Gizmos.color = Color.red;
        GizmosUtility.DrawCircle(transform.position, maximumPlayerRadius, QuaternionUtility.identity);
    }

    /// <summary>
    /// Called on script load, recompile, and on inspector change.
    /// Only the inspector is relevant for this function.
    /// </summary>
    private void OnValidate()
    {
        // Swap radii if faulty
        if (maximumPlayerRadius < minimumPlayerRadius)
        {
            float temp = minimumPlayerRadius;
            minimumPlayerRadius = maximumPlayerRadius;
            maximumPlayerRadius = temp;
        }
    }

    // ----------------
    // -- LOGIC --
    // ----------------

    /// <summary>
    /// Updates the target scale of the light, respecting the rate of fading.
    /// </summary>
    private void UpdateT(float targetT)
    {
        if (gridSlider.IsRunning)
        {
            t = 0;
        }
        else
        {
            // The rate is chosen by direction, so rising uses the fade-in duration and falling
            // uses the fade-out duration.
            t = MathUtility.MoveTowards(t, targetT, t < targetT ? FadeInSpeed : FadeOutSpeed, Time.deltaTime);
        }

        // Immediately update states if we got to target
        if (t == targetT)
        {
            switch (State)
            {
                case LightState.FadingIn:
                    State = LightState.Activated;
                    break;
                case LightState.FadingOut:
                    State = LightState.Deactivated;
                    break;
            }
        }
    }

    /// <summary>
    /// Updates the state of the light.
    /// </summary>
    private void UpdateState(float targetT)
    {
        switch (State)
        {
            case LightState.FadingIn:
            case LightState.Activated:

                // A wrong direction forces a fade-out first; the projector is only re-aimed once
                // it is deactivated, so it never rotates while visible.
                if (!IsActive || !IsSlideDirectionCorrect)
                {
                    State = LightState.FadingOut;
                }

                break;
        }


        // Runs after the first switch, so a light forced to FadingOut can also finish in the same
        // frame.
        switch (State)
        {
            case LightState.Deactivated:
                if (IsActive)
                {
                    State = LightState.FadingIn;
                }
                break;
            case LightState.FadingIn:
                if (t == targetT)
                {
                    State = LightState.Activated;
                }
                break;
            case LightState.FadingOut:
                if (t == TargetT)
                {
                    State = LightState.Deactivated;
                }
                break;
        }
    }

    /// <summary>
    /// Update the projector with any relevant changes.
    /// </summary>
    private void UpdateProjector()
    {
        // Update direction if deactivated
        if (State == LightState.Deactivated)
        {
            // Aiming happens only while invisible; a direction change shows up only after a full
            // fade-out.
            UpdateProjectorDirection();
        }
        else
        {
            // Only bother updating distance if the direction is correct, otherwise it doesn't matter.
            if (IsSlideDirectionCorrect)
            {
                UpdateProjectorDistance();
            }
        }

        SetProjectorT(t);
    }

    /// <summary>
    /// Attempts to update the direction of the projector, based on the current direction of the 
    /// linked slider.
    /// </summary>
    /// <param name="force">Whether or not to force the update regardless of discrepancies in data.</param>
    /// <returns><see langword="true"/> if the operation succeeded, else <see langword="false"/>.</returns>
    private bool UpdateProjectorDirection(bool force = false)
    {
        // Compares exact float vectors, which is reliable here because storedDirection only holds
        // axis units.
        if (!IsSlideDirectionCorrect || force)
        {
            currentSlideDirection = gridSlider.storedDirection;
            SetProjectorDirection(currentSlideDirection);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Sets the direction of the projector.
    /// </summary>
    private void SetProjectorDirection(Vector2 direction)
    {
        Vector3 direction3d = new Vector3(direction.x, 0, direction.y);
        projectorOrigo.rotation = Quaternion.LookRotation(direction3d);
    }

    /// <summary>
    /// Attempts to update the distance of the projector, based on a reach test towards the projected direction.
    /// </summary>
    /// <returns><see langword="true"/> if the operation succeeded, else <see langword="false"/>.</returns>
    private bool UpdateProjectorDistance()
    {
        int slideDistance = GetSlideDistance();
        if (currentSlideDistance != slideDistance)
        {
            currentSlideDistance = slideDistance;
            SetProjectorDistance(currentSlideDistance);
            return true;
        }
        return false;
    }

    private int GetSlideDistance()
    {
        int directionX;
        int directionZ;

        if (Mathf.Abs(gridSlider.storedDirection.x) >= Mathf.Abs(gridSlider.storedDirection.y))
        {
            // Probes 40 cells along the dominant axis, the largest distance shown.
            directionX = GridMoverPingable.Sign(gridSlider.storedDirection.x) * 40;
            directionZ = 0;
        }
        else
        {
            directionX = 0;
            directionZ = GridMoverPingable.Sign(gridSlider.storedDirection.y) * 40;
        }

        // A false result means the probe hit something; the hit distance is halved to get cells
        // and rounded, so 7 units becomes 4 cells.
        if (!gridSlider.ReachTestObject(directionX, directionZ, true, out RaycastHit minHit))
        {
            // We hit something, use position of collision
            return Mathf.RoundToInt(minHit.distance / 2);
        }
        else
        {
            // Max size, no cast hits
            return 40;
        }
    }

    /// <summary>
    /// Sets the distance of the projector.
    /// </summary>
    private void SetProjectorDistance(int distance)
    {
        // Orthographic size 1 with aspect ratio equal to distance gives a box one cell wide and
        // distance cells long.
        projector.orthographicSize = 1;
        projector.orthographic = true;
        projector.aspectRatio = distance;
        // The projector is centred half its length ahead, so the box starts at the slider.
        projector.transform.localPosition = projector.transform.localPosition.ReplaceZ(distance * HALF_GRID_SIZE);

        projector.material.SetFloat(shaderDistanceProperty, distance);
    }

    /// <summary>
    /// Sets the t factor of the projector.
    /// </summary>
    private void SetProjectorT(float t)
    {
        // Time
        float timeInterpolated = Interpolation.Get(t);

        // Enabled or not
        if (projector.enabled)
        {
            // Returns before sending the fade value, so a disabled projector keeps its last shader
            // value.
            if (timeInterpolated <= 0)
            {
                projector.enabled = false;
                return;
            }
        }
        else
        {
            if (timeInterpolated > 0)
            {
                projector.enabled = true;
            }
        }

        // Send properties
        projector.material.SetFloat(shaderFadeProperty, timeInterpolated);
    }

    /// <summary>
    /// <inheritdoc/>
    /// </summary>
    public override void SetState(IReader reader)
    {
        // Set state
        State = (LightState)reader.ReadByte();

        // Set t
        switch (State)
        {
            case LightState.Deactivated:
                t = 0;
                break;
            case LightState.FadingIn:
            case LightState.FadingOut:
                t = reader.ReadSingle();
                break;
            case LightState.Activated:
                // Activated restores t as 1, not the proximity-scaled value; the next Update moves
                // it toward the target.
                t = 1;
                break;
        }
    }

    /// <summary>
    /// <inheritdoc/>
    /// </summary>
    public override void GetState(IWriter writer)
    {
        // Write state
        writer.WriteByte((int)State);


        // Write t
        switch (State)
        {
            case LightState.FadingIn:
            case LightState.FadingOut:
                writer.Write(t);
                break;
        }
    }
}
