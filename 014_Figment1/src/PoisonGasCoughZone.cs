/*
 * On every physics step in which the player stays inside this trigger, the player coughs.
 */
using UnityEngine;
public sealed class PoisonGasCoughZone : MonoBehaviour
{
    private void OnTriggerStay(Collider other)
    {
        if (PlayerManager.IsPlayer(other))
        {
            PlayerManager.Health.Cough();
        }
    }
}
