using ZaldeLix.Rendering;
using ZaldeLix.State;
using ZaldeLix.Utility;
using System;
using System.Text;
using UnityEngine;

namespace ZaldeLix.Identifiable
{
	/// <summary>
	/// An implementation of an IControlledParticleSystem and IErrorCheck that uses a Unity ParticleSystem
	/// </summary>
	[RequireComponent(typeof(ParticleSystem))]
	public class ControlledParticleSystem : ControlledRenderer, IControlledParticleSystem, IErrorCheck
	{
		/// <summary>
		/// Shared by every instance and only ever grown, so its length can exceed the live particle
		/// count; callers must bound loops by the count they were given, not by the array length.
		/// </summary>
		static ParticleSystem.Particle[] PARTICLE_BUFFER; //buffer used to store particles, multiple ControlledParticleSystems can use the same buffer

		/// <summary>
		/// If OnOff only the play state and whether the system is alive are stored
		/// if SimulateTime the particle system's playback time is stored as well
		/// if StoreParticles the particle system's active particles are also stored
		/// </summary>
		public ControlledParticleSystemStateMode stateMode;
		/// <summary>
		/// The particle properties stored when in StoreParticles mode
		/// </summary>
		[EnumFlag]
		public ParticleProperty storedParticleProperties;
		/// <summary>
		/// The particle system controlled by this controlled particle system
		/// </summary>
		[Tooltip("The Particle System represented by this Controlled Particle System")]
		public ParticleSystem particleSystem;

		ParticleSystemRenderer particleSystemRenderer;

		private RendererMaterialCollection materialCollection;

		protected OnParticleCollisionEventForwarder onParticleCollisionEventForwarder;
		protected OnParticleTriggerEventForwarder onParticleTriggerEventForwarder;

		/// <summary>
		/// Get a particle buffer that has at least the passed in particle array length
		/// </summary>
		/// <param name="count">the minimum size of the buffer</param>
		/// <returns>a particle buffer that is at least count long</returns>
		protected static ParticleSystem.Particle[] GetParticleBuffer(int count)
		{
			//if no buffer exists already, create a new one
			if (PARTICLE_BUFFER == null)
			{
				// Sized exactly to the first request; a first call with a count of zero yields an
				// empty array that later calls resize.
				PARTICLE_BUFFER = new ParticleSystem.Particle[count];
			}
			// Grows only, never shrinks. Growth by Array.Resize allocates a new array, so a
			// reference taken before a larger request is no longer the shared buffer.
			if (PARTICLE_BUFFER.Length < count)
			{
				//if it is too short, resize it
				Array.Resize(ref PARTICLE_BUFFER, count);
			}
			return PARTICLE_BUFFER;
		}

		/// <summary>
		/// If no event forwarder exists, create one and add it to the internal list of components
		/// </summary>
		protected virtual OnParticleCollisionEventForwarder OnParticleCollisionEventForwarder
		{
			get
			{
				if (onParticleCollisionEventForwarder == null)
				{
					// Created lazily so the collision forwarder component exists only while
					// something has subscribed to it.
					onParticleCollisionEventForwarder = gameObject.AddComponent<OnParticleCollisionEventForwarder>();
				}
				return onParticleCollisionEventForwarder;
			}
		}

		/// <summary>
		/// If no event forwarder exists, create one and add it to the internal list of components
		/// </summary>
		protected virtual OnParticleTriggerEventForwarder OnParticleTriggerEventForwarder
		{
			get
			{
				if (onParticleTriggerEventForwarder == null)
				{
					// Created lazily so the trigger forwarder component exists only while
					// something has subscribed to it.
					onParticleTriggerEventForwarder = gameObject.AddComponent<OnParticleTriggerEventForwarder>();
				}
				return onParticleTriggerEventForwarder;
			}
		}

