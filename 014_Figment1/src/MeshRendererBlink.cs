/*
 * Flips the enabled state of this object's MeshRenderer, or of every MeshRenderer on it and its
 * children when searchChildren is set. It flips them back after a short span, then waits before
 * repeating forever.
 */
using UnityEngine;
using System.Collections;

///Turns a mesh renderer and/or its children on and off.
public sealed class MeshRendererBlink : MonoBehaviour
{
	public float timeBetweenBlinks = 2f, blinkTime = 1f, randomTime;
	
	public bool searchChildren;
		
	MeshRenderer thisRenderer;
	MeshRenderer[] childRenderers;
	
	float _timeBetweenBlinks;
	
	void Start()
	{
		thisRenderer = transform.GetComponent<MeshRenderer>();
		_timeBetweenBlinks = timeBetweenBlinks;
			
		if(searchChildren)
			childRenderers = GetComponentsInChildren<MeshRenderer>();
		
		StartCoroutine(Blink());
	}
	
	void Update() {}
	
	/// Blinking coroutine
	IEnumerator Blink()
	{
		while(true)
		{
			// The wait shifts by up to half of randomTime either way, so 2 with randomTime 1 gives
			// 1.5 to 2.5, clamped at zero below.
			_timeBetweenBlinks = timeBetweenBlinks + ((Random.value - .5f)) * randomTime;
			
			if(!searchChildren) thisRenderer.enabled = !thisRenderer.enabled;
			else
			{
				foreach (MeshRenderer renderer in childRenderers) {
					renderer.enabled = !renderer.enabled;
				}
			}
			
			float timer = 0f;
			// blinkTime acts as a rate, so 2 keeps the flipped state for about half a second.
			while(timer < 1f)
			{
				yield return null;
				timer += Time.deltaTime * blinkTime;
			}
				
			if(!searchChildren) thisRenderer.enabled = !thisRenderer.enabled;
			else
			{
				foreach (MeshRenderer renderer in childRenderers) {
					renderer.enabled = !renderer.enabled;
				}
			}
			
			yield return new WaitForSeconds(Mathf.Clamp(_timeBetweenBlinks, 0f, float.MaxValue));
		}
	}
}
