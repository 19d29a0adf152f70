/*
 * Ties a scene object to one CollectibleType. A ping with no parameter adds that collectible to
 * CollectibleManager, while a Bool ping shows or hides the large collectible UI. When pickUpAble
 * is false, the object stays visible only while the collectible is owned or debugSetActive is set,
 * and it rechecks after each load and each collectible change. In edit mode, OnValidate copies the
 * collectible's title onto a child Interactable.
 */
using UnityEngine;
using ZaldeLix.State;
using ZaldeLix.Identifiable;

public sealed class CollectiblePingable : PingableStateBehaviour
{
    [Tooltip("The localization id pointing to the objective description.")]
    public CollectibleType collectible;
    public bool pickUpAble;
    public UseableRelay usable;

    [Header("Large UI")]
    public Interactable interactable;

    [HideInInspector] public bool debugSetActive;
    public bool autoSetTitle = true;

    private bool isActive;

    public override IIdentifiableStateType StateBehaviourType => IdentifiableMap.StateType.Other;
    /// <summary>
    /// The setter also switches the relay and the whole GameObject, so false hides the object
    /// entirely.
    /// </summary>
    public bool IsActive
    {
        get => isActive;
        set
        {
            isActive = value;
            usable.IsActive = value;
            gameObject.SetActive(value);
        }
    }

    protected override void Start()
    {
        base.Start();
        // Cleared at startup, so only a later assignment can force the object visible.
        debugSetActive = false;
        if (!pickUpAble)
        {
            usable.IsActive = false;
        }
        // Visibility is recomputed after loads and collection changes rather than being stored.
        SaveManager.OnPostLoad += CheckCollectibles;
        CollectibleManager.OnCollectiblesChanged += HandleColletiblesChanged;
    }

	private void HandleColletiblesChanged(Collectible collectible, bool added)
	{
		CheckCollectibles();
	}

	public void CheckCollectibles()
    {
        if (!pickUpAble)
        {
            // Only non-pickup objects change visibility here; pickups keep their current active
            // state.
            IsActive = CollectibleManager.HasCollectible(collectible) || debugSetActive;
        }
    }

    public override void Ping(ErrorLessStateBehaviour sender, PingParameter parameter, float animationDelay, int index)
    {
        var type = parameter.parameterType;
        // Both None and Bool are forwarded to the base ping, and AppearPinged tells them apart.
        if (type == PingParameterType.None || type == PingParameterType.Bool)
        {
            base.Ping(sender, parameter, animationDelay, index);
        }
        else
        {
            LogWrongTypeError(parameter);
        }
    }

    public override void AppearPinged(ErrorLessStateBehaviour sender, PingParameter parameter)
    {
        switch (parameter.parameterType)
        {
            case PingParameterType.None:
                SetCollectible();
                break;

            case PingParameterType.Bool:
                ShowLargeCollectible(parameter.boolParameter);
                break;

            default:
                LogWrongTypeError(parameter);
                break;
        }
    }

    private void SetCollectible()
    {
        CollectibleManager.AddCollectible(collectible);
    }

    private void ShowLargeCollectible(bool state)
    {
        var col = CollectibleManager.GetCollectible(collectible);
        IngameUIManager.CollectibleUI.ShowLargeUI(state, col);
    }

	private void OnValidate()
	{
        // Skipped in play mode and when autoSetTitle is off, so titles are only copied while
        // editing.
        if (!autoSetTitle || Application.isPlaying)
        {
            return;
        }

        if (interactable == null)
        {
            interactable = GetComponentInChildren<Interactable>();
        }

        if (interactable != null)
        {
            // The lookup indexer throws if this type has no entry in the manager's array.
            var collectible = CollectibleManager.GetCollectible(this.collectible);
            if (collectible.title != interactable.title)
            {
                interactable.title = collectible.title;
            }
        }
	}

	/// <summary>
	/// No state is stored, because visibility is derived again from CollectibleManager.
	/// </summary>
	public override void SetState(IReader _) { }
    public override void GetState(IWriter _) { }
}
