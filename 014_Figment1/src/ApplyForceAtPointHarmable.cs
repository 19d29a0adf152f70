/*
 * Registers its colliders with HarmableManager at Start. When ReceiveDamage arrives while active
 * and its damage type matches harmedBy, it pushes the rigidbody along the source's forward
 * direction as an impulse.
 */
using UnityEngine;
using ZaldeLix.Utility;

public sealed class ApplyForceAtPointHarmable : MonoBehaviour, IHarmable, IEnableable
{
    public bool isActive;
    public float force = 50;
    public new Rigidbody rigidbody;
    public Collider[] colliders;
    [EnumFlag]
    public DamageType harmedBy;

    public BitStringEnumMask strikeEffects2 =new BitStringEnumMask(typeof(StrikeEffect2));

	private void Start ()
	{
		HarmableManager.Add(this, colliders);
	}

    public bool IsHarmable {
        get { return IsActive; }
    }

    public Vector3 Position {
        get { return CachedTransform.position; }
    }

    public BitStringEnumMask StrikeEffects {
        get { return strikeEffects2; }
    }

    public bool ReceiveDamage(int amount, Component source, DamageType damageType) {
        // Harm needs the active flag and at least one shared bit between damageType and the
        // harmedBy mask; for example, masks 0b101 and 0b100 share a bit, so this is true.
        bool harmed = IsActive && (harmedBy & damageType) != 0;

        // Without a rigidbody the hit is still reported as harmful; only the push is skipped.
        if (harmed && rigidbody != null) {
            rigidbody.AddForce(source.transform.forward * force, ForceMode.Impulse);
        }
        
        return harmed;
    }

    private Transform cachedTransform;
    public Transform CachedTransform {
        get {
            // The transform is read once and reused by Position.
            if (cachedTransform == null && transform != null) {
                cachedTransform = transform;
            }
            return cachedTransform;
        }
    }

    public bool IsActive {
        get { return isActive; }
        set { isActive = value; }
    }

    public Bounds Bounds {
        get { return colliders.GetBounds(); }
    }
}
