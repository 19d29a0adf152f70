/*
 * Each frame places each bone on one target and aims it at the other, so the two bones span
 * between target01 and target02. The camera's forward direction serves as the up hint.
 */
using UnityEngine;

public sealed class HoloRay : MonoBehaviour {
    public Transform target01;
    public Transform target02;
    public Transform bone01;
    public Transform bone02;

    // Use this for initialization
    void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
        LookAtTargets();
	}

    private void LookAtTargets() {
        bone01.position = target02.position;
        bone02.position = target01.position;
        bone01.LookAt(target01, CameraManager.Camera.transform.forward);
        bone02.LookAt(target02, CameraManager.Camera.transform.forward);
    }
}
