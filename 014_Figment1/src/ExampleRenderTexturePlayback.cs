/*
 * An empty MonoBehaviour with no fields or methods.
 */
using UnityEngine;

public sealed class ExampleRenderTexturePlayback : MonoBehaviour
{
}
