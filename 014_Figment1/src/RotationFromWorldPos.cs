/*
 * Each frame sets the local rotation around the chosen axis to an angle equal to the world Y
 * position times rotationMultiplier; for example y = 2 and a multiplier of 45 give 90 degrees.
 */
using ZaldeLix.Utility;
using UnityEngine;

public sealed class RotationFromWorldPos : MonoBehaviour
{
    public Axis worldPosAxis;
    public float rotationMultiplier;

    private void Update()
    {
        // Axis values other than the three listed leave the rotation unchanged.
        switch(worldPosAxis)
        {
            case Axis.XAxis:
                transform.localRotation = Quaternion.AngleAxis(transform.position.y * rotationMultiplier, Vector3Utility.right);
                break;
            case Axis.YAxis:
                transform.localRotation = Quaternion.AngleAxis(transform.position.y * rotationMultiplier, Vector3Utility.up);
                break;
            case Axis.ZAxis:
                transform.localRotation = Quaternion.AngleAxis(transform.position.y * rotationMultiplier, Vector3Utility.forward);
                break;
        }
    }
}
