/*
 * Fades the trail's tint alpha with the animator's LocomotionSpeed, reaching full alpha at 2.1 and
 * keeping the RGB read once in Start.
 */
using UnityEngine;

///Animate piper wingtrails depending on amount of movement.
public sealed class PiperWingTrails : MonoBehaviour {

	public Animator animator;

	TrailRenderer trail;
	Material material;
	Color col;

	void Start() {
		trail = transform.GetComponent<TrailRenderer>();
		material = trail.material;
		col = material.GetColor("_TintColor");	
	}

	void Update () {		
		material.SetColor("_TintColor", new Color(col.r, col.g, col.b, animator.GetFloat("LocomotionSpeed") / 2.1f));
	}

}