		/// <summary>
		/// Register an action to broadcast events when this typed object experiences a collision event
		/// </summary>
		public event Action<GameObject, GameObject> OnParticleCollision
		{
			add
			{
				OnParticleCollisionEventForwarder.ParticleCollision += value;
			}
			remove
			{
				// Checks the field rather than the property, so removing a handler when nothing
				// was ever added does not create a forwarder just to remove from it.
				if (onParticleCollisionEventForwarder != null)
				{
					OnParticleCollisionEventForwarder.ParticleCollision -= value;
					// Once the last subscriber has gone the forwarder is destroyed, and the next
					// add creates a fresh one through the property.
					if (OnParticleCollisionEventForwarder.SubscriberCount < 1)
					{
						Destroy(OnParticleCollisionEventForwarder);
						onParticleCollisionEventForwarder = null;
					}
				}
			}
		}

		/// <summary>
		/// Register an action to broadcast events when this typed object experiences a trigger event
		/// </summary>
		public event Action<GameObject> OnParticleTrigger
		{
			add
			{
				OnParticleTriggerEventForwarder.ParticleTrigger += value;
			}
			remove
			{
				// Checks the field rather than the property, so removing before any add does not
				// create a forwarder.
				if (onParticleTriggerEventForwarder != null)
				{
					OnParticleTriggerEventForwarder.ParticleTrigger -= value;
					// Once the last subscriber has gone the forwarder is destroyed, and the next
					// add creates a fresh one through the property.
					if (OnParticleTriggerEventForwarder.SubscriberCount < 1)
					{
						Destroy(OnParticleTriggerEventForwarder);
						onParticleTriggerEventForwarder = null;
					}
				}
			}
		}

		public override object ControlledObject
		{
			get
			{ return particleSystem; }
			set
			{ SetParticleSystem(value as ParticleSystem); }
		}

		/// <summary>
		/// If true this particle system is rendered, if false it is not
		/// </summary>
		[InvokableVariable(VariableAccess.ReadWrite, "Enabled", "If true, this particle system will be rendered, if false it will not")]
		public override bool Enabled
		{
			// Rendering is toggled through the renderer, not the particle system, so a disabled
			// system keeps simulating while it is hidden.
			get { return ParticleSystemRenderer.enabled; }
			set { ParticleSystemRenderer.enabled = value; }
		}

		/// <summary>
		/// The particle system's first material
		/// </summary>
		public override IMaterial Material
		{
			get
			{
				// Returns null when there is no renderer yet, because MaterialsInternal is then
				// null; indexing it then throws.
				return Materials[0];
			}
		}

		/// <summary>
		/// Returns the a collection representing all materials on this object
		/// </summary>
		public override IMaterialCollection Materials
		{
			get
			{
				return MaterialsInternal;
			}
		}

		/// <summary>
		/// The playback position of the particle system in seconds
		/// </summary>
		[InvokableVariable(VariableAccess.ReadWrite, "Time", "Playback position in seconds")]
		public float Time
		{
			get { return particleSystem.time; }
			set { particleSystem.time = value; }
		}

		/// <summary>
		/// Get a reference to the particle system renderer if necessary
		/// </summary>
		protected ParticleSystemRenderer ParticleSystemRenderer
		{
			get
			{
				//if it does NOT exist
				if (particleSystemRenderer == null && particleSystem != null)
				{
					// The lookup is cached on success only; while the renderer is missing it is
					// retried on every access.
					particleSystemRenderer = particleSystem.GetComponent<ParticleSystemRenderer>();
				}
				return particleSystemRenderer;
			}
		}

		/// <summary>
		/// Valid if particleSystemRenderer is NOT null, invalid otherwise.
		/// </summary>
		protected RendererMaterialCollection MaterialsInternal
		{
			get
			{
				//Create a the collection only if needed (especially seeing as the particleSystemRenderer might not be created yet in Awake)
				if (materialCollection == null && ParticleSystemRenderer != null)
				{
					// Built once and kept. Reset or a different system clears it, so it is rebuilt
					// against whichever renderer is found after that.
					materialCollection = new RendererMaterialCollection(ParticleSystemRenderer);
				}
				return materialCollection;
			}
		}

		/// <summary>
		/// True if there are either any particles alive or there are particles being emitted in the system
		/// </summary>
		[InvokableVariable(VariableAccess.Read, "Is Alive", "False if the particle system is done emitting particles and all particles are dead, true if this is not the case")]
		public bool IsAlive
		{
			get { return Utility.ParticleSystemHelper.IsAliveNonAlloc(particleSystem, false); }
		}

