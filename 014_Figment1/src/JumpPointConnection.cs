/*
 * Configures one outgoing jump from a JumpPoint. CreateJump finds a JumpTarget, or else a
 * JumpPoint, on the target transform. It resets that target and hands over its
 * OnPointReachedCallback as the jump's completion.
 */
using System;
using UnityEngine;

[Serializable]
public sealed class JumpPointConnection
{
    public Transform target;
    public float height = 2f;
    public float speed = 20f;
    /// <summary>
    /// Full width in degrees of the exit cone that JumpPoint.FindConnection accepts.
    /// </summary>
    public float angle = 30f;

    public Vector3 TargetPosition
    {
        get { return target.position; }
    }

    public Jump CreateJump(Vector3 origin)
    {
        IJumpTarget target = this.target.GetComponent<JumpTarget>();
        if (target == null)
            target = this.target.GetComponent<JumpPoint>();
        if (target != null) {
            target.ResetJump();
            // Speed is divided by straight-line distance: 20 over a 10-unit jump gives 2.
            return new Jump(origin, this.target.position, height, speed / Vector3.Distance(origin, this.target.position), target.OnPointReachedCallback);
        }

        return new Jump(origin, this.target.position, height, speed / Vector3.Distance(origin, this.target.position));
    }
}
