/*
 * Every frame, in edit mode as well, publishes this object's position as a global shader vector,
 * with lightRadius in w. The name is built from lightNumber, e.g. "_DarkLightPos1".
 */
using UnityEngine;

[ExecuteInEditMode]
public sealed class LightPos2Shader : MonoBehaviour
{
    public int lightNumber = 1;
    public float lightRadius = 1f;
	
	void Start ()
    {
		
	}

    void Update()
    {
        Shader.SetGlobalVector("_DarkLightPos" + lightNumber.ToString(), new Vector4(transform.position.x, transform.position.y, transform.position.z, lightRadius));
    }
}
