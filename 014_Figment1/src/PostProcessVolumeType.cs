using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

/// <summary>
/// Tags a post-processing volume as main global, front global or non-global.
/// </summary>
public class PostProcessVolumeType : MonoBehaviour
{
    public VolumeType volumeType;

    public enum VolumeType
    {
        MainGlobal, FrontGlobal, NonGlobal
    }
}
