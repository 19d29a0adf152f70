using UnityEngine;

/// <summary>
/// Component that spawns clouds above the level and combines them with their parent.
/// </summary>
public sealed class CloudSpawner : MonoBehaviour {
    /// <summary>
    /// The top height of the spawn box.
    /// </summary>
    /// <remarks>Is a transform.</remarks>
    public Transform top;
    
    /// <summary>
    /// The bottom height of the spawn box.
    /// </summary>
    /// <remarks>Is a transform.</remarks>
    public Transform bottom;
    
    /// <summary>
    /// Seconds between spawning an object.
    /// </summary>
    public float spawnInterval = 5;
    
    /// <summary>
    /// Size multiplier for the clouds.
    /// </summary>
    public float cloudSize = 1;
    
    /// <summary>
    /// Speed multiplier for the clouds.
    /// </summary>
    public float cloudSpeed = 1;
    
    /// <summary>
    /// The prefabs for clouds.
    /// </summary>
    public Transform[] cloudPrefab;

    /// <summary>
    /// The parent of all spawned clouds.
    /// </summary>
    public Transform cloudParent;

    private float timer;
    private int lastRnd;

    private void Start() {
        // Starts one second short of the interval, so the first cloud appears after about one
        // second.
        timer = spawnInterval - 1;

        if (cloudParent == null) {
            cloudParent = transform;
        }
    }
	
    private void FixedUpdate() {
        timer += Time.deltaTime;

        if (timer >= spawnInterval) {
            //random number to randomize cloud depth (no clippping) 
            int rnd = Random.Range(1, 3);

            //random position in the spawn box 
            Vector3 pos = Vector3.Lerp(top.position, bottom.position, Random.value);

            //add slight depth difference
            pos.z = cloudParent.position.z + (Random.value * 2 - 1) * 0.1f;
            timer = 0;

            //instantiate and give it it's transform it's direction 
            Transform newCloud = Instantiate(cloudPrefab[DifferentThanLastRandom()], pos, cloudPrefab[0].rotation);

            newCloud.parent = cloudParent;
            newCloud.localScale = newCloud.localScale * cloudSize;

            // Clouds always drift left and down; rnd 2 descends about twice as fast as rnd 1, plus
            // up to 0.03 of extra jitter.
            newCloud.GetComponent<Cloud>().direction = new Vector3(-0.2f * cloudSpeed, (-0.08f * rnd - Random.value * 0.03f) * cloudSpeed, 0);
        }
    }

    private int DifferentThanLastRandom() {
        // With fewer than two prefabs there is no different index to pick, which would loop
        // forever.
        if (cloudPrefab.Length < 2) { return 0; }

        //keep generating until a different number comes along
        int rnd = 0;
        while (rnd == lastRnd) { rnd = Random.Range(0, cloudPrefab.Length); }

        lastRnd = rnd;
        return rnd;
    }
}
