/*
 * Spins a transform at a speed and axis chosen once in Start. The speed is drawn between the
 * minimum and maximum and can be given a random sign. The axis is either a random normalized
 * direction or one of the chosen axes, and Update rotates by speed × deltaTime in the selected
 * space.
 */
using ZaldeLix.Utility;
using UnityEngine;

public sealed class RandomRotationOverTime : MonoBehaviour
{
    public float minRotationSpeed;
    public float maxRotationSpeed = 1f;
    public Space _space;
    public Axis axis;
    public bool randomRotationDirection;
    public bool randomRotationAxis;

    private float _rotationSpeed;
    private Vector3 _axis;

    void Start ()
    {
        // The float overload of Random.Range can return either end, so equal bounds give a fixed
        // speed.
        _rotationSpeed = Random.Range(minRotationSpeed, maxRotationSpeed);
        if (randomRotationDirection)
        {
            _rotationSpeed *= (Random.Range(0, 2) * 2 - 1); // 0, 1 then 0 or 2, then minus 1 = -1 or 1
        }
        if (randomRotationAxis)
        {
            // Each component is drawn from −1 to 1 and the vector is then normalized, so only the
            // direction is random.
            _axis = new Vector3(
                Random.Range(-1f, 1f),
                Random.Range(-1f, 1f),
                Random.Range(-1f, 1f));
            _axis.Normalize();
        }
        else
        {
            switch (axis)
            {
                case Axis.XAxis:
                    _axis = Vector3Utility.right;
                    break;
                case Axis.YAxis:
                    _axis = Vector3Utility.up;
                    break;
                case Axis.ZAxis:
                    _axis = Vector3Utility.forward;
                    break;
                default:
                    // Any other Axis value falls back to the zero vector.
                    _axis = Vector3Utility.zero;
                    break;
            }
        }
    }

    void Update ()
    {
        transform.Rotate(_axis, _rotationSpeed * Time.deltaTime, _space);
    }
}
