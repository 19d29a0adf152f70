/*
 * On an animation event whose float parameter is at least 0.5, starts one of four slash effects,
 * picked by the int parameter 1 to 4. It then moves that slash's transform to this object's
 * position and rotation; any other int does nothing.
 */
using UnityEngine;

///Starts the slash effect chosen by an animation event and places it at this transform.
public class PlayerWeaponTrail : MonoBehaviour {

	public Transform slash01Transform;
	public Transform slash02Transform;
	public Transform slash03Transform;
	public Transform slash04Transform;

	public SlashEffect slash01;
	public SlashEffect slash02;
	public SlashEffect slash03;
	public SlashEffect slash04;

	void Awake() {
		// Unparenting lets each slash stay where it was placed instead of following the weapon
		// afterwards.
		slash01Transform.parent = null;
		slash02Transform.parent = null;
		slash03Transform.parent = null;
		slash04Transform.parent = null;
	}

	void WeaponTrailAnimationHandler(AnimationEvent animEvent) {
		if(animEvent.floatParameter < 0.5f) return;
		if(animEvent.intParameter == 1) {
			slash01.StartEffect();
			slash01Transform.position = this.transform.position;
			slash01Transform.rotation = this.transform.rotation;
		}
		if(animEvent.intParameter == 2) {
			slash02.StartEffect();
			slash02Transform.position = this.transform.position;
			slash02Transform.rotation = this.transform.rotation;
		}
		if(animEvent.intParameter == 3) {
			slash03.StartEffect();
			slash03Transform.position = this.transform.position;
			slash03Transform.rotation = this.transform.rotation;
		}
		if(animEvent.intParameter == 4) {
			slash04.StartEffect();
			slash04Transform.position = this.transform.position;
			slash04Transform.rotation = this.transform.rotation;
		}
	}

}