		/// <summary>
		/// The current state of this object
		/// </summary>
		[InvokableVariable(VariableAccess.Read, "Play State", "The current state of the particle system (stopped, paused, playing)")]
		public PlayState PlayState { get; private set; }

		/// <summary>
		/// Determines whether this particle system is created playing or stopped
		/// </summary>
		public void Awake()
		{
			// PlayState is tracked here rather than read back from the engine, so it starts from
			// the playOnAwake setting and then changes only through the methods of this class.
			PlayState = (particleSystem.main.playOnAwake) ? PlayState.Playing : PlayState.Stopped;
		}

		/// <summary>
		/// Reset to default values.
		/// </summary>
		void Reset()
		{
			particleSystem = GetComponent<ParticleSystem>();
			// Cleared so the cached renderer and material collection are looked up again for the
			// newly assigned system.
			particleSystemRenderer = null;
			materialCollection = null;
		}

		/// <summary>
		/// Remove all particles in the particle system
		/// </summary>
		[InvokableMethod("Clear", "Remove all particles in the particle system")]
		public void Clear()
		{
			Utility.ParticleSystemHelper.ClearNonAlloc(particleSystem, false);
		}

		/// <summary>
		/// Emits the specified number of additional particles
		/// </summary>
		/// <param name="count">The number of particles to emit</param>
		public void Emit(int count)
		{
			particleSystem.Emit(count);
		}

		/// <summary>
		/// Pause the system so no new particles are emitted and the existing particles are not updated
		/// </summary>
		[InvokableMethod("Pause", "Pauses the system so no new particles are emitted and the existing particles are not updated")]
		public void Pause()
		{
			Utility.ParticleSystemHelper.PauseNonAlloc(particleSystem, false);
			PlayState = PlayState.Paused;
		}

		/// <summary>
		/// Starts the particle system. If it is already playing, it will continue to play
		/// </summary>
		[InvokableMethod("Play", "Starts the particle system")]
		public void Play()
		{
			Utility.ParticleSystemHelper.PlayNonAlloc(particleSystem, false);
			PlayState = PlayState.Playing;
		}

		/// <summary>
		/// Stops emitting particles
		/// </summary>
		[InvokableMethod("Stop", "Stops emitting particles")]
		public void Stop()
		{
			// StopEmitting leaves the existing particles alive until they expire, so IsAlive can
			// stay true after Stop.
			Utility.ParticleSystemHelper.StopNonAlloc(particleSystem, false, ParticleSystemStopBehavior.StopEmitting);
			PlayState = PlayState.Stopped;
		}

		/// <summary>
		/// Fast forwards the particle system by simulating particles over give period of time, then pauses it.
		/// </summary>
		/// <param name="t">The time in seconds to advance the particle system by</param>
		/// <param name="restart">If true the particle system first resets to the start, otherwise it updates from the current state</param>
		/// <param name="fixedTimeStep">If true will force the particle system to step in fixed chunks of t</param>
		public void Simulate(float t, bool restart = true, bool fixedTimeStep = true)
		{
			// Does not update PlayState, so the tracked state can differ from the engine after a
			// simulate.
			Utility.ParticleSystemHelper.SimulateNonAlloc(particleSystem, t, false, restart, fixedTimeStep);
		}

		public override StringBuilder ErrorCheck(StringBuilder builder)
		{
			builder = builder.AddToBuilderNotNull(particleSystem, null);

			return builder;
		}

		public override bool SetControlledObject(object controlledObject)
		{
			if (controlledObject == null)
			{
				SetParticleSystem(null);
				// Null is accepted and clears the reference; any other non-ParticleSystem object
				// is rejected and the current system is kept.
				return true;
			}

			ParticleSystem castedSystem = controlledObject as ParticleSystem;
			if (castedSystem != null)
			{
				SetParticleSystem(castedSystem);
				return true;
			}

			return false;
		}

		/// <summary>
		/// A different system drops the cached renderer and material collection, so they are looked
		/// up again for it.
		/// </summary>
		private void SetParticleSystem(ParticleSystem system)
		{
			if (system != particleSystem)
			{
				particleSystemRenderer = null;
				materialCollection = null;
			}
			particleSystem = system;
		}

