/*
 * Makes the camera render a depth texture and passes every rendered frame through `mat` via
 * `Graphics.Blit`, also in the editor.
 */
using UnityEngine;

[ExecuteInEditMode]
public sealed class PostProcessDepthGrayscale : MonoBehaviour
{
    public Material mat;

    void Start()
	{
        GetComponent<Camera>().depthTextureMode = DepthTextureMode.Depth;
	}
	

     void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        Graphics.Blit(source, destination, mat);
    }
}
