/*
 * Applies the animator's root motion to a controlled model transform. On each animator move
 * callback, the rotation delta is multiplied onto the model's rotation and the position delta is
 * added to its position. ResetPosition zeroes the local pose, and saved state is the model's own.
 */
using UnityEngine;

using ZaldeLix.Identifiable;
using ZaldeLix.State;
using ZaldeLix.Utility;

public sealed class CreepMovement : ErrorLessStateBehaviour
{
	/* Protected */

	protected override void Start()
	{
		base.Start();

		animator.OnAnimatorMove += HandleAnimatorMove;
	}

	/* Private */

	private void HandleAnimatorMove(GameObject animatedObject)
	{
		model.Rotation = animator.DeltaRotation * model.Rotation;
		model.Position = animator.DeltaPosition + model.Position;
	}

	/* Public */

	public ControlledAnimator animator;
	public ControlledTransform model;

	public void ResetPosition()
	{
		model.LocalPosition = Vector3Utility.zero;
		model.LocalRotation = QuaternionUtility.identity;
	}

	public override void SetState(IReader reader)
	{
		model.SetState(reader);
	}

	public override void GetState(IWriter writer)
	{
		model.GetState(writer);
	}
}
