/*
 * Drives an AudioMixer through snapshot blends while keeping its own copy of the blend, so the
 * current mix can be queried, saved and restored mid-transition. Snapshot weights live in three
 * SnapshotState objects: origin is where a transition starts, destination is where it heads, and a
 * scratch buffer is filled first and swapped into destination only when the request matches a
 * controlled snapshot. Progress comes from AudioManager.FrameDspTime measured against the stored
 * start time and duration. GetState writes the exposed parameters and then the snapshot state, and
 * SetState reads them in that same order. A restored mid-transition state needs Update to be
 * called each frame to finish.
 */
using UnityEngine;
using UnityEngine.Audio;
using ZaldeLix.State;
using ZaldeLix.LegacyManagers;
using ZaldeLix.Utility;
using UnityEngine.Events;

namespace ZaldeLix.Identifiable
{
	public class ControlledAudioMixer : IState
	{
		/// <summary>
		/// Holds one weight per snapshot, in the order of the constructor's array; instances built
		/// from the same array line up index by index, which the copy and lerp overloads rely on.
		/// </summary>
		public class SnapshotState : IState
		{
			private AudioMixerSnapshot[] snapshots;
			private float[] normalizedWeights;
			/// <summary>
			/// Scratch flags shared by the two passes of GetState and SetState(IReader), marking
			/// which weights went through the bit block as an exact 0 or 1.
			/// </summary>
			private bool[] booleanBuffer;

			public float this[int index] { get { return normalizedWeights[index]; } }

			public SnapshotState(AudioMixerSnapshot[] snapshots)
			{
				this.snapshots = snapshots;
				this.normalizedWeights = new float[snapshots.Length];
				this.booleanBuffer = new bool[normalizedWeights.Length];
			}

			public void ApplyState(AudioMixer audioMixer, float timeToReach)
			{
				audioMixer.TransitionToSnapshots(snapshots, normalizedWeights, timeToReach);
			}

			/// <summary>
			/// Mathf.Lerp clamps t to 0..1, so a t past the end yields b; element i is read before
			/// it is written, so this instance may itself be a or b.
			/// </summary>
			public void SetState(SnapshotState a, SnapshotState b, float t)
			{
				for (int i = 0; i < normalizedWeights.Length; i++)
					normalizedWeights[i] = Mathf.Lerp(a.normalizedWeights[i], b.normalizedWeights[i], t);
			}

			public void SetState(SnapshotState value)
			{
				for (int i = 0; i < normalizedWeights.Length; i++)
					normalizedWeights[i] = value.normalizedWeights[i];
			}

			/// <summary>
			/// Builds a one-hot blend: 1 for every slot holding this snapshot and 0 elsewhere; when
			/// nothing matches it returns false and leaves every weight at zero.
			/// </summary>
			public bool SetState(AudioMixerSnapshot snapshot)
			{
				bool succeeded = false;

				for (int i = 0; i < normalizedWeights.Length; i++)
				{
					if (snapshots[i] == snapshot)
					{
						this.normalizedWeights[i] = 1f;
						succeeded = true;
					}
					else
					{
						this.normalizedWeights[i] = 0f;
					}
				}

				return succeeded;
			}

			/// <summary>
			/// Maps weights given in the caller's order onto this object's order via IndexOf,
			/// zeroing controlled snapshots the caller omits and ignoring extra ones; nothing is
			/// renormalized. Example: own {A,B,C}, given {C,A} with {0.3,0.7}, gives {0.7,0,0.3}.
			/// </summary>
			public bool SetState(AudioMixerSnapshot[] snapshots, float[] normalizedWeights)
			{
				bool succeeded = false;

				for (int i = 0; i < this.normalizedWeights.Length; i++)
				{
					int index = snapshots.IndexOf(this.snapshots[i]);

					if (index >= 0)
					{
						this.normalizedWeights[i] = normalizedWeights[index];
						succeeded = true;
					}
					else
					{
						this.normalizedWeights[i] = 0f;
					}
				}

				return succeeded;
			}

