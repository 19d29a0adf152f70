using ZaldeLix.Utility;
using UnityEngine;

/// <summary>
/// Attachable non-state behaviour for collider that can be hit;
/// </summary>
public sealed class Hitable : MonoBehaviour, IHarmable
{
	//public
	public BitStringEnumMask strikeEffects2 = new BitStringEnumMask(typeof(StrikeEffect2));
	[EnumFlag]
	public DamageType damageSources = ~(DamageType)0;
	public Collider[] colliders;
	
	//private
	private Vector3 lastPosition;
	private Bounds bounds;


	//Events
	private void Awake()
	{
		if (colliders.Length < 1)
		{
			this.Warning("{0} has no colliders defined.", name);
		}
	}

	private void Start()
	{
		HarmableManager.Add(this, colliders);
		PlayerManager.StrikeEffect.PreAllocateStrikeEffect(strikeEffects2, 1);
	}

	public bool IsHarmable { get { return true; } }

	public BitStringEnumMask StrikeEffects => strikeEffects2;

	public bool ReceiveDamage(int amount, Component source, DamageType damageType)
	{
		//We should calculate bounds when damage is received
		Vector3 position = transform.position;
		// Bounds are recomputed only after the object moves; a fresh object has a zero last
		// position, so its first hit at the origin keeps empty bounds.
		if (lastPosition != position)
		{
			bounds = colliders.GetBounds();
			lastPosition = position;
		}

		// Every hit counts, whatever the type or amount.
		return true;
	}

	public Bounds Bounds
	{
		get { return bounds; }
	}

}
