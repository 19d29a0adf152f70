/*
 * Attaches one pooled trail to each trail parent when the animator enters SpinAttack. On exit, the
 * trails are detached, fade out over trailFadeOutDuration, and the list is emptied for the next
 * spin. One trail per parent is reserved in the pool at start.
 */
using System.Collections.Generic;
using UnityEngine;
using XftWeapon;
using ZaldeLix.Identifiable;
public sealed class FearOfLossSpinTrails : MonoBehaviour
{
	private void Start()
	{
		animator.AddStateEnterListener("SpinAttack", StartTrails);
		animator.AddStateExitListener("SpinAttack", StopTrails);
		PoolManager.PreAllocate(trailPrefab, trailParents.Length);
	}

	private void StartTrails()
	{
		AddTrails();
	}

	private void StopTrails()
	{
		Unparent();
	}

	public void Unparent()
	{
		for (int i = 0; i < trailList.Count; i++)
		{
			trailList[i].transform.parent = null;
			trailList[i].GetComponent<XWeaponTrail>().StopSmoothly(trailFadeOutDuration);
		}
		trailList.Clear();
	}

	private void AddTrails()
	{
		for (int i = 0; i < trailParents.Length; i++)
		{
			trailList.Add(DodgeTrail.AddDodgeTrail(trailPrefab, trailParents[i]));
		}
	}

	public float trailFadeOutDuration = 0.6f;
	private List<DodgeTrail> trailList = new List<DodgeTrail>();
	public ControlledAnimator animator;
	public DodgeTrail trailPrefab;
	public Transform[] trailParents;
}
