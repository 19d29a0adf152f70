/*
 * Moves the player along a caller-supplied path over time. Slide checks that the player can slide,
 * sets the freeze parameter, stores the evaluator, speed and callback, resets progress and adds
 * the Sliding state. While that state holds, each FixedUpdate advances progress, places the player
 * at the evaluated point and turns them toward the horizontal step. At the end it clears the
 * freeze, removes the state and fires the callback.
 */
using System;
using UnityEngine;

public sealed class PlayerSlide : MonoBehaviour
{
    private Func<float, Vector3> positionEvaluator;
    private float moveSpeed;
    private Action callback;
    /// <summary>
    /// Normalized progress along the path, from 0 at the start to 1 at the end.
    /// </summary>
    private float t;

    public float rotationSpeed = 1000;

    public void Slide(Func<float, Vector3> positionEvaluator, float speed, Action callback = null)
    {
        if (!PlayerManager.CanSlide)
        {
            Debug.LogWarning("Player cannot slide in current state.");
            return;
        }

        PlayerManager.Parameters.SetBool(PlayerManager.PARAM_FREEZE, true);

        this.positionEvaluator = positionEvaluator;
        this.moveSpeed = speed;
        this.callback = callback;
        t = 0f;
        PlayerManager.AddState(PlayerState.Sliding);
    }

    private void FixedUpdate()
    {
        if (!PlayerManager.InState(PlayerState.Sliding))
        {
            return;
        }

        UpdateT();
        UpdatePlayer();

        if (t >= 1)
        {
            PlayerManager.Parameters.SetBool(PlayerManager.PARAM_FREEZE, false);
            PlayerManager.RemoveState(PlayerState.Sliding);
            InvokeCallback();
        }
    }

    private void UpdateT()
    {
        // Speed is in path fractions per second, so a moveSpeed of 0.5 reaches t = 1 after 2
        // seconds; MoveTowards never passes 1.
        t = Mathf.MoveTowards(t, 1, moveSpeed * Time.deltaTime);
    }

    private void UpdatePlayer()
    {
        Vector2 delta = PlayerManager.Position.xz();
        PlayerManager.Position = positionEvaluator(t);
        delta = PlayerManager.Position.xz() - delta;
        PlayerManager.Rotation = Quaternion.RotateTowards(PlayerManager.Rotation, Quaternion.LookRotation(new Vector3(delta.x, 0, delta.y)), rotationSpeed * Time.deltaTime);
    }

    private void InvokeCallback()
    {
        if (callback != null)
        {
            // The callback is cleared before it is invoked, so it runs only once, even if it
            // starts another slide.
            Action pending = callback;
            callback = null;
            pending();
        }
    }
}