			/// <summary>
			/// Writes all bits first, then floats: each weight gets a flag for exactly 0 or 1, plus
			/// a bit saying which; the remaining weights follow as full floats after the bit writer
			/// is closed. Example: {1,0,0.25} writes bits 1,1,1,0,0, then the float 0.25.
			/// </summary>
			public void GetState(IWriter writer)
			{
				BooleanWriter bitWriter = new BooleanWriter(writer);

				for (int i = 0; i < normalizedWeights.Length; i++)
				{
					float value = normalizedWeights[i];

					this.booleanBuffer[i] = value == 0 || value == 1;
					bitWriter.Write(booleanBuffer[i]);

					if (booleanBuffer[i])
						bitWriter.Write((value > 0));
				}

				bitWriter.Close();

				for (int i = 0; i < normalizedWeights.Length; i++)
				{
					if (!this.booleanBuffer[i])
						writer.Write((normalizedWeights[i]));
				}
			}

			/// <summary>
			/// Mirrors the layout GetState writes, so the writer and reader must hold the same
			/// number of snapshots.
			/// </summary>
			public void SetState(IReader reader)
			{
				BooleanReader bitReader = new BooleanReader(reader);

				for (int i = 0; i < normalizedWeights.Length; i++)
				{
					this.booleanBuffer[i] = bitReader.Read();

					if (this.booleanBuffer[i])
						normalizedWeights[i] = bitReader.Read() ? 1 : 0;
				}

				for (int i = 0; i < normalizedWeights.Length; i++)
				{
					if (!this.booleanBuffer[i])
						normalizedWeights[i] = reader.ReadSingle();
				}
			}
		}

		private const string GET_ERROR_FORMAT = "Can not get parameter {0}";
		private const string SET_ERROR_FORMAT = "Can not set parameter {0}";

		/// <summary>
		/// DSP seconds between applying a restored blend instantly and starting the rest of the
		/// transition.
		/// </summary>
		private const double SET_TRANSITION_DELAY = 0.05;

		private AudioMixer audioMixer;
		private string[] exposedParameters;
		private float[] defaultExposedParameterValues;
		private float[] exposedValuesFloatBuffer;
		private bool[] exposedValuesBoolBuffer;
		private AudioMixerSnapshot[] snapshots;
		private SnapshotState originSnapshot;
		private SnapshotState destinationSnapshot;
		private SnapshotState snapshotBuffer;
		/// <summary>
		/// DSP time after which Update pushes destinationSnapshot to the mixer; null when nothing
		/// is pending.
		/// </summary>
		private double? delayedTransitionTime;
		private float delayedTransitionTimeToReach;
		private double transitionStartTime;
		private float transitionDuration;

		public double TransitionEndTime { get { return this.transitionStartTime + this.transitionDuration; } }

		public AudioMixer AudioMixer { get { return audioMixer; } }

		private bool IsInTransition { get { return AudioManager.FrameDspTime < TransitionEndTime; } }
		
		/// <summary>
		/// Position of the current frame DSP time between start and end; callers pass it to
		/// Mathf.Lerp, which clamps it to 0..1.
		/// </summary>
		private float TransitionT { get { return this.transitionStartTime.InverseLerp(this.TransitionEndTime, AudioManager.FrameDspTime); } }

		public ControlledAudioMixer(AudioMixerInfo audioMixerInfo) : this(audioMixerInfo.audioMixer,
																		  audioMixerInfo.snapshots,
																		  audioMixerInfo.defaultSnapshotIndex,
																		  audioMixerInfo.parameters)
		{
		}

		/// <summary>
		/// Origin and destination both start fully on snapshots[defaultSnapshotIndex], and nothing
		/// is pushed to the mixer; the mixer's exposed values at this moment become the defaults
		/// the serializer treats as unchanged.
		/// </summary>
		public ControlledAudioMixer(AudioMixer audioMixer, AudioMixerSnapshot[] snapshots, int defaultSnapshotIndex, string[] exposedParameters)
		{
			this.audioMixer = audioMixer;
			this.snapshots = snapshots;
			this.exposedParameters = exposedParameters;

			this.originSnapshot = new SnapshotState(snapshots);
			this.originSnapshot.SetState(snapshots[defaultSnapshotIndex]);
			this.destinationSnapshot = new SnapshotState(snapshots);
			this.destinationSnapshot.SetState(this.originSnapshot);
			this.snapshotBuffer = new SnapshotState(snapshots);
			this.delayedTransitionTime = null;
			this.transitionDuration = 0;
			this.transitionStartTime = 0;
			this.exposedValuesFloatBuffer = new float[exposedParameters.Length];
			this.exposedValuesBoolBuffer = new bool[exposedParameters.Length];
			this.defaultExposedParameterValues = GetExposedParameterValues();
		}

