/*
 * A component whose Start and Update bodies are empty.
 */
using UnityEngine;

public sealed class RatacleColliderPropagator : MonoBehaviour
{
	void Start()
	{
	}

	void Update()
	{
		 
	}
}
