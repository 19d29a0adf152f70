/*
 * A PushSphere whose activation also starts its ambience audio at a random offset, or stops it,
 * and switches its particle pingables on or off to match.
 */
using UnityEngine;
using UnityEngine.Serialization;

public sealed class Despair : PushSphere
{
	[FormerlySerializedAs("mainSource")]
	public ControlledAudioSource ambienceAudio;
	public ParticleSystemPingable[] particles;

	protected override bool Triggered
	{
		get { return base.Triggered; }
		// Only the field is written, so unlike the base setter the component's enabled flag is
		// never changed here.
		set { triggered = value; }
	}

	public override bool Active
	{
		get => base.Active;
		set
		{
			base.Active = value;
			SetGeometryScale();
			if (ambienceAudio != null)
			{
				if (value)
				{
					ambienceAudio.Play();
					ambienceAudio.SampleTime = Random.Range(0f, ambienceAudio.ClipLength);
				}
				else
				{
					ambienceAudio.Stop();
				}
			}

			foreach (ParticleSystemPingable particle in particles)
			{
				particle.SetParticleSystemActive(value, particle.forceTurnOn, particle.forceTurnOff);
			}
		}
	}
}
