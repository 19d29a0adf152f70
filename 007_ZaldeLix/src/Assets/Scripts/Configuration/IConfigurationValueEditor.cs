using UnityEngine;

namespace Assets.Scripts.Configuration
{
    /// <summary>
    /// An interface designed to help support editing of a UnityConfiguration backend in
    /// the UnityConfigurationSettings manager script
    /// </summary>
    public interface IConfigurationValueEditor
    {
        /// <summary>
        /// Draws the editor fields
        /// </summary>
        void DrawEditField(Rect position);

        /// <summary>
        /// Returns whether the edited backend's storage is missing.
        /// </summary>
        bool IsStorageNull();
    }
}
