using ZaldeLix.Identifiable;
using ZaldeLix.State;

/// <summary>
/// Used to control the parallax effect when IEnableable is applied.
/// </summary>
public sealed class ControlledParallax : ErrorLessStateBehaviour, IEnableable
{
    /// <summary>
    /// Target background layers to be controlled.
    /// </summary>
    public BackgroundLayers backgroundLayers;

    /// <summary>
    /// Target parallax object controller to be controlled.
    /// </summary>
    public ParallaxObjectController parallaxObjectController;

    /// <summary>
    /// Stores initial active state.
    /// </summary>
    public bool active = true;


    /// <summary>
    /// Reads the active state from the controlled components.
    /// </summary>
    protected override void Start()
    {
        base.Start();

        // The serialized value is overwritten here by the real component state, so both components
        // must be assigned before Start runs.
        active = backgroundLayers.enabled && parallaxObjectController.enabled;
    }

    private void Reset()
    {
        backgroundLayers = GetComponent<BackgroundLayers>();
        parallaxObjectController = GetComponent<ParallaxObjectController>();
    }

    /// <summary>
    /// Determines whether the background layers and the parallax object controlled by this object are active.
    /// </summary>
    public bool IsActive {
        get { return active; }
        set {
            // The flag is stored first so the getter agrees with the components even if one of
            // them was already in the requested state.
            active = value;

            if (backgroundLayers.enabled != active)
                backgroundLayers.enabled = active;

            if (parallaxObjectController.enabled != active)
                parallaxObjectController.enabled = active;
        }
    }

    public override void GetState(IWriter writer) => writer.Write(active);

    /// <summary>
    /// Restores the flag and applies it to the controlled components.
    /// </summary>
    public override void SetState(IReader reader) => IsActive = reader.ReadBoolean();
}
