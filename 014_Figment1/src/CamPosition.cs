/*
 * Puts the main camera at a fixed local offset once. Each physics step after that, it eases this
 * object toward the player plus the offset.
 */
using UnityEngine;

public sealed class CamPosition : MonoBehaviour
{
	public GameObject player;
	public Vector3 offset;
	private Vector3 savedCamPos = new Vector3(-41.683f, 31.344f, 41.683f);
	
	void Start () {
		if (player == null) {
			player = GameObject.FindWithTag("Player");
		}
		
		CameraManager.Camera.transform.localPosition = savedCamPos;
	}
	
	
	void FixedUpdate()
	{
		// Easing speed grows with squared distance, capped at 8; 2 units away gives rate 4.
		float dist = Mathf.Clamp((this.transform.position - player.transform.position).sqrMagnitude, 0.0f, 8.0f);
		
		transform.position = Vector3.Lerp(transform.position, player.transform.position + offset, Time.deltaTime * dist);
	}
}
