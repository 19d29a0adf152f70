/*
 * Loads an icon by its serialized key when the object starts and shows it in the RawImage with a
 * matching aspect ratio. The image is hidden while loading and stays hidden if no content arrives;
 * an empty key leaves it untouched.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

namespace Brivono.Launcher
{
    [RequireComponent(typeof(RawImage), typeof(AspectRatioFitter))]
    internal sealed class RemoteImage : MonoBehaviour
    {
        [SerializeField]
        private string _key;

        [SerializeField]
        private RawImage _image;

        [SerializeField]
        private AspectRatioFitter _aspectRatioFitter;

        /// <summary>
        /// In the editor, this fills both references from the same object.
        /// </summary>
        void Reset()
        {
            _image = GetComponent<RawImage>();
            _aspectRatioFitter = GetComponent<AspectRatioFitter>();
        }

        async Task Start()
        {
            if (string.IsNullOrEmpty(_key))
                return;

            _image.enabled = false;
            var icon = await IconUtility.GetIcon(_key);
            if (icon != null && icon.HasContent)
            {
                _image.enabled = true;
                _image.texture = icon.Texture;
                _aspectRatioFitter.aspectRatio = Utils.GetAspectRatio(icon.Texture);
            }
        }
    }
}
