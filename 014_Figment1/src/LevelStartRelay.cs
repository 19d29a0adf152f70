/*
 * Fires the On Start triggers once per level after a save has loaded, provided the scene was
 * entered through one of entryPoints or the list is empty. If the game is paused at load, firing
 * waits for the next unpause. wasTriggered is saved and restored with state, reset when the level
 * is exited, and reported to receivers through Propagate.
 */
using UnityEngine;
using System.Collections.Generic;
using ZaldeLix;
using ZaldeLix.Identifiable;
using ZaldeLix.Utility;
using ZaldeLix.State;

public sealed class LevelStartRelay : ErrorLessStateBehaviour, IActivationNode
{
	[Tooltip("The targets to invoke on level start.")]
	public BehaviourTriggerCollection onStart = new BehaviourTriggerCollection("On Start");

	[Tooltip("Valid scene entrypoints for this relay to trigger on. If no entrypoints are specified, this relay will always invoke targets at level start.")]
	public SceneEntryPoint[] entryPoints;

	[ReadOnly]
	[SerializeField]
	private bool wasTriggered;

	[HideInInspector]
	[SerializeField]
	public bool debugStartRelay = false;

	private static bool debugTriggered = false;

	private void Awake()
	{
	}

	protected override void Start()
	{
        base.Start();
        SceneManager.OnExitLevel += HandleExitLevel;
		SaveManager.OnPostLoad += PostLoadHandler;
		ActivatableManager.RegisterSender(this);
	}

	void HandleExitLevel() {
		wasTriggered = false;
	}

	private void PausedChangedHandler(bool paused)
	{
		if (!paused)
		{
			Trigger();
			TimeManager.PauseStateChanged -= PausedChangedHandler;
		}
	}

	private void PostLoadHandler()
	{
		if (wasTriggered)
		{
			return;
		}
		if (TimeManager.IsPaused)
		{
			// The handler removes itself after the first unpause, so the deferred trigger fires
			// once.
			TimeManager.PauseStateChanged += PausedChangedHandler;
			return;
		}
		Trigger();
	}

	private void Trigger()
	{
		// Checked again here because this also runs later, from PausedChangedHandler.
		if (!wasTriggered && ShouldTrigger(SceneManager.EntryPoint))
		{
			wasTriggered = true;
			onStart.Invoke(this, true);
		}
	}

	private bool ShouldTrigger(SceneEntryPoint target)
	{
		// An empty entryPoints array matches every entry point.
		return entryPoints.Length < 1 || entryPoints.Contains(target);
	}

	public void Propagate()
	{
		onStart.Propagate(this, wasTriggered);
	}

	public IEnumerable<IActivationNode> Receivers
	{
		get { return onStart.Receivers; }
	}

	public Vector3 Position
	{
		get { return GetComponent<Transform>().position; }
	}

	public override void SetState(IReader reader)
	{
        BooleanReader boolReader = new BooleanReader(reader);
        // Restoring true keeps a reloaded level from firing its start triggers again.
        wasTriggered = boolReader.Read();
	}

	public override void GetState(IWriter writer)
	{
        BooleanWriter boolWriter = new BooleanWriter(writer);
        boolWriter.Write(wasTriggered);
        boolWriter.Close();
	}
}
