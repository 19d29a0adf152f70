using ZaldeLix;
using ZaldeLix.Identifiable;

using UnityEngine;
using UnityEngine.AI;

public sealed class SpiderAnimatorMovement : MonoBehaviour
{
    private const float ANIMATOR_MAX_SPEED = 2.1f;

    public ControlledAnimator animator;
    public NavMeshAgent agent;
    public float velocityToAnimationFactor = 1f;

    private AnimatorParameterWrapper<SpiderAnimatorParameter> animationParameter;

    private void Start() {
        animator.OnAnimatorMove += HandleAnimatorMove;
        animationParameter = new AnimatorParameterWrapper<SpiderAnimatorParameter>(animator);
    }

    private void HandleAnimatorMove(GameObject obj) {
        // Agent velocity is taken into local space so X is strafe and Y (from world Z) is forward
        // for the blend tree.
        Vector2 velocity = transform.InverseTransformDirection(agent.velocity).xz() * velocityToAnimationFactor;
        float speed = velocity.magnitude;
        // Above this speed the walk cycle is sped up instead of the blend values growing, so
        // MoveRight/MoveForward stay within a radius of ANIMATOR_MAX_SPEED.
        if (speed > ANIMATOR_MAX_SPEED) {
            float animationSpeed = speed / ANIMATOR_MAX_SPEED;
            // Example: speed 4.2 gives animationSpeed 2, so MoveFactor is 2 and velocity (4.2, 0) is
            // scaled to (2.1, 0).
            float normalizedAnimationSpeed = 1f / animationSpeed;
            animationParameter.SetFloat(SpiderAnimatorParameter.MoveFactor, speed / ANIMATOR_MAX_SPEED);
            animationParameter.SetFloat(SpiderAnimatorParameter.MoveRight, velocity.x * normalizedAnimationSpeed);
            animationParameter.SetFloat(SpiderAnimatorParameter.MoveForward, velocity.y * normalizedAnimationSpeed);
        } else {
            animationParameter.SetFloat(SpiderAnimatorParameter.MoveFactor, 1f);
            animationParameter.SetFloat(SpiderAnimatorParameter.MoveRight, velocity.x);
            animationParameter.SetFloat(SpiderAnimatorParameter.MoveForward, velocity.y);
        }
    }
}
