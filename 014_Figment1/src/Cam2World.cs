using UnityEngine;

// This script, just simply send the camera to world matrix to the shader(s)
// it is usefull to create wind disturbance in nature and other things, in which you need
// to know the world position of a point near by ... 
public sealed class Cam2World : MonoBehaviour
{
    [Tooltip("The camera from which to copy the camera to world matrix")]
	public new Camera camera;

    [Tooltip("The name of the shader variable in which to store the camera to world matrix")]
    public string matrixName = "_Camera2World";

    int matrixId;

    void Awake()
    {
        // The ID is resolved once in Awake, so later changes to matrixName have no effect.
        matrixId = Shader.PropertyToID(matrixName);
    }

	void Start () {
        if (camera == null)
            camera = GetComponent<Camera>();
	}

    void Reset ()
    {
        camera = GetComponent<Camera>();
    }

	/// <summary>
	/// Sent before culling each frame, so shaders in this camera's render get the matrix for the
	/// current frame.
	/// </summary>
	void OnPreCull () {
		if (camera != null) {
			Shader.SetGlobalMatrix(matrixId, camera.cameraToWorldMatrix);
		}
	}
}
