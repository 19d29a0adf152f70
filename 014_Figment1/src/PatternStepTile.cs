using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using I2.Loc;
using LinqExtensions;

#if UNITY_EDITOR
using UnityEditor;
#endif

using ZaldeLix.Identifiable;
using ZaldeLix.State;
using ZaldeLix.Utility;


[SelectionBase]
public sealed class PatternStepTile : ErrorLessStateBehaviour, IPoolable, IActivationNode
{
	public enum TileState
	{
		Down,
		Up,
		Locked
	}

	public UnityEngine.MonoBehaviour[] activeWhenVisible = new UnityEngine.MonoBehaviour[0];



	#region Public Fields

	public BehaviourTriggerCollection	onTileActivate;

	public BehaviourTriggerCollection	onTileDeactivate;

	public BehaviourTriggerCollection	onTileVisualize;

	public BehaviourTriggerCollection	onTileVisualizeEnd;

	[Header("Colors")]
	public string colorGlowProperty = "_ExtraColor";
	public float colorChangeSpeed = 0.5f;

	[Header("Setup")]
	public Renderer renderer;

	public ControlledRenderer controlledRenderer;

	public BoxCollider	trigger;

	public TInterpolator moveInterpolator;

	[Tooltip("Interpolation to use when changing tile color")]
	public ExtendedCurve colorInterpolation;
	[ColorUsage(true, true), Tooltip("Color of tile when active")]
	public Color colorDown;

	[Header("Misc")]
	[Tooltip("Tags of objects which can trigger the tiles")]
	public string[]		collidableTags;

	[Tooltip("Toggle whether the tile stays down when active")]
	public bool			riseOnExit		= true;

	[Tooltip("Blockers to prevent diagonal movement")]
	public Collider[]	cornerBlockers;

	[Tooltip("Is the tile currently active")]
	[ReadOnly]
	public bool			isHighlighted;

	[ReadOnly]
	public TileState	state;

	[ReadOnly]
	public PatternStepTileController.TileLayout.TileType			type;
	#endregion



	#region Private Fields

	private TileState? nextState;

	private Color? nextColor;

	private Queue<Color> colorQueue = new Queue<Color>();

	private bool tileVisualizing;
	
	private StepTileController		controller;

	private MaterialPropertyBlock	propBlock;

	private int		playerMask;

	private bool	lastHit;

	private float colorT;

	private Vector3 permanentPosition;
	private float boundsMaxSqrMagnitude;
	private const float sqrSize = 4f;
	#endregion


	#region Staggered Game Logic

	#region Lifecycle

	void Awake()
	{
		this.playerMask = 1 << LayerMask.NameToLayer("Player");

		permanentPosition = transform.position;
		boundsMaxSqrMagnitude = trigger.bounds.max.sqrMagnitude;
  }

	public MaterialPropertyBlock PropBlock
	{
    get
    {
			if(propBlock == null)
      {
        propBlock = new MaterialPropertyBlock();
				renderer.GetPropertyBlock(propBlock);
      }
			return propBlock;
    }
    set
    {
      propBlock = value;
    }
  }

  public IEnumerable<IActivationNode> Receivers
	{
		 get
		 {
			 return onTileActivate.Receivers.Concat(onTileDeactivate.Receivers).Concat(onTileVisualize.Receivers).Concat(onTileVisualizeEnd.Receivers);
		 }
	}

	public Vector3 Position {
		get {
			return transform.position;
		}
		set
		{
			transform.position = value;
		}
	}

	public object propertyBlock { get; private set; }

	private void Update()
	{
		if(!nextColor.HasValue && colorQueue.Count > 0)
		{
			nextColor = colorQueue.Dequeue();
			tileVisualizing = nextColor.Value != Color.clear;
			onTileVisualize.Invoke(controller, tileVisualizing);
			onTileVisualizeEnd.Invoke(controller, !tileVisualizing);
		}
    
		if(nextColor.HasValue)
		{
			Color currentColor = GetRendererColor();
			this.colorT += Time.deltaTime * colorChangeSpeed;
			currentColor = colorInterpolation.Get(currentColor, nextColor.Value, colorT);
			SetRendererColor(currentColor);
			if(currentColor == nextColor.Value)
			{
				nextColor = null;
				colorT = 0f;
			}
		}
	}

  private Color GetRendererColor()
  {
    return PropBlock.GetVector(colorGlowProperty);
  }

	private void SetRendererColor(Color col)
	{
		PropBlock.SetColor(colorGlowProperty, col);
		renderer.SetPropertyBlock(PropBlock);
	}