		/// <summary>
		/// Stores the particle system state via the writer
		///
		/// State options are:
		/// If OnOff only the on state of the particle system and if the system is playing are stored in its state
		/// If SimulateTime the particle system's playback time is stored in addition to the data stored by OnOff
		/// If StoreParticles all active particles stored in addition to the data stored by OnOff)
		/// </summary>
		/// <param name="writer">the writer which is written to store our state</param>
		public override void GetState(IWriter writer)
		{
			// Modes other than SimulateTime and StoreParticles fall back to OnOff. SetState
			// branches the same way, so the same stateMode must be set when writing and when
			// reading.
			switch (stateMode)
			{
				case ControlledParticleSystemStateMode.SimulateTime:
					GetStateSimulateTime(writer);
					break;
				case ControlledParticleSystemStateMode.StoreParticles:
					GetStateStoreParticles(writer);
					break;
				default:
					GetStateOnOff(writer);
					break;
			}
		}

		/// <summary>
		/// Writes the play state to a boolean writer
		/// </summary>
		/// <param name="booleanWriter">the boolean writer to write to</param>
		/// <param name="playMode">the play state to write</param>
		private static void WritePlayState(ref BooleanWriter booleanWriter, PlayState playMode)
		{
			// Two flags encode three states: playing is (true, false), paused is (false, true) and
			// stopped is (false, false). ReadPlayState decodes them in the same order.
			booleanWriter.Write(playMode == PlayState.Playing);
			booleanWriter.Write(playMode == PlayState.Paused);
		}

		/// <summary>
		/// Write a particle to a writer
		/// </summary>
		/// <param name="writer">the writer to write to</param>
		/// <param name="particle">the particle to write</param>
		/// <param name="properties">the properties of particle to store</param>
		private static void WriteParticle(IWriter writer, ParticleSystem.Particle particle, ParticleProperty properties)
		{
			//Store the defined data elements in the following order:
			//startSize3D
			//randomSeed
			//startColor
			//angularVelocity3D
			//angularVelocity
			//rotation3D
			//rotation
			//axisOfRotation
			//startSize
			//startLifetime
			//remainingLifetime
			//velocity
			//position
			if (properties.Contains(ParticleProperty.StartSize3D))
			{
				// Fields are written only when their flag is set, in this fixed order;
				// ReadParticle must read the same flags in the same order or every later value is
				// misread.
				writer.Write(particle.startSize3D);
			}
			if (properties.Contains(ParticleProperty.RandomSeed))
			{
				writer.Write(particle.randomSeed);
			}
			if (properties.Contains(ParticleProperty.StartColor))
			{
				writer.Write(particle.startColor);
			}
			if (properties.Contains(ParticleProperty.AngularVelocity3D))
			{
				writer.Write(particle.angularVelocity3D);
			}
			if (properties.Contains(ParticleProperty.AngularVelocity))
			{
				writer.Write(particle.angularVelocity);
			}
			if (properties.Contains(ParticleProperty.Rotation3D))
			{
				writer.Write(particle.rotation3D);
			}
			if (properties.Contains(ParticleProperty.Rotation))
			{
				writer.Write(particle.rotation);
			}
			if (properties.Contains(ParticleProperty.AxisOfRotation))
			{
				writer.Write(particle.axisOfRotation);
			}
			if (properties.Contains(ParticleProperty.StartSize))
			{
				writer.Write(particle.startSize);
			}
			if (properties.Contains(ParticleProperty.StartLifetime))
			{
				writer.Write(particle.startLifetime);
			}
			if (properties.Contains(ParticleProperty.RemainingLifetime))
			{
				writer.Write(particle.remainingLifetime);
			}
			if (properties.Contains(ParticleProperty.Velocity))
			{
				writer.Write(particle.velocity);
			}
			if (properties.Contains(ParticleProperty.Position))
			{
				writer.Write(particle.position);
			}
		}

		/// <summary>
		/// Write the particle count using the most efficient count value for the max counts specific data type
		/// </summary>
		/// <param name="writer">the writer to write to</param>
		/// <param name="count">the count to write</param>
		/// <param name="max">the maximum particle count</param>
		private void WriteParticleCount(IWriter writer, int count, int max)
		{
			// The width of the count is picked from maxParticles, not from the count itself, so
			// the reader can choose the same width before it knows the count. For example, max 100
			// gives 1 byte and max 1000 gives 2 bytes.
			if (max < byte.MaxValue)
			{
				writer.WriteByte(count);
			}
			else if (max < ushort.MaxValue)
			{
				writer.WriteUInt16(count);
			}
			else
			{
				writer.Write(count);
			}
		}

