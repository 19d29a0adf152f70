using UnityEngine;

/// <summary>
/// A component designed to set a shader tag on an object in Start rather than use a material manually.
/// It is for objects that would otherwise set the tag needlessly, and need to have a unique tag on a per-object basis.
/// </summary>
public sealed class SetShaderTag : MonoBehaviour
{
    public string tagName;
    public string tagValue;

    void Start()
    {
        // Accessing .material creates a per-object material instance, which lets each object keep
        // a unique tag.
        GetComponent<Renderer>().material.SetOverrideTag(tagName, tagValue);
    }
}