  protected override void Start()
	{
		base.Start();
		ActivatableManager.RegisterSender(this);
		if(controlledRenderer != null)
		{
			controlledRenderer.OnBecameInvisible += HandleBecameInvisible;
			controlledRenderer.OnBecameVisible += HandleBecameVisible;
			SetEnabled(renderer.isVisible);
		}
	}

	#endregion
	private void HandleBecameVisible(GameObject obj)
	{
		SetEnabled(true);
	}

	private void HandleBecameInvisible(GameObject obj)
	{
		SetEnabled(false);
	}

	private void SetEnabled(bool enabled)
	{
		this.enabled = enabled;
		foreach(MonoBehaviour beh in activeWhenVisible)
		{
			beh.enabled = enabled;
		}
	}

	#region Game logic

  private void FixedUpdate()
  {
		if(!renderer.isVisible)
			return;

		if((PlayerManager.Position - permanentPosition).sqrMagnitude > sqrSize)
			return;

    bool hit = PhysicsReplacement.CheckBox(trigger.transform.position, trigger.bounds.extents, ZaldeLix.Utility.QuaternionUtility.identity, playerMask);

    if(!hit && lastHit)
    {
			this.controller.OccupyTile(this, false, PlayerManager.Collider);

			if(riseOnExit)
        SetTileState(TileState.Up);
    }
    else if(hit &&			// Check if the player is hit
			this.controller.OccupyTile(this, true, PlayerManager.Collider)) // Check if the tile notes the occupation
			SetTileState(TileState.Down);// React

    lastHit = hit;
  }

	private void HandleMoveStateChanged(TInterpolator changedInterpolator, TInterpolatorState moveState)
	{
		if(!this.gameObject.activeSelf)
			return;

		switch (moveState)
		{
		case TInterpolatorState.ForwardReached:
		case TInterpolatorState.BackwardsReached:
			AnimationEndReached();
			break;
		case TInterpolatorState.MovingBackwards:
			controller.OnTileStartMove(TileState.Up);
			break;
		case TInterpolatorState.MovingForward:
			controller.OnTileStartMove(TileState.Down);
			break;
		}
	}

  public void AnimationEndReached()
  {
    // apply state
    if(nextState.HasValue && state != TileState.Locked)
    {
      bool acceptedNewState = controller.OnTileChangeAttempt(this, state, nextState.Value);

      if(state != TileState.Locked)
				state = nextState.Value;

      if(state == TileState.Down)
      {
				isHighlighted = acceptedNewState;

				this.SetGlow(acceptedNewState ? colorDown : Color.clear);

				onTileActivate.Invoke(controller, isHighlighted);
				onTileDeactivate.Invoke(controller, !isHighlighted);
      }
    }
  }

  public void SetTileState(TileState newState)
	{
		nextState = newState;

		float value;
		value = (nextState == TileState.Down) ? 1f : 0f;
		this.moveInterpolator.SetTarget(value);

		// Start animation
	}

	public void SetGlow(Color? col, bool forceNow = false)
	{
		if(col == null)
			col = isHighlighted ? colorDown : Color.clear;

		if(forceNow)
			colorQueue.Clear();

		colorQueue.Enqueue(col.Value);
	}

	public void SetGlow(Color? col, float initialWait, float holdTime = -1f)
	{
		StartCoroutine(GlowRoutine(col, initialWait, holdTime));
	}

  private IEnumerator GlowRoutine(Color? col, float initialWait, float holdTime, bool move = true)
  {
    yield return new WaitForSeconds(initialWait);

    SetGlow(col);

    if(holdTime >= 0f)
    {
      yield return new WaitForSeconds(holdTime);
      SetGlow(null);
    }
  }

	public void SetWave(float initialWait, float holdTime, Color? color = null)
	{
		StartCoroutine(WaveRoutine(initialWait, holdTime, color));
	}

  private IEnumerator WaveRoutine(float initialWait, float holdTime, Color? color = null)
  {
    yield return new WaitForSeconds(initialWait);

    moveInterpolator.SetTarget(1f);

    if(color != null)
			SetGlow(color.Value);

    yield return new WaitForSeconds(holdTime);

    moveInterpolator.SetTarget(isHighlighted ? 1 : 0);

    if(color != null)
			SetGlow(null);
  }

  public void StopAllGlow()
  {
		StopAllCoroutines();
    SetGlow(null, true);
	}

	private void ResetAppearance()
	{
		this.SetGlow(Color.clear);
		this.moveInterpolator.SetTarget(0f);
	}

	public void Lock(bool locked)
	{
    nextState = null;

		foreach(Collider cBlocker in this.cornerBlockers)
			cBlocker.enabled = !locked;

    isHighlighted = false;

		ResetAppearance();

		this.state = locked ? TileState.Locked : TileState.Up;
	}

