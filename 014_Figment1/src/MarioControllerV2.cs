using UnityEngine;

/// <summary>
/// Turns the character toward camera-relative input and drives the animator; it does no translation
/// itself.
/// </summary>
public sealed class MarioControllerV2 : MonoBehaviour 
{
	public float stationaryTurnSpeed = 180;
	public float movingTurnSpeed = 360;

    private Transform cam;                  // storage for camera transform
    private Vector3 camForward;             // camera's forward-pointing direction on the horizontal plane
    private Vector3 move;                   // direction that the character is being asked to move in
    private float turnAmount;               // amount of turning around the y axis
    private float forwardAmount;            // the amount of forward movement to be applied
    private Animator animator;              // reference to the animator

    void Start()
    {
        cam = Camera.main.transform;
        animator = transform.GetComponent<Animator>();
    }

    void FixedUpdate()
    {
        CalculateInput();
        ApplyExtraTurnRotation();
        UpdateAnimator();
    }

    void CalculateInput()
    {
        var h = Input.GetAxis("Horizontal");
        var v = Input.GetAxis("Vertical");

        // Flattening removes camera pitch so looking down does not shorten forward movement.
        camForward = Vector3.Scale(cam.forward, new Vector3(1, 0, 1)).normalized;
        move = v * camForward + h * cam.right;
        // Caps diagonal input, e.g. h=1, v=1 gives length about 1.41, which is cut to 1.
        if (move.magnitude > 1) move.Normalize();

        var localMove = transform.InverseTransformDirection(move);       // translate the move vector from a world-relative direction, into the modelâ€™s own local coordinates.
        // Angle in radians from local forward, from -pi to pi; 0 means straight ahead.
        turnAmount = Mathf.Atan2(localMove.x, localMove.z);              // calculating turnAmount and forwardAmount from the move vector.
        forwardAmount = localMove.z;
    }

    void ApplyExtraTurnRotation()
    {
        // forwardAmount can be negative, and Lerp clamps it to 0, so moving backwards turns at the
        // stationary speed.
        float turnSpeed = Mathf.Lerp(stationaryTurnSpeed, movingTurnSpeed, forwardAmount);
        transform.Rotate(0, turnAmount * turnSpeed * Time.deltaTime, 0);
    }

    void UpdateAnimator()
    {
        // 0.1 is the damping time, so the parameters ease toward their targets instead of jumping.
        animator.SetFloat("Speed", forwardAmount, 0.1f, Time.deltaTime);
        animator.SetFloat("Direction", turnAmount, 0.1f, Time.deltaTime);
    }
}
