/*
 * At Start only, sets the global shader vector _CamDir to the normalized direction toward
 * directionPointer.
 */
using UnityEngine;

public sealed class CamDir : MonoBehaviour
{

	void Start () {
		if (directionPointer) {
	        Shader.SetGlobalVector("_CamDir", Vector3.Normalize(directionPointer.position - transform.position));
	    }
	}
	
	void Update () {
	}
	
	public Transform directionPointer;
}
