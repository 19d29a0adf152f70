/*
 * Each frame, enables this object's collider only while the player's fight attackEnabled flag is
 * false.
 */
using UnityEngine;

public sealed class PlayerAttackDependableCollider : MonoBehaviour
{
    private Collider col;
    
    void Start ()
    {
        col = GetComponent<Collider> ();	
	}
	
	void Update ()
    {
        col.enabled = !PlayerManager.Fight.attackEnabled;
	}
}
