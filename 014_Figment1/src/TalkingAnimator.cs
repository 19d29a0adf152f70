/*
 * Reports whether any registered audio source is still playing. Sources go into eight fixed slots,
 * and each Update empties slots whose source has stopped before setting isTalking.
 */
using UnityEngine;

public class TalkingAnimator : MonoBehaviour 
{
	public bool isTalking;

	private ControlledAudioSource[] playingAudioSources = new ControlledAudioSource[8];

	protected virtual void Update() 
	{
		var _isTalking = false;

		for(var i = 0; i < playingAudioSources.Length; i++)
		{
			if(playingAudioSources[i] != null)
			{
				if(playingAudioSources[i].IsPlaying)
				{
					_isTalking = true;
				}
				else
				{
					// Freeing the slot on stop makes room for RegisterPlaying; a source that has
					// not started yet is dropped on the next Update.
					playingAudioSources[i] = null;
				}
			}
		}

		isTalking = _isTalking;
	}

	/// <summary>
	/// Takes the first empty slot; when all eight are occupied, the source is not tracked.
	/// </summary>
	public void RegisterPlaying(ControlledAudioSource source)
	{
		for(var i = 0; i < playingAudioSources.Length; i++)
		{
			if(playingAudioSources[i] == null)
			{
				playingAudioSources[i] = source;
				return;
			}
		}
	}
}
