/*
 * Runs a pooled pickup through a small state machine. Allocate starts a spawn delay; after it the
 * pickup waits until the player comes within radius, then glides toward the player. On arrival it
 * plays its sound, applies its effect and returns itself to the pool. Free raises OnFree before
 * Initialize drops every listener. GetState and SetState save and restore the current state
 * together with only the data that state needs.
 */
using System;
using ZaldeLix.State;
using ZaldeLix.Utility;
using UnityEngine;

public sealed class Bauble : MonoBehaviour, IPoolable
{
	private enum BaubleState
	{
		Stopped,
		SpawnDelayed,
		Activatable,
		Traveling
	}

	public BaubleType type;

	[Header("Activation")]
	public float spawnDelay = 1f;

	public float radius = 5f;

	[Header("Movement")]
	public Vector3 playerOffset = new Vector3(0f, 0.8f, 0f);

	public float moveDuration = 1f;

	public ExtendedCurve moveInterpolation = new ExtendedCurve(Interpolation.Linear);

	[Header("Gain")]
	public ControlledAudioSource onRecievedAudio;

	private BaubleState state;

	private Animator animator;

	private float activatedTime;

	private Vector3 spawnPosition;

	/// <summary>
	/// Travel progress, from 0 at pickup to 1 on reaching the player.
	/// </summary>
	private float t;

	private float SquareRadius => radius * radius;

	/// <summary>
	/// Progress per second: with moveDuration 0.5, t gains 2 per second and the trip takes half a
	/// second.
	/// </summary>
	private float TSpeed => 1f / moveDuration;

	public event Action OnFree;

	private void Awake()
	{
		animator = GetComponentInChildren<Animator>();
		animator.enabled = false;
		state = BaubleState.Stopped;
		Initialize();
	}

	private void Initialize()
	{
		spawnPosition = Vector3Utility.zero;
		t = 0f;
		this.OnFree = null;
	}

	private void Update()
	{
		HandleState();
	}

	private void HandleState()
	{
		switch (state)
		{
		case BaubleState.SpawnDelayed:
			if (Time.time > activatedTime)
			{
				state = BaubleState.Activatable;
			}
			break;
		case BaubleState.Activatable:
			if (IsPlayerInRange())
			{
				t = 0f;
				// Records where travel starts. The end point is read from the player again on each
				// frame, so the pickup follows a moving player.
				spawnPosition = base.transform.position;
				state = BaubleState.Traveling;
			}
			break;
		case BaubleState.Traveling:
			t = Mathf.MoveTowards(t, 1f, TSpeed * Time.deltaTime);
			SetPosition(t);
			if (t >= 1f)
			{
				if (onRecievedAudio != null)
				{
					onRecievedAudio.Play();
				}
				TriggerEffect();
				PoolManager.Free(this);
			}
			break;
		}
	}

	private void TriggerEffect()
	{
		if (type == BaubleType.XP)
		{
			PlayerHealth playerHealth = PlayerManager.Health;
			playerHealth.XP = playerHealth.XP + 1;
		}
	}

	private void SetPosition(float t)
	{
		base.transform.position = moveInterpolation.Get(spawnPosition, PlayerManager.Position + playerOffset, t);
	}

	private bool IsPlayerInRange()
	{
		// Compares squared distances to avoid a square root; radius 5 is checked against 25.
		return Vector3.SqrMagnitude(PlayerManager.Position - base.transform.position) < SquareRadius;
	}

	private void OnDrawGizmosSelected()
	{
		Gizmos.color = Color.blue;
		Gizmos.DrawWireSphere(base.transform.position, radius);
	}

	public void Allocate()
	{
		animator.enabled = true;
		Initialize();
		activatedTime = Time.time + spawnDelay;
		state = BaubleState.SpawnDelayed;
	}

	public void Free()
	{
		if (this.OnFree != null)
		{
			this.OnFree();
		}
		animator.enabled = false;
		Initialize();
	}

	public void SetState(IReader reader)
	{
		animator.enabled = true;
		// Reads must follow GetState's order: the state byte first, then that state's fields.
		// Stopped carries no further data.
		state = (BaubleState)reader.ReadByte();
		switch (state)
		{
		case BaubleState.SpawnDelayed:
			// Only the remaining delay is stored, for example 0.4 seconds, and loading adds it to
			// the current Time.time so the same wait remains.
			activatedTime = reader.ReadSingle() + Time.time;
			break;
		case BaubleState.Traveling:
			t = reader.ReadSingle();
			spawnPosition = reader.ReadVector3();
			SetPosition(t);
			break;
		case BaubleState.Activatable:
			spawnPosition = reader.ReadVector3();
			base.transform.position = spawnPosition;
			break;
		}
	}

	public void GetState(IWriter writer)
	{
		writer.WriteByte((int)state);
		switch (state)
		{
		case BaubleState.SpawnDelayed:
			// Stores the time left rather than the absolute activation time.
			writer.Write(activatedTime - Time.time);
			break;
		case BaubleState.Traveling:
			writer.Write(t);
			writer.Write(spawnPosition);
			break;
		case BaubleState.Activatable:
			writer.Write(base.transform.position);
			break;
		}
	}
}
