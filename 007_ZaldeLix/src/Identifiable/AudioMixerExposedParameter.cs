using System;
using System.Text;
using UnityEngine;
using UnityEngine.Audio;
using ZaldeLix.Utility;
using ZaldeLix.LegacyManagers;

namespace ZaldeLix.Identifiable
{
	[Serializable]
	public class AudioMixerExposedParameter : IErrorCheck
	{
		public AudioMixer audioMixer;
		public string parameterName;

		// Not too convenient, but then again getting the value for a non existing exposed parameter generates an error
		// The main benefit of this method is that ErrorCheck can be used to confirm that the parameter is valid
		public float Value
		{
			get
			{
				// Called before each get and set so the audio manager is set up before the mixer
				// is touched.
				AudioManager.EnsureExistence();
				float f;
				if (audioMixer.GetFloat(parameterName, out f))
				{
					return f;
				}
				else
				{
					Debug.LogErrorFormat("Could not get parameter '{0}' as it does not exist on the audio mixer.", parameterName.Safe());
					// NaN is returned when the parameter does not exist, so callers must check for
					// it.
					return float.NaN;
				}
			}
			set
			{
				AudioManager.EnsureExistence();
				if (!audioMixer.SetFloat(parameterName, value))
				{
					Debug.LogErrorFormat("Could not set parameter '{0}' as it does not exist on the audio mixer.", parameterName.Safe());
				}
			}
		}

		public StringBuilder ErrorCheck(StringBuilder builder)
		{
			builder = builder.AddToBuilderNotNull(audioMixer, "Audio Mixer");
			builder = builder.AddToBuilderNotNullOrEmpty(parameterName, "Parameter Name");
			float v;
			// The existence test runs only when mixer and name pass the earlier checks, so it
			// never reads a null mixer.
			if (audioMixer != null && !parameterName.IsNullOrWhiteSpace() && !audioMixer.GetFloat(parameterName, out v))
			{
				builder = builder.AddToBuilderFormat("Parameter '{0}' is not valid for the audio mixer", parameterName);
			}
			return builder;
		}
	}
}
