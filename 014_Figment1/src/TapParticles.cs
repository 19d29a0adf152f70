/*
 * Handles gameplay taps. A tap raycasts from the mouse position and always plays the strike
 * effects in alwaysPlayEffects at the hit. On harmable colliders it also plays each harmable's
 * effects and deals zero physical damage. Otherwise it plays tap audio, plus either player audio
 * or a pooled particle from the current world's set. Taps are limited by minTapDelay and ignored
 * while paused and for two frames after unpausing.
 */
using System;
using ZaldeLix.Utility;
using UnityEngine;

public sealed class TapParticles : MonoBehaviour {
	public OneShotParticles[] particlesPrefabW00, particlesPrefabW01, particlesPrefabW02, particlesPrefabW03, particlesPrefabW04;
	public float minTapDelay = 0.2f;

	public BitStringEnumMask alwaysPlayEffects = new BitStringEnumMask(typeof(StrikeEffect2));
	public ControlledAudioSourceClip tapOnlyAudio, tapDustyAudio;

	/// <summary>
	/// All enum values are cached once and tested against masks for each tap.
	/// </summary>
	private StrikeEffect2[] allEffects = Enum.GetValues(typeof(StrikeEffect2)) as StrikeEffect2[];

	public SequenceMode sequenceMode;

	private Sequence<OneShotParticles> sequence;
	private int pauseWaitFrames;

	void Start () {
		// The particle set is picked from the world once at Start; sequenceMode chooses the entry
		// for each tap.
		sequence = new Sequence<OneShotParticles>(GetParticleSet(SceneManager.World));
		TimeManager.PauseStateChanged += HandlePauseStateChanged;
	}

	void Update () {						
		HandleMouseClick();
	}

	private void HandlePauseStateChanged (bool isPaused) {
		if (!isPaused) {
			pauseWaitFrames = 2; //Delay going active so accidental taps don't occur when paused
		}
	}

	private float lastTapTime;

	private void HandleMouseClick () {
		if (TimeManager.IsPaused || Time.time < minTapDelay + lastTapTime) {
			return;
		}

		// The wait frames count down only on frames that pass the pause and delay checks.
		if (pauseWaitFrames > 0) {
			pauseWaitFrames--;
			return;
		}

		RaycastHit hit;

		if (InputManager.GameAction.Tap.WasPressed && Physics.Raycast(CameraManager.Camera.ScreenPointToRay(Input.mousePosition), out hit)) {
			if (!DoTapHarmables(hit)) {
				DoTapNoHarmables(hit);
			}
		}
	}

	private bool DoTapHarmables (RaycastHit hit) {
		var harmables = HarmableManager.GetHarmables(hit.collider);

		var rotation = Quaternion.LookRotation(hit.normal);
		// These effects play even when the collider has no harmables.
		foreach(var strikeEffect in allEffects) {
			if (HasEffect(alwaysPlayEffects, strikeEffect)) {
				PlayerManager.StrikeEffect.PlayStrikeEffect(strikeEffect, hit.point, rotation);
			}
		}

		if (harmables == null) {
			return false;
		}

		foreach (var harmable in harmables) {
			foreach(var strikeEffect in allEffects) {
				if (HasEffect(harmable.StrikeEffects, strikeEffect)) {
					PlayerManager.StrikeEffect.PlayStrikeEffect(strikeEffect, hit.point, rotation);
				}
			}

			// Damage is zero, so the call delivers the hit event without reducing health.
			harmable.ReceiveDamage(0, this, DamageType.Physical);
		}

		lastTapTime = Time.time;
		return true;
	}

	private static bool HasEffect (BitStringEnumMask mask, StrikeEffect2 strike) {
		return mask.Contains((int)strike);
	}

	private void DoTapNoHarmables (RaycastHit hit) {
		tapOnlyAudio.SafePlay();
		if (PlayerManager.IsPlayer(hit.collider)) {
			tapDustyAudio.SafePlay();
		} else {
			// With an empty particle set nothing spawns and lastTapTime is left unchanged.
			if (sequence.Count == 0) {
				return;
			}

			var particles = PoolManager.Allocate(sequence.Get(sequenceMode));
			particles.Position = hit.point;
			particles.Forward = hit.normal;
			particles.Play();
		}

		lastTapTime = Time.time;
	}

	/// <summary>
	/// The hub and any unlisted world use the W00 set.
	/// </summary>
	private OneShotParticles[] GetParticleSet (World world) {
		switch (world) {
			case World.FreedomIsles:
				return particlesPrefabW01;
			case World.ClockworkTown:
				return particlesPrefabW02;
			case World.MountainOfStress:
				return particlesPrefabW03;
			case World.TheHollow:
				return particlesPrefabW04;
			case World.Thehub:
				return particlesPrefabW00;
			default:
				return particlesPrefabW00;
		}
	}
}
