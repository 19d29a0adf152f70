/*
 * Spins its object every frame and advances the game phase after one second or on any key press.
 */
using UnityEngine;
using System.Collections;

public sealed class SimpleRotate : MonoBehaviour
{
    private IEnumerator Start()
    {
        yield return new WaitForSeconds(1);
        GameManager.GoNextPhase();
    }

    void Update()
    {
        transform.Rotate(new Vector3(1, 2, 3));
        if (Input.anyKeyDown)
        {
            GameManager.GoNextPhase();
        }
    }
}
