using UnityEngine;

/// <summary>
/// Runs in the editor too, so the scene view camera can be given a depth texture.
/// </summary>
[ExecuteInEditMode]
public sealed class TurnOnDepthBuffer : MonoBehaviour
{
    public Camera _sceneCamera;
    public bool flagSet = false;

    // Use this for initialization
    void Start()
    {
        GetComponent<Camera>().depthTextureMode = DepthTextureMode.Depth;
    }
    
    // Update is called once per frame
    void Update()
    {
        // If no camera is referenced yet, and one is rendering that is called the
        // scene preview camera, then store that and turn on the depth texture mode
        if (_sceneCamera == null && Camera.current != null && Camera.current.name == "SceneCamera" && !flagSet)
        {
            _sceneCamera = Camera.current;
            _sceneCamera.depthTextureMode = DepthTextureMode.Depth;
        }
    }
}