		/// <summary>
		/// Get the particle system state when in OnOff state mode
		/// </summary>
		/// <param name="writer">the writer to write to</param>
		private void GetStateOnOff(IWriter writer)
		{
			//OnOff:
			//PlayState
			//Boolean: (true) Playing (false or empty) Paused
			//Boolean: (true) Alive (false of empty) Dead
			BooleanWriter booleanWriter = new BooleanWriter(writer);
			//store the play mode
			WritePlayState(ref booleanWriter, PlayState);
			//store Alive
			booleanWriter.Write(IsAlive);
			// Close must come before any non-boolean write, so that the boolean bits are written
			// out ahead of the values that follow them.
			booleanWriter.Close();
		}

		/// <summary>
		/// Get the particle system state when in SimulateTime state mode
		/// </summary>
		/// <param name="writer">the writer to write to</param>
		private void GetStateSimulateTime(IWriter writer)
		{
			//SimulateTime:
			//PlayState
			//Boolean: (true) Playing (false or empty) Paused
			//Boolean: (true) Alive (false of empty) Dead
			BooleanWriter booleanWriter = new BooleanWriter(writer);
			//store the play mode
			WritePlayState(ref booleanWriter, PlayState);
			//store Alive
			booleanWriter.Write(IsAlive);
			// The flags must be written out before the time value, which is written only when the
			// system is alive; the reader relies on the alive flag to know whether a time follows.
			booleanWriter.Close();
			//Playback time of particle system
			if (IsAlive)
			{
				writer.Write(particleSystem.time);
			}
		}

		/// <summary>
		/// Get the particle system state when in StoreParticles state mode
		/// </summary>
		/// <param name="writer">the writer to write to</param>
		private void GetStateStoreParticles(IWriter writer)
		{
			//Store Particles:
			//PlayState
			//Boolean: (true) Playing (false or empty) Paused
			//Boolean: (true) Alive (false of empty) Dead
			BooleanWriter booleanWriter = new BooleanWriter(writer);
			//store the play mode
			WritePlayState(ref booleanWriter, PlayState);
			//store Alive
			booleanWriter.Write(IsAlive);
			booleanWriter.Close();
			// IsAlive is queried a second time here; the reader expects the time and the particles
			// whenever the alive flag just written was true.
			if (IsAlive)
			{
				//store time
				writer.Write(particleSystem.time);

				//get the particle buffer
				ParticleSystem.Particle[] particleBuffer = GetParticleBuffer(particleSystem.particleCount);
				//store the particles in the buffer
				int particleCount = particleSystem.GetParticles(particleBuffer);

				//Store Particle Count
				WriteParticleCount(writer, particleCount, particleSystem.main.maxParticles);

				//Store each particle in the particle buffer
				for (int i = 0; i < particleCount; i++)
				{
					// Particles are written with the storedParticleProperties mask; the mask is
					// not saved, so it must be the same when the state is read back.
					WriteParticle(writer, particleBuffer[i], storedParticleProperties);
				}
			}
		}

		/// <summary>
		/// Read a single optimal length particle count from a reader
		/// </summary>
		/// <param name="reader">the reader to read from</param>
		/// <param name="max">the maximum particle count, used to determine how much storage to read</param>
		/// <returns>the particle count read</returns>
		private int ReadParticleCount(IReader reader, int max)
		{
			// Must use the same thresholds as WriteParticleCount, and maxParticles must not change
			// between saving and loading, or the count is read with the wrong width.
			if (max < byte.MaxValue)
			{
				return reader.ReadByte();
			}
			else if (max < ushort.MaxValue)
			{
				return reader.ReadUInt16();
			}
			return reader.ReadInt32();
		}