		/// <summary>
		/// A transition scheduled by ReadSnapshotState reaches the mixer only here, on the first
		/// call after the frame DSP time passes the scheduled time.
		/// </summary>
		public void Update()
		{
			if (this.delayedTransitionTime.HasValue && AudioManager.FrameDspTime > this.delayedTransitionTime.Value)
			{
				this.destinationSnapshot.ApplyState(this.audioMixer, this.delayedTransitionTimeToReach);
				this.delayedTransitionTime = null;
			}
		}

		/// <summary>
		/// A parameter that cannot be read is logged, and its slot keeps whatever GetFloat returned
		/// through out.
		/// </summary>
		private float[] GetExposedParameterValues()
		{
			float[] values = new float[exposedParameters.Length];

			for (int i = 0; i < exposedParameters.Length; i++)
			{
				float value;

				if (!this.GetFloat(exposedParameters[i], out value))
					Debug.LogErrorFormat(GET_ERROR_FORMAT, exposedParameters[i]);

				values[i] = value;
			}

			return values;
		}

		/// <summary>
		/// Checks only the list given at construction, not the mixer.
		/// </summary>
		public bool HasParameter(string parameter)
		{
			return this.exposedParameters.Contains(parameter);
		}

		public bool SetFloat(string parameter, float value)
		{
			return AudioMixer.SetFloat(parameter, value);
		}

		public bool GetFloat(string parameter, out float value)
		{
			return AudioMixer.GetFloat(parameter, out value);
		}

		private float TransitionTimeRemaining { get { return (float)(this.TransitionEndTime - AudioManager.FrameDspTime); } }

		/// <summary>
		/// When the snapshot is not controlled here, snapshotBuffer.SetState fails and nothing
		/// changes except the scratch buffer.
		/// </summary>
		public void TransitionTo(AudioMixerSnapshot snapshot, float timeToReach)
		{
			if (snapshot == null)
			{
				Debug.LogError("Snapshot may not be null");
				return;
			}

			timeToReach = timeToReach.ClampPositiveOrZero();

			if (this.snapshotBuffer.SetState(snapshot))
			{
				// Freezes the blend heard right now as the new origin, so an interrupted
				// transition continues from its current point instead of jumping back.
				this.originSnapshot.SetState(this.originSnapshot, this.destinationSnapshot, this.TransitionT);

				this.transitionStartTime = AudioManager.FrameDspTime;
				this.transitionDuration = timeToReach;

				// Swapping instead of copying turns the old destination into the next scratch
				// buffer, so no SnapshotState is allocated per transition.
				var snapshotLocal = this.destinationSnapshot;
				this.destinationSnapshot = this.snapshotBuffer;
				this.snapshotBuffer = snapshotLocal;

				this.destinationSnapshot.ApplyState(this.AudioMixer, this.transitionDuration);
				// An explicit transition cancels any restore still waiting in Update.
				this.delayedTransitionTime = null;
			}
		}

		/// <summary>
		/// Follows the same steps as the single-snapshot overload and does nothing when none of the
		/// given snapshots is controlled here.
		/// </summary>
		public void TransitionTo(AudioMixerSnapshot[] snapshots, float[] normalizedWeights, float timeToReach)
		{
			if (snapshots == null)
			{
				Debug.LogError("Snapshots may not be null");
				return;
			}

			if (normalizedWeights == null)
			{
				Debug.LogError("Weights may not be null");
				return;
			}

			timeToReach = timeToReach.ClampPositiveOrZero();

			if (this.snapshotBuffer.SetState(snapshots, normalizedWeights))
			{
				this.originSnapshot.SetState(this.originSnapshot, this.destinationSnapshot, this.TransitionT);

				this.transitionStartTime = AudioManager.FrameDspTime;
				this.transitionDuration = timeToReach;

				var snapshotLocal = this.destinationSnapshot;
				this.destinationSnapshot = this.snapshotBuffer;
				this.snapshotBuffer = snapshotLocal;

				this.destinationSnapshot.ApplyState(this.AudioMixer, this.transitionDuration);
				this.delayedTransitionTime = null;
			}
		}

		public bool IsInSnapshot(AudioMixerSnapshot snapshot)
		{
			// True only once this snapshot's current weight reaches 1; with origin 0, destination
			// 1 and the transition halfway, the weight is 0.5, so the result is false.
			return GetTransitionProgressTowards(snapshot) >= 1f;
		}

		public float GetTransitionProgressTowards(AudioMixerSnapshot snapshot)
		{
			// Snapshots not controlled here report 0.
			int index = snapshots.IndexOf(snapshot);

			if (index == -1)
				return 0f;

			return(Mathf.Lerp(originSnapshot[index], destinationSnapshot[index], this.TransitionT));
		}

