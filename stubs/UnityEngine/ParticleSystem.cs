// Stand-in for UnityEngine.ParticleSystem (Unity engine): play state, time and a list of particles that Emit/SetParticles fill; nothing moves or is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }
	public enum ParticleSystemCurveMode { Constant, Curve, TwoCurves, TwoConstants }
	public enum ParticleSystemSimulationSpace { Local = 0, World = 1, Custom = 2 }

	public partial class ParticleSystem : Component
	{
		readonly List<Particle> particles = new List<Particle>();
		readonly MainSettings settings = new MainSettings();

		public bool isPlaying { get; private set; }
		public bool isPaused { get; private set; }
		public bool isStopped => !isPlaying && !isPaused;
		public bool isEmitting => isPlaying;
		public float time { get; set; }
		public int particleCount => particles.Count;
		public MainModule main => new MainModule(settings);
		// The pre-module properties, reading and writing the main settings.
		public float duration => settings.duration;
		public bool loop { get => settings.loop; set => settings.loop = value; }
		public bool playOnAwake { get => settings.playOnAwake; set => settings.playOnAwake = value; }
		public int maxParticles { get => settings.maxParticles; set => settings.maxParticles = value; }
		public float startLifetime { get => settings.startLifetime; set => settings.startLifetime = value; }
		public Color startColor { get => settings.startColor.color; set => settings.startColor = value; }
		public ParticleSystemSimulationSpace simulationSpace { get => settings.simulationSpace; set => settings.simulationSpace = value; }
		public uint randomSeed { get; set; }
		readonly ColorOverLifetimeModule.Settings colorSettings = new ColorOverLifetimeModule.Settings();
		public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule(colorSettings);
		readonly SubEmittersModule.Settings subEmitterSettings = new SubEmittersModule.Settings();
		public SubEmittersModule subEmitters => new SubEmittersModule(subEmitterSettings);

		public struct ColorOverLifetimeModule
		{
			internal sealed class Settings { public bool enabled; public MinMaxGradient color = Color.white; }
			readonly Settings s;
			internal ColorOverLifetimeModule(Settings settings) { s = settings; }
			public bool enabled { get => s.enabled; set => s.enabled = value; }
			public MinMaxGradient color { get => s.color; set => s.color = value; }
		}

		public struct SubEmittersModule
		{
			internal sealed class Settings { public bool enabled; }
			readonly Settings s;
			internal SubEmittersModule(Settings settings) { s = settings; }
			public bool enabled { get => s.enabled; set => s.enabled = value; }
			/// <summary>No sub-emitter systems are set up in the stand-in, so there is none at any index.</summary>
			public ParticleSystem GetSubEmitterSystem(int index) => null;
		}
		readonly EmissionModule.Settings emissionSettings = new EmissionModule.Settings();
		readonly TextureSheetAnimationModule.Settings sheetSettings = new TextureSheetAnimationModule.Settings();
		public EmissionModule emission => new EmissionModule(emissionSettings);
		public TextureSheetAnimationModule textureSheetAnimation => new TextureSheetAnimationModule(sheetSettings);
		/// <summary>Views onto the emission and texture-sheet settings; setting through a copy changes the system.</summary>
		public struct EmissionModule
		{
			internal sealed class Settings { public bool enabled = true; public MinMaxCurve rateOverTime = 10f; }
			readonly Settings s;
			internal EmissionModule(Settings settings) { s = settings; }
			public bool enabled { get => s.enabled; set => s.enabled = value; }
			public MinMaxCurve rateOverTime { get => s.rateOverTime; set => s.rateOverTime = value; }
			public MinMaxCurve rate { get => rateOverTime; set => rateOverTime = value; }
		}
		public struct TextureSheetAnimationModule
		{
			internal sealed class Settings { public bool enabled; public int numTilesX = 1, numTilesY = 1; public MinMaxCurve startFrame; }
			readonly Settings s;
			internal TextureSheetAnimationModule(Settings settings) { s = settings; }
			public bool enabled { get => s.enabled; set => s.enabled = value; }
			public int numTilesX { get => s.numTilesX; set => s.numTilesX = value; }
			public int numTilesY { get => s.numTilesY; set => s.numTilesY = value; }
			public MinMaxCurve startFrame { get => s.startFrame; set => s.startFrame = value; }
		}

		IEnumerable<ParticleSystem> Systems(bool withChildren)
			=> withChildren ? GetComponentsInChildren<ParticleSystem>() : new[] { this };

		public void Play(bool withChildren = true) { foreach (var p in Systems(withChildren)) { p.isPlaying = true; p.isPaused = false; } }
		public void Pause(bool withChildren = true) { foreach (var p in Systems(withChildren)) { p.isPlaying = false; p.isPaused = true; } }

		public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
		{
			foreach (var p in Systems(withChildren))
			{
				// Clears isPlaying at once even with StopEmitting; in Unity the system keeps
				// playing until its remaining particles die.
				p.isPlaying = p.isPaused = false;
				p.time = 0f;
				if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) p.particles.Clear();
			}
		}

		public void Clear(bool withChildren = true) { foreach (var p in Systems(withChildren)) p.particles.Clear(); }

		/// <summary>Alive while playing or while any particle is left.</summary>
		public bool IsAlive(bool withChildren = true)
		{
			foreach (var p in Systems(withChildren))
				if (p.isPlaying || p.particles.Count > 0) return true;
			return false;
		}

		/// <summary>Moves time on (from 0 when restarting) and leaves the system paused, as Unity does.</summary>
		public void Simulate(float t, bool withChildren = true, bool restart = true, bool fixedTimeStep = true)
		{
			// Only time moves on here: no particles are emitted or aged, and fixedTimeStep is
			// ignored, whereas Unity runs the simulation over the span.
			foreach (var p in Systems(withChildren))
			{
				if (restart) { p.time = 0f; p.particles.Clear(); }
				p.time += t;
				p.isPlaying = false;
				p.isPaused = true;
			}
		}

		public void Emit(int count)
		{
			// Uses only the constant of startSize, zero velocity and white color, ignoring
			// startSpeed, startColor and ranges or curves; Unity applies the main module's start
			// values to emitted particles.
			for (int i = 0; i < count && particles.Count < settings.maxParticles; i++)
				particles.Add(new Particle { position = transform.position, startLifetime = settings.startLifetime, remainingLifetime = settings.startLifetime, startSize = settings.startSize.constant, startColor = Color.white });
		}

		public void Emit(EmitParams emitParams, int count)
		{
			for (int i = 0; i < count && particles.Count < settings.maxParticles; i++)
				particles.Add(new Particle { position = emitParams.position, velocity = emitParams.velocity, startSize = emitParams.startSize, rotation3D = emitParams.rotation3D, axisOfRotation = emitParams.axisOfRotation, startLifetime = settings.startLifetime, remainingLifetime = settings.startLifetime, startColor = Color.white });
		}

		public int GetParticles(Particle[] buffer)
		{
			int n = Math.Min(buffer.Length, particles.Count);
			particles.CopyTo(0, buffer, 0, n);
			return n;
		}

		public void SetParticles(Particle[] buffer, int size)
		{
			particles.Clear();
			for (int i = 0; i < size; i++) particles.Add(buffer[i]);
		}

		public void SetParticles(Particle[] buffer) => SetParticles(buffer, buffer.Length);

		internal sealed class MainSettings
		{
			public float duration = 5f;
			public bool loop = true;
			public bool playOnAwake = true;
			public int maxParticles = 1000;
			public float startLifetime = 5f;
			public MinMaxCurve startSize = 1f;
			public MinMaxCurve startSpeed = 5f;
			public MinMaxGradient startColor = Color.white;
			public float simulationSpeed = 1f;
			public ParticleSystemSimulationSpace simulationSpace;
		}

		/// <summary>A view onto the system's main settings; setting through a copy changes the system.</summary>
		public struct MainModule
		{
			readonly MainSettings s;
			internal MainModule(MainSettings settings) { s = settings; }

			public float duration { get => s.duration; set => s.duration = value; }
			public bool loop { get => s.loop; set => s.loop = value; }
			public bool playOnAwake { get => s.playOnAwake; set => s.playOnAwake = value; }
			public int maxParticles { get => s.maxParticles; set => s.maxParticles = value; }
			/// <summary>
			/// Keeps only the constant, so a range or curve set here reads back as a plain
			/// constant; Unity stores the whole MinMaxCurve.
			/// </summary>
			public MinMaxCurve startLifetime { get => s.startLifetime; set => s.startLifetime = value.constant; }
			public MinMaxCurve startSize { get => s.startSize; set => s.startSize = value; }
			public MinMaxCurve startSpeed { get => s.startSpeed; set => s.startSpeed = value; }
			public MinMaxGradient startColor { get => s.startColor; set => s.startColor = value; }
			public float simulationSpeed { get => s.simulationSpeed; set => s.simulationSpeed = value; }
			public ParticleSystemSimulationSpace simulationSpace { get => s.simulationSpace; set => s.simulationSpace = value; }
		}

		public struct EmitParams
		{
			public Vector3 position { get; set; }
			public Vector3 velocity { get; set; }
			public float startSize { get; set; }
			public Vector3 rotation3D { get; set; }
			public Vector3 axisOfRotation { get; set; }
		}

		public struct Particle
		{
			public Vector3 position { get; set; }
			public Vector3 velocity { get; set; }
			public float startSize { get; set; }
			public Vector3 startSize3D { get; set; }
			public float rotation { get; set; }
			public Vector3 rotation3D { get; set; }
			public float angularVelocity { get; set; }
			public Vector3 angularVelocity3D { get; set; }
			public Vector3 axisOfRotation { get; set; }
			public float startLifetime { get; set; }
			public float remainingLifetime { get; set; }
			public Color32 startColor { get; set; }
			public uint randomSeed { get; set; }
		}

		/// <summary>A constant, a range between two constants, or a curve scaled by a multiplier.</summary>
		[Serializable]
		public struct MinMaxCurve
		{
			public ParticleSystemCurveMode mode { get; set; }
			public float constant { get; set; }
			public float constantMin { get; set; }
			public float constantMax { get; set; }
			public float curveMultiplier { get; set; }
			public AnimationCurve curve { get; set; }

			public MinMaxCurve(float constant) : this() { mode = ParticleSystemCurveMode.Constant; this.constant = constantMax = constant; }
			public MinMaxCurve(float min, float max) : this() { mode = ParticleSystemCurveMode.TwoConstants; constantMin = min; constantMax = max; }
			public MinMaxCurve(float multiplier, AnimationCurve curve) : this() { mode = ParticleSystemCurveMode.Curve; curveMultiplier = multiplier; this.curve = curve; }

			public float Evaluate(float time, float lerpFactor = 1f)
			{
				switch (mode)
				{
					case ParticleSystemCurveMode.TwoConstants: return Mathf.Lerp(constantMin, constantMax, lerpFactor);
					case ParticleSystemCurveMode.Curve:
					// TwoCurves evaluates only the single curve; Unity interpolates between a
					// minimum and a maximum curve by lerpFactor.
					case ParticleSystemCurveMode.TwoCurves: return curve == null ? 0f : curve.Evaluate(time) * curveMultiplier;
					default: return constant;
				}
			}

			public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
		}

		[Serializable]
		public struct MinMaxGradient
		{
			public Color color { get; set; }
			public Gradient gradient { get; set; }
			public MinMaxGradient(Color color) : this() { this.color = color; }
			public MinMaxGradient(Gradient gradient) : this() { this.gradient = gradient; }
			public Color Evaluate(float time) => gradient != null ? gradient.Evaluate(time) : color;
			public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
		}
	}

	public partial class ParticleSystemRenderer : Renderer
	{
		public Vector3 pivot { get; set; }
	}
}
