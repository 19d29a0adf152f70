using UnityEngine;
using ZaldeLix.Utility;

public sealed class LockTrainManRotation : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        // Clears the X rotation every frame, keeping only yaw and roll.
        transform.rotation = Quaternion.Euler(new Vector3(0, transform.eulerAngles.y, transform.eulerAngles.z));
    }
}
