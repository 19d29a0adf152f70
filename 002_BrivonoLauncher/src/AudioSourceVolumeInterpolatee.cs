/*
 * Maps an interpolation parameter T in 0..1 onto an AudioSource volume between 0 and MaxVolume,
 * starting playback when the volume rises above zero and stopping it when the volume reaches zero.
 */
using UnityEngine;

namespace Brivono.Launcher
{
    internal sealed class AudioSourceVolumeInterpolatee : MonoBehaviour, IInterpolatee
    {
        [Range(0, 1)]
        [SerializeField]
        private float _maxVolume;
        
        [SerializeField]
        private AudioSource _audioSource;
        
        private void Reset()
        {
            _audioSource = GetComponent<AudioSource>();
        }

        public float T
        {
            // Reading T inverts the mapping and clamps to 0..1: with MaxVolume 0.5 and volume
            // 0.25, T is 0.5.
            get => Mathf.InverseLerp(0, MaxVolume, _audioSource.volume);
            set
            {
                _audioSource.volume = Mathf.Lerp(0, MaxVolume, value);

                if (_audioSource.isPlaying == false && _audioSource.volume > 0)
                    _audioSource.Play();
                else if (_audioSource.isPlaying && _audioSource.volume <= 0)
                    _audioSource.Stop();
            }
        }

        public float MaxVolume
        {
            get => _maxVolume;
            set => _maxVolume = value;
        }
    }
}
