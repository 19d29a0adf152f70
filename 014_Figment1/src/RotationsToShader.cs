/*
 * Accumulates this transform's total yaw turning, unwrapped across the 0/360 seam, and passes
 * total / `shaderSpeed` to the material's _Rotations float each frame.
 */
using UnityEngine;

public sealed class RotationsToShader : MonoBehaviour
{
    public float shaderSpeed = 720f;
    public float currentRotation = 0;
    float lastAngle;
    float currentAngle;

    public Material mat;
    public Transform objectWithMat;

    // Use this for initialization
    void Start()
    {
        currentAngle = transform.rotation.eulerAngles.y;
        lastAngle = transform.rotation.eulerAngles.y;

        if (objectWithMat)
        {
            // `.material` gives this renderer its own material instance, replacing any `mat` set
            // in the inspector.
            mat = objectWithMat.GetComponent<Renderer>().material;
        }
    }

    // Update is called once per frame
    void Update()
    {
        currentAngle = transform.rotation.eulerAngles.y;

        if (lastAngle != currentAngle)
        {
            // `DeltaAngle` is the shortest signed difference, so a step from 350 to 10 gives
            // `DeltaAngle`(10, 350) = -20, and the total grows by 20 rather than dropping by 340.
            currentRotation -= Mathf.DeltaAngle(currentAngle, lastAngle);
        }

        lastAngle = transform.rotation.eulerAngles.y;

        // With the default 720, the value rises by 1 for every two full turns.
        mat.SetFloat("_Rotations", currentRotation / (shaderSpeed));

    }
}
