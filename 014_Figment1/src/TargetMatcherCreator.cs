/*
 * Gets a TargetMatcher from the pool on first use and points it at this GameObject. The
 * initialized flag ensures at most one is held at a time. Free returns it to the pool, and a later
 * access allocates a new one.
 */
using UnityEngine;

public sealed class TargetMatcherCreator : MonoBehaviour
{
	public TargetMatcher targetMatcherPrefab;

	TargetMatcher targetMatcher;

	public TargetMatcher TargetMatcher
	{
		get
		{
			// Allocates on first access, so the getter can be used before Start has run.
			EnsureInitialized();
			return targetMatcher;
		}
	}
	
	bool initialized;
	
	void Start()
	{
		EnsureInitialized();
		PoolManager.PreAllocate(targetMatcherPrefab, 1);
	}

	public void EnsureInitialized()
	{
		if(initialized)
		{
			return;
		}
		
		targetMatcher = PoolManager.Allocate(targetMatcherPrefab);
		targetMatcher.Target = gameObject;
		initialized = true;
	}

	public void Free()
	{
		if(!initialized)
		{
			return;
		}

		PoolManager.Free(targetMatcher);
		// Cleared so that a later access or EnsureInitialized allocates a fresh matcher.
		initialized = false;
	}
}
