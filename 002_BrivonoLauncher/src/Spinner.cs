/*
 * Rotates a graphic continuously in unscaled time and moves its alpha toward 1 or 0 at _fadeSpeed
 * per second.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Brivono.Launcher
{
    class Spinner : MonoBehaviour
    {
        [SerializeField]
        Graphic _image;
        [SerializeField]
        float _speed;
        [SerializeField]
        Vector3 _axis = Vector3.forward;
        [SerializeField]
        float _fadeSpeed = 5.0f;

        float _targetT = 0;

        private void Update()
        {
            _image.transform.Rotate(_axis * (_speed * Time.unscaledDeltaTime));
            _image.color = new Color(1, 1, 1, Mathf.MoveTowards(_image.color.a, _targetT, Time.unscaledDeltaTime * _fadeSpeed));
        }

        public void SetActive(bool active)
        {
            _targetT = active ? 1 : 0;
            // On activation alpha is reset to 1 - 1 = 0, so the spinner fades in from transparent;
            // deactivation fades from the current alpha.
            if(active)
                _image.color = new Color(1, 1, 1, 1 - _targetT);
        }


    }

}
