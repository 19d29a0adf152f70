using UnityEngine;

/// <summary>
/// An attribute that determines that a serialized field must not be an object from the scene and thus result in null
/// if it is
/// </summary>
public class DisallowSceneObjectAttribute : PropertyAttribute 
{
    /// <summary>
    /// This marker attribute carries no data. Any handling is left to whatever reads the attribute.
    /// </summary>
    public DisallowSceneObjectAttribute() : base()
    {
    }
}