		public void GetState(IWriter writer)
		{
			WriteExposedParameters(writer);
			WriteSnapshotState(writer);
		}

		/// <summary>
		/// Parameters still equal to their constructor-time value cost one set bit; only changed
		/// ones are written as floats after the bit block.
		/// </summary>
		private void WriteExposedParameters(IWriter writer)
		{
			BooleanWriter boolWriter = new BooleanWriter(writer);

			for (int i = 0; i < exposedParameters.Length; i++)
			{
				if (!this.GetFloat(exposedParameters[i], out this.exposedValuesFloatBuffer[i]))
					Debug.LogErrorFormat(GET_ERROR_FORMAT, exposedParameters[i]);

				this.exposedValuesBoolBuffer[i] = this.exposedValuesFloatBuffer[i] == this.defaultExposedParameterValues[i];

				boolWriter.Write(this.exposedValuesBoolBuffer[i]);
			}

			boolWriter.Close();

			for (int i = 0; i < exposedParameters.Length; i++)
			{
				if (!this.exposedValuesBoolBuffer[i])
					writer.Write(this.exposedValuesFloatBuffer[i]);
			}
		}

		private void WriteSnapshotState(IWriter writer)
		{
			BooleanWriter boolWriter = new BooleanWriter(writer);

			bool isInTransition = this.IsInTransition;

			boolWriter.Write(isInTransition);
			boolWriter.Close();

			if (isInTransition)
			{
				// Start time is stored as an offset from now, zero or negative, so the reader
				// rebuilds it on its own clock. Example: started at 10.0, now 10.3, duration 1
				// writes -0.3 and 1; a reader at 50.0 gets start 49.7 and end 50.7.
				writer.Write((this.transitionStartTime - AudioManager.FrameDspTime));
				writer.Write((this.transitionDuration));
				this.originSnapshot.GetState(writer);
			}

			// Origin is written only during a transition; otherwise destination alone describes
			// the mix.
			this.destinationSnapshot.GetState(writer);
		}

		public void SetState(IReader reader)
		{
			ReadExposedParameters(reader);
			ReadSnapshotState(reader);
		}

		private void ReadExposedParameters(IReader reader)
		{
			BooleanReader boolReader = new BooleanReader(reader);

			for (int i = 0; i < exposedParameters.Length; i++)
			{
				this.exposedValuesBoolBuffer[i] = boolReader.Read();

				if (this.exposedValuesBoolBuffer[i] && !this.SetFloat(exposedParameters[i], this.defaultExposedParameterValues[i]))
					Debug.LogErrorFormat(SET_ERROR_FORMAT, exposedParameters[i]);
			}

			for (int i = 0; i < exposedParameters.Length; i++)
			{
				// The flag is tested first, so ReadSingle runs only for parameters the writer
				// stored as floats, which keeps the stream aligned.
				if (!this.exposedValuesBoolBuffer[i] && !this.SetFloat(exposedParameters[i], reader.ReadSingle()))
					Debug.LogErrorFormat(SET_ERROR_FORMAT, exposedParameters[i]);
			}
		}

		private void ReadSnapshotState(IReader reader)
		{
			BooleanReader boolReader = new BooleanReader(reader);

			bool isInTransition = boolReader.Read();

			if (isInTransition)
			{
				this.transitionStartTime = reader.ReadDouble() + AudioManager.FrameDspTime;
				this.transitionDuration = reader.ReadSingle();
				this.originSnapshot.SetState(reader);
			}

			this.destinationSnapshot.SetState(reader);

			if (isInTransition)
			{
				//Set transition
				this.snapshotBuffer.SetState(this.originSnapshot, this.destinationSnapshot, TransitionT);
				// The blend at the restored progress is applied at once, and Update later starts
				// the rest. Example: with 0.7 s remaining, a 0.65 s transition to destination
				// begins 0.05 s from now.
				this.snapshotBuffer.ApplyState(this.audioMixer, 0);
				this.delayedTransitionTime = AudioManager.FrameDspTime + SET_TRANSITION_DELAY;
				this.delayedTransitionTimeToReach = (float)(this.TransitionTimeRemaining - SET_TRANSITION_DELAY);
			}
			else
			{
				//Set instant
				this.destinationSnapshot.ApplyState(this.audioMixer, 0);
			}
		}
	}
}
