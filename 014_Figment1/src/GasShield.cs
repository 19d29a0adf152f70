/*
 * A pooled shield effect that follows a target transform every frame. SetPlaying drives the
 * animator's bool, and entering the FadedIn or FadedOut state starts or stops the attached
 * particle systems. The direction last passed to SetPlaying sets where the particles start.
 * Allocate and Free both stop playback and particles.
 */
using UnityEngine;
using ZaldeLix.Utility;

public sealed class GasShield : MonoBehaviour, IPoolable
{
    public Transform target;
    public Animator animator;
    public ParticleSystemWind[] particleSystems;
    public string activeAnimatorParameter= "Active";

    private int animatorDefaultState;
    private int activeValue;
    private Transform cachedTransform;
    private Vector3 lastForward;

    private void Awake()
    {
        activeValue = Animator.StringToHash(activeAnimatorParameter);
        cachedTransform = GetComponent<Transform>();
        // Records the animator's state at Awake so Activate can restart the animation from it
        // later.
        animatorDefaultState = animator.GetCurrentAnimatorStateInfo(0).fullPathHash;
        animator.AddStateEnterListener("FadedIn", FadedInHandler);
        animator.AddStateEnterListener("FadedOut", FadedOutHandler);
        Activate();
    }

    private void FadedInHandler()
    {
        SetParticleSystemsPlaying(true);
    }

    private void FadedOutHandler()
    {
        SetParticleSystemsPlaying(false);
    }

    private void Update()
    {
        UpdatePosition();
    }

    private void UpdatePosition()
    {
        if(target != null)
        {
            cachedTransform.position = target.position;
        }
    }

    public void Activate()
    {
        animator.Play(animatorDefaultState);
    }

    public void SetPlaying(Vector3 forward, bool playing)
    {
        // The direction is stored before the animator bool changes. The state-enter handlers that
        // run afterwards then emit from the new direction.
        lastForward = forward;
        animator.SetBool(activeValue, playing);
    }

    public void Allocate()
    {
        DoReset();
    }

    public void Free()
    {
        DoReset();
    }

    private void DoReset()
    {
        animator.StopPlayback();
        SetParticleSystemsPlaying(false);
    }

    private void SetParticleSystemsPlaying(bool play)
    {
        for (int i = 0; i < particleSystems.Length; i++)
        {
            if (play)
            {
                // Particles start at the shield's position moved back along lastForward, whether
                // they are turned on or off.
                particleSystems[i].SetParticlesActive(true, cachedTransform.position - lastForward);
            }
            else
            {
                particleSystems[i].SetParticlesActive(false, cachedTransform.position - lastForward);
            }
        }
    }   
}