	public void SetupCornerBlockers()
  {
		int layerMask = 512;
    float blockerOverlapRadius = 1f;

		foreach(Collider cBlocker in cornerBlockers)
		{
			Collider[] earlyHitList = Physics.OverlapSphere(cBlocker.transform.position, blockerOverlapRadius, layerMask);

			int count = 0;

			foreach(Collider col in earlyHitList)
			{
				count = (col.name == cBlocker.name) ?  count + 1 : count;
			}

			cBlocker.enabled = count >= 3; // 3 (or more) blockers in range. Note that it will always include the collider itself.
    }
  }

  private bool CheckCollision(Collider col)
  {
    if(PlayerManager.IsPlayer(col))
      return true;
    
		for (int i = 0; i < this.collidableTags.Length; i++)
		{
			if (col.CompareTag(collidableTags[i]))
				return true;
		}
		return false;
  }

  #endregion
	#endregion

	#region Other

	public void SetUp(StepTileController controller, PatternStepTileController.TileLayout.TileType type, TileState state)
	{
		this.SetUp(controller, type, state, colorDown);
	}

	public void SetUp(StepTileController controller, PatternStepTileController.TileLayout.TileType type, TileState state, Color activationColor)
	{
		moveInterpolator.OnStateChanged -= HandleMoveStateChanged;

			moveInterpolator.OnStateChanged += HandleMoveStateChanged;
			this.controller = controller;

		this.type = type;
		this.colorDown = activationColor;

		SetTileState(state);

		this.gameObject.SetActive(type != PatternStepTileController.TileLayout.TileType.NonExistant);
	}

	public void Allocate()
	{
		this.type = PatternStepTileController.TileLayout.TileType.Invalid;
		this.state = TileState.Up;
	}

	public void Free()
	{
		moveInterpolator.OnStateChanged -= HandleMoveStateChanged;
	}

	#endregion
	#region Serialization

	public override void SetState(IReader reader)
	{
		StopAllGlow();

		state = (TileState)reader.ReadInt32();

		BooleanReader boolReader = new BooleanReader(reader);
		isHighlighted = boolReader.Read();

		bool hasNextState = boolReader.Read();

		bool hasNextColor = boolReader.Read();

		bool enabledState = boolReader.Read();

		this.tileVisualizing = boolReader.Read();

		SetRendererColor(reader.ReadColorHDR());

		if (hasNextState)
			nextState = (TileState)reader.ReadInt32();
		else
			nextState = null;

		if(hasNextColor)
			nextColor = reader.ReadColorHDR();
		else nextColor = null;

		this.colorQueue.Clear();
		int colorCount = reader.ReadInt32();
		for (int i = 0; i < colorCount; i++)
		{
			colorQueue.Enqueue(reader.ReadColorHDR());
		}
		moveInterpolator.SetState(reader);

		this.enabled = enabledState;
	}

	public override void GetState(IWriter writer)
	{
		writer.Write((int)state);

		BooleanWriter boolWriter = new BooleanWriter(writer);
		boolWriter.Write(isHighlighted);
		boolWriter.Write(nextState != null);
		boolWriter.Write(nextColor != null);
		boolWriter.Write(this.enabled);
		boolWriter.Write(this.tileVisualizing);

		boolWriter.Close();

		writer.WriteColorHDR(GetRendererColor());

		if (nextState != null)
			writer.Write((int)nextState.Value);

		if (nextColor != null)
			writer.WriteColorHDR(nextColor.Value);

		writer.Write(this.colorQueue.Count);
		foreach (Color queuedColor in this.colorQueue)
		{
			writer.WriteColorHDR(queuedColor);
		}
		
		moveInterpolator.GetState(writer);
   }
  public override IIdentifiableStateType StateBehaviourType
  {
    get
    {
      return IIdentifiableStateType.Managed;
    }
  }
  #endregion

  public void Propagate()
  {
    onTileActivate.Propagate(this, isHighlighted, 0f);
    onTileDeactivate.Propagate(this, !isHighlighted, 0f);

    onTileVisualize.Propagate(this, tileVisualizing, 0f);
    onTileVisualizeEnd.Propagate(this, !tileVisualizing, 0f);
  }
}



[Serializable]
public sealed class SavedTileLayouts : JSONResource
{
	public List<PatternStepTileController.TileLayout> savedLayouts = new List<PatternStepTileController.TileLayout>();

	public const string RESOURCE_PATH = "Misc/PatternStepTileLayoutCollection";
}
