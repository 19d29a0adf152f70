using UnityEngine;

/// <summary>
/// Component that deletes a cloud after it has been alive for too long.
/// </summary>
public sealed class Cloud : MonoBehaviour {
    /// <summary>
    /// Lifetime of the cloud, in seconds.
    /// </summary>
    public float life = 5;
    
    /// <summary>
    /// The speed that the cloud moves in it's direction.
    /// </summary>
    public float speed = 1;
    
    /// <summary>
    /// The direction to move.
    /// </summary>
    public Vector3 direction;

    private float timer = 0;
    private Renderer thisRenderer;
	
    private void Start() {
        //if the cloud has a renderer, don't use the children renderer component
        if (transform.GetComponent<Renderer>() != null) {
            thisRenderer = transform.GetComponent<Renderer>();
        }
        else { thisRenderer = transform.GetComponentInChildren<Renderer>(); }
    }
	
    private void LateUpdate() {
        timer += Time.deltaTime;

        if (timer >= life) {
            // A cloud still on screen gets 10 more seconds instead of being destroyed, so clouds
            // never vanish in view.
            if (thisRenderer.isVisible) {
                timer -= 10;
            } else { Destroy(gameObject); }
        }

        //move in direction at speed
        transform.localPosition += direction * Time.deltaTime * speed;
    }
}
