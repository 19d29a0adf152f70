/*
 * Keeps this object's position and yaw in line with a target GameObject each frame and decides
 * whether it should be enabled. Match runs the enable check, then position, then rotation. Most
 * steps are virtual so subclasses can override them, including the Enabled hook and the pool
 * callbacks.
 */
using ZaldeLix.Utility;
using UnityEngine;

public class TargetMatcher : MonoBehaviour, IPoolable
{
	[Header("Target Matcher")]
	public bool matchPosition;
	public bool matchRotation;
	public bool matchEnabled;
	public Vector3 offset;
	
	bool visible;

	GameObject target;
	Transform cachedTransform;

	public virtual GameObject Target
	{
		get => target;
		set => target = value;
	}

	public virtual bool MatchPosition
	{
		get => matchPosition;
		set => matchPosition = value;
	}

	public virtual bool MatchRotation
	{
		get => matchRotation;
		set => matchRotation = value;
	}

	public virtual bool MatchEnabled
	{
		get => matchEnabled;
		set => matchEnabled = value;
	}

	public Vector3 Offset
	{
		get => offset;
		set => offset = value;
	}

	public virtual bool Visible
	{
		get => visible;
		set => visible = value;
	}

	/// <summary>
	/// Hook for subclasses; the base always reports true and ignores writes.
	/// </summary>
	protected virtual bool Enabled
	{
		get => true;
		set { }
	}
	
	protected virtual void Awake()
	{
		cachedTransform = GetComponent<Transform>();
	}

	protected virtual void Update()
	{
		Match();
	}

	protected virtual void Match()
	{
		UpdateEnabled();
		UpdatePosition();
		UpdateRotation();
	}

	protected virtual void UpdateEnabled()
	{
		// Enabled only while Visible is true, and, when matchEnabled is set, only while the target
		// is active. A missing target does not disable it.
		var enabled = Visible && (!matchEnabled || target == null || target.activeInHierarchy);
		// Writes only on change, so subclass setters run only when the value flips.
		if(Enabled != enabled)
		{
			Enabled = enabled;
		}
	}

	protected virtual void UpdatePosition()
	{
		if(!matchPosition || target == null)
		{
			return;
		}
		
		// The offset is added in world space and does not turn with the target.
		cachedTransform.position = target.transform.position + offset;
	}

	protected virtual void UpdateRotation()
	{
		if(!matchRotation || target == null)
		{
			return;
		}

		// Flattens the target's forward onto the horizontal plane, so only its yaw is copied and
		// pitch and roll are dropped.
		cachedTransform.rotation = Quaternion.LookRotation((target.transform.rotation * Vector3Utility.forward).ReplaceY(0f));
	}

	/// <summary>
	/// Pool hooks; both are empty in the base class.
	/// </summary>
	public virtual void Allocate()
	{
		
	}

	public virtual void Free()
	{
		
	}
}