		/// <summary>
		/// Read a particle from the reader
		/// </summary>
		/// <param name="reader">the reader to read from</param>
		/// <param name="properties">the particle properties to read</param>
		/// <returns>the particle read</returns>
		private static ParticleSystem.Particle ReadParticle(IReader reader, ParticleProperty properties)
		{
			// Properties that are not in the mask keep the default values of a new Particle.
			ParticleSystem.Particle newParticle = new ParticleSystem.Particle();

			//Read the defined data elements in the following order:
			//startSize3D
			//randomSeed
			//startColor
			//angularVelocity3D
			//angularVelocity
			//rotation3D
			//rotation
			//axisOfRotation
			//startSize
			//startLifetime
			//remainingLifetime
			//velocity
			//position
			if (properties.Contains(ParticleProperty.StartSize3D))
			{
				newParticle.startSize3D = reader.ReadVector3();
			}
			if (properties.Contains(ParticleProperty.RandomSeed))
			{
				newParticle.randomSeed = reader.ReadUInt32();
			}
			if (properties.Contains(ParticleProperty.StartColor))
			{
				newParticle.startColor = reader.ReadColor32();
			}
			if (properties.Contains(ParticleProperty.AngularVelocity3D))
			{
				newParticle.angularVelocity3D = reader.ReadVector3();
			}
			if (properties.Contains(ParticleProperty.AngularVelocity))
			{
				newParticle.angularVelocity = reader.ReadSingle();
			}
			if (properties.Contains(ParticleProperty.Rotation3D))
			{
				newParticle.rotation3D = reader.ReadVector3();
			}
			if (properties.Contains(ParticleProperty.Rotation))
			{
				newParticle.rotation = reader.ReadSingle();
			}
			if (properties.Contains(ParticleProperty.AxisOfRotation))
			{
				newParticle.axisOfRotation = reader.ReadVector3();
			}
			if (properties.Contains(ParticleProperty.StartSize))
			{
				newParticle.startSize = reader.ReadSingle();
			}
			if (properties.Contains(ParticleProperty.StartLifetime))
			{
				newParticle.startLifetime = reader.ReadSingle();
			}
			if (properties.Contains(ParticleProperty.RemainingLifetime))
			{
				newParticle.remainingLifetime = reader.ReadSingle();
			}
			if (properties.Contains(ParticleProperty.Velocity))
			{
				newParticle.velocity = reader.ReadVector3();
			}
			if (properties.Contains(ParticleProperty.Position))
			{
				newParticle.position = reader.ReadVector3();
			}

			return newParticle;
		}

		/// <summary>
		/// Sets the state of the controlled particle system. Can, optionally, play/pause/stop and set the particle system.
		///
		/// State options:
		/// If OnOff only the on state of the particle system and if the system is playing are set from the reader
		/// If SimulateTime the particle system's playback time is also set from the reader
		/// If StoreParticles existing particles are destroyed and any particles stored are also set on the particle system
		/// </summary>
		/// <param name="reader">the reader storing the state of this controlled object</param>
		public override void SetState(IReader reader)
		{
			switch (stateMode)
			{
				case ControlledParticleSystemStateMode.SimulateTime:
					SetStateSimulateTime(reader);
					break;
				case ControlledParticleSystemStateMode.StoreParticles:
					SetStateStoreParticles(reader);
					break;
				default:
					SetStateOnOff(reader);
					break;
			}
		}

		/// <summary>
		/// Reads the play state from a boolean reader
		/// </summary>
		/// <param name="booleanReader">the boolean reader to read from</param>
		/// <returns>the play state read</returns>
		private static PlayState ReadPlayState(ref BooleanReader booleanReader)
		{
			// The second flag is the paused bit written by WritePlayState.
			bool isPlaying = booleanReader.Read();
			bool isPaused = booleanReader.Read();

			if (isPlaying)
			{
				return PlayState.Playing;
			}
			if (!isPaused)
			{
				return PlayState.Stopped;
			}
			return PlayState.Paused;
		}

