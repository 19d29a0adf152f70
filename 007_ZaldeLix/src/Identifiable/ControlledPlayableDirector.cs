using System;
using System.Text;
using ZaldeLix.State;
using ZaldeLix.Utility;
using UnityEngine;
using UnityEngine.Playables;
using UInt16 = System.UInt16;
using UInt32 = System.UInt32;


namespace ZaldeLix.Identifiable {
	/// <summary>
	/// A ControlledPlayableDirector is basically a wrapper for a PlayableDirector but with StateBehaviour capablities like
	/// serialization and invokable methods
	/// </summary>
    [RequireComponent(typeof(PlayableDirector))]
	public class ControlledPlayableDirector : StateBehaviour,  IControlledPlayableDirector {
		/// <summary>
		/// This field is serialized privately. Reset fills it only when it is empty, and
		/// SetControlledObject can replace it or set it to null.
		/// </summary>
		[SerializeField]
		private PlayableDirector playableDirector;

		/// <summary>
		/// Gets the duration of the playable director, in seconds.
		/// </summary>
		[InvokableVariable(VariableAccess.Read, "Duration", "The duration of the referenced playable")]
		public double Duration {
			get {
				return playableDirector.duration;
			}
		}

		/// <summary>
		/// Gets and sets the option to determine what the playable does when it reaches the end of the timeline.
		/// </summary>
		[InvokableVariable(VariableAccess.ReadWrite, "Extrapolationmode", "Determines what the playable does when it reaches the end of the timeline")]
		public DirectorWrapMode WrapMode {
			get {
				return playableDirector.extrapolationMode;
			}
			set {
				playableDirector.extrapolationMode = value;
			}
		}

		/// <summary>
		/// Gets and sets the playable asset that the playable director currently references.
		/// </summary>
		public PlayableAsset PlayableAsset {
			get {
				return playableDirector.playableAsset;
			}
			set {
				playableDirector.playableAsset = value;
			}
		}

		/// <summary>
		/// Gets the current state of the playable director.
		/// </summary>
		[InvokableVariable(VariableAccess.Read, "State", "The current state (Playing, paused, etc.) of the playable")]
		public UnityEngine.Playables.PlayState State {
			get {
				return playableDirector.state;
			}
		}

		/// <summary>
		/// Gets and sets the current time of the playable director.
		/// </summary>
		[InvokableVariable(VariableAccess.ReadWrite, "Time", "The current time of the playable")]
		public double Time {
			get {
				return playableDirector.time;
			}
			set {
				playableDirector.time = value;
			}
		}

		/// <summary>
		/// Gets and sets the update mode of the playable director.
		/// May link to DirectorUpdateMode, such as DSP (audio), unscaled time, or gameTime (scaled)
		/// </summary>
		[InvokableVariable(VariableAccess.ReadWrite, "UpdateMode", "The current update mode (Scaled time, unscaled time, etc.)")]
		public DirectorUpdateMode UpdateMethod {
			get {
				return playableDirector.timeUpdateMode;
			}
			set {
				playableDirector.timeUpdateMode = value;
			}
		}

		public object ControlledObject {
			get {
				return playableDirector;
			}
			set {
				SetControlledObject(value);
			}
		}

		/// <summary>
		/// Reset runs when the component is added or reset in the editor. It leaves an already
		/// assigned director unchanged.
		/// </summary>
		private void Reset() {
			if (playableDirector == null) {
				playableDirector = GetComponent<PlayableDirector>();
			}
		}

		/// <summary>
		/// Plays the playable director.
		/// </summary>
        [InvokableMethod("Play")]
		public void Play() {
			playableDirector.Play();
		}

		/// <summary>
		/// Pauses the playable director.
		/// </summary>
        [InvokableMethod("Pause")]
		public void Pause() {
			playableDirector.Pause();
		}

		/// <summary>
		/// Resumes the playable director if it is paused.
		/// </summary>
        [InvokableMethod("Resume")]
		public void Resume() {
			playableDirector.Resume();
		}

		/// <summary>
		/// Stops the playable director, resetting the time to 0.
		/// </summary>
		[InvokableMethod("Stop")]
		public void Stop() {
			playableDirector.Stop();
		}

		/// <summary>
		/// Sets the object this controller controls.
		/// </summary>
		/// <returns><c>true</c>, if the object could be set, <c>false</c> otherwise.</returns>
		/// <param name="obj">Controlled object.</param>
        public bool SetControlledObject(object obj) {
            if (obj == null) {
                playableDirector = null;
                return true;
            }
            PlayableDirector newDirector = obj as PlayableDirector;
            if (newDirector != null) {
                playableDirector = newDirector;
                return true;
            }
            return false;
        }

		/// <summary>
		/// Gets the state of the playable director, including its wrapmode, current time, and updatemode to the written data source passed in.
		/// </summary>
		/// <param name="writer">The data source to save the playable director state to.</param>
		public override void GetState(IWriter writer) {
			// The field order is wrap mode byte, time double, update mode byte. SetState reads
			// them back in the same order, so both must change together.
			writer.Write((byte)playableDirector.extrapolationMode);
			// Only the time and modes are saved. The play state and the playable asset are not, so
			// after loading the director stays in whatever state it was already in.
			writer.Write(playableDirector.time);
			writer.Write((byte)playableDirector.timeUpdateMode);
		}

		/// <summary>
		/// Sets the state of the playable director, including its wrapmode, current time, and updatemode with the read data source passed in.
		/// </summary>
		/// <param name="reader">The data source to load the playable director state from.</param>
		public override void SetState(IReader reader) {
			playableDirector.extrapolationMode = (DirectorWrapMode)reader.ReadByte();
			playableDirector.time = reader.ReadDouble();
			playableDirector.timeUpdateMode = (DirectorUpdateMode)reader.ReadByte();
		}

		/// <summary>
		/// Determines if there is an error with this controlled playable director (and the playable director),
		/// and outputs the result to the StringBuilder passed in
		/// </summary>
		/// <param name="builder">A StringBuilder to output the result to</param>
		/// <returns>A StringBuilder containing the errors met while error checking this controlled playable director</returns>
		public override StringBuilder ErrorCheck(StringBuilder builder) {
			builder = builder.AddToBuilderNotNull(playableDirector);
			if (playableDirector != null) {
				// The asset is checked only when a director exists, which avoids a second error on
				// top of the missing director.
				builder = builder.AddToBuilderNotNull(playableDirector.playableAsset);
			}
			return builder;
		}
	}
}