		/// <summary>
		/// When loading OnOff state mode, set the particle system play state but not the time position
		/// </summary>
		/// <param name="reader">the reader storing the state of the controlled object</param>
		private void SetStateOnOff(IReader reader)
		{
			BooleanReader booleanReader = new BooleanReader(reader);
			//get the play mode
			PlayState playMode = ReadPlayState(ref booleanReader);
			//get the alive data value
			bool readAlive = booleanReader.Read();

			//if the play mode does not need to change, do nothing
			if (this.PlayState == playMode)
			{
				// When the play state already matches, the alive flag is ignored and the particles
				// are left untouched.
				return;
			}

			//stop the system and clear any particles
			Utility.ParticleSystemHelper.StopNonAlloc(particleSystem, false, ParticleSystemStopBehavior.StopEmittingAndClear);

			// When the saved state was alive, a full duration is simulated from restart so that
			// visible particles reappear; no playback time is stored in this mode.
			if (playMode == PlayState.Paused || playMode == PlayState.Playing)
			{
				if (readAlive)
				{
					// Simulate leaves the system paused, so the Playing branch below must call
					// Play after it.
					Utility.ParticleSystemHelper.SimulateNonAlloc(particleSystem, particleSystem.main.duration, false, true, true); //simulate so existing particles are still rendered
				}
			}

			switch (playMode)
			{
				case PlayState.Paused:
					Utility.ParticleSystemHelper.PauseNonAlloc(particleSystem, false);
					break;
				case PlayState.Playing:
					Utility.ParticleSystemHelper.PlayNonAlloc(particleSystem, false);
					break;

			}
			// A stopped target needs only the earlier stop and clear; the switch has no case for
			// it.
			PlayState = playMode;
		}

		/// <summary>
		/// When loading SimulateTime state mode, set the particle system play state AND the time position
		/// </summary>
		/// <param name="reader">the reader storing the state of the controlled object</param>
		private void SetStateSimulateTime(IReader reader)
		{
			// Reading must follow the write order: the boolean flags first, then the time, which
			// is present only when the alive flag is set.
			BooleanReader booleanReader = new BooleanReader(reader);
			//get the play mode
			PlayState playMode = ReadPlayState(ref booleanReader);
			//get the alive data value
			bool readAlive = booleanReader.Read();

			//stop the system and clear any particles
			Utility.ParticleSystemHelper.StopNonAlloc(particleSystem, false, ParticleSystemStopBehavior.StopEmittingAndClear);

			//only set the time if the particle system is alive
			if (readAlive)
			{
				//read the playback time
				particleSystem.time = reader.ReadSingle();
			}

			//set the correct play mode
			switch (playMode)
			{
				case PlayState.Paused:
					Utility.ParticleSystemHelper.PauseNonAlloc(particleSystem, false);
					break;
				case PlayState.Playing:
					Utility.ParticleSystemHelper.PlayNonAlloc(particleSystem, false);
					break;
			}
			PlayState = playMode;
		}

		/// <summary>
		/// When loading StoreParticles state mode, set the particle system play state, the time positions, and
		/// also the stored particles
		/// </summary>
		/// <param name="reader">the reader storing the state of the controlled object</param>
		private void SetStateStoreParticles(IReader reader)
		{
			BooleanReader booleanReader = new BooleanReader(reader);
			//get the play mode
			PlayState playMode = ReadPlayState(ref booleanReader);
			//get the alive data value
			bool readAlive = booleanReader.Read();

			//stop the system and clear any particles
			Utility.ParticleSystemHelper.StopNonAlloc(particleSystem, false, ParticleSystemStopBehavior.StopEmittingAndClear);

			//only set the time and particles if the particle system is alive
			if (readAlive)
			{
				//read the playback time
				particleSystem.time = reader.ReadSingle();

				//read the particle count
				int particleCount = ReadParticleCount(reader, particleSystem.main.maxParticles);

				//get the buffer
				ParticleSystem.Particle[] particleBuffer = GetParticleBuffer(particleCount);

				//read the particles from the reader
				for (int i = 0; i < particleCount; i++)
				{
					particleBuffer[i] = ReadParticle(reader, storedParticleProperties);
				}

				//set the particles
				particleSystem.SetParticles(particleBuffer, particleCount);
			}

			//set the correct play mode
			switch (playMode)
			{
				case PlayState.Paused:
					Utility.ParticleSystemHelper.PauseNonAlloc(particleSystem, false);
					break;
				case PlayState.Playing:
					Utility.ParticleSystemHelper.PlayNonAlloc(particleSystem, false);
					break;
			}
			PlayState = playMode;
		}
	}
}
