using ZaldeLix;
using ZaldeLix.Identifiable;
using ZaldeLix.State;
using ZaldeLix.Utility;
using UnityEngine;
using UnityEngine.Serialization;

/// <summary>
///     A planetary gear set configuration. The rotation of the ring gear is controlled,
///     which sets the rotations of the other three gears.
/// </summary>
public sealed class PlanetaryGears : ErrorLessStateBehaviour
{
    /// <summary>
    ///     Designates which gear is held stationary.
    /// </summary>
    public enum LockedGear
    {
        SunGear,
        PlanetCarrier
    }

    /// <summary>
    ///     The gear which does not rotate during animation.
    /// </summary>
    [Tooltip("The gear which does not rotate during animation.")]
    public LockedGear lockedGear;

    /// <summary>
    ///     Rotation speed in degrees per second of the 'ring' gear.
    /// </summary>
    [Tooltip("Rotation speed in degrees per second of the 'ring' gear.")]
    [FormerlySerializedAs("speedMultiplier")]
    public float rotationSpeed = 1;

    /// <summary>
    ///     Controlled transform for reading rotation of ring gear.
    /// </summary>
    [Tooltip("Controlled transform for reading rotation of ring gear.")]
    public ControlledTransform ringGear;

    /// <summary>
    ///     Controlled transforms for setting rotation of planet gears.
    /// </summary>
    [Tooltip("Controlled transforms for setting rotation of planet gears.")]
    public ControlledTransform[] planetGears;

    /// <summary>
    ///     Controlled transform for setting rotation of planet carrier gear.
    /// </summary>
    [Tooltip("Controlled transform for setting rotation of planet carrier gear.")]
    public ControlledTransform planetCarrier;

    /// <summary>
    ///     Controlled transform for setting rotation of sun gear.
    /// </summary>
    [Tooltip("Controlled transform for setting rotation of sun gear.")]
    public ControlledTransform sunGear;

    /// <summary>
    ///     Relative size of the ring gear.
    /// </summary>
    [Tooltip("Relative size of the ring gear.")]
    public int ringGearTeeth = 42;

    /// <summary>
    ///     Relative size of the planet gear.
    /// </summary>
    [Tooltip("Relative size of the planet gear.")]
    public int planetGearTeeth = 12;

    /// <summary>
    ///     Relative size of the sun gear..
    /// </summary>
    [Tooltip("Relative size of the sun gear.")]
    public int sunGearTeeth = 18;

    /// <summary>
    ///     Local axis the gears should rotate around.
    /// </summary>
    [Tooltip("Local axis the gears should rotate around.")]
    public Vector3 localRotationAxis = new Vector3(0, 0, 1);

    private Quaternion localToUpRotation;

    private Vector2 previousDirection;

    protected override void Start()
    {
        base.Start();

        // Maps the chosen gear axis onto world up, so the ring's turn can be read as an angle in
        // the XZ plane whatever axis is used.
        localToUpRotation = Quaternion.FromToRotation(localRotationAxis, Vector3Utility.up);
        previousDirection = (ringGear.LocalRotation * localToUpRotation * Vector3Utility.forward).xz();
    }

    // Update is called once per frame
    private void Update()
    {
        // Only the ring's direction is compared between frames, so a turn of 180 degrees or more
        // in one frame is read as the shorter turn the other way.
        Vector2 newDirection = (ringGear.LocalRotation * localToUpRotation * Vector3Utility.forward).xz();
        if (newDirection != previousDirection)
        {
            // Negated so a positive delta matches the direction RotateAroundAxis turns the driven
            // gears.
            float deltaDegrees = -VectorUtility.SignedAngle(previousDirection, newDirection) * Mathf.Rad2Deg;
            RotateByDelta(deltaDegrees);
        }

        previousDirection = newDirection;
    }

    private void OnDrawGizmos()
    {
        Gizmos.DrawRay(transform.position, new Vector3(previousDirection.x, 0f, previousDirection.y));
    }

    public void RotateByDelta(float deltaDegrees)
    {
        // All gears turn around the one main axis picked from localRotationAxis, not the exact
        // vector.
        planetCarrier.RotateAroundAxis(VectorToAxis, deltaDegrees * PlanetCarrierFactor);
        sunGear.RotateAroundAxis(VectorToAxis, deltaDegrees * SunFactor);

        for (int i = 0; i < planetGears.Length; i++)
        {
            planetGears[i].RotateAroundAxis(VectorToAxis, deltaDegrees * PlanetFactor);
        }
    }

    /// <summary>
    ///     The factor that planet carrier will rotate, relative to change in ringGear rotation.
    /// </summary>
    private float PlanetCarrierFactor
    {
        get
        {
            switch (lockedGear)
            {
                case LockedGear.SunGear:
                    // With the sun fixed, carrier turns per ring turn are R/(R+S): 42/(42+18) =
                    // 0.7 with the default teeth.
                    return (float)ringGearTeeth / (ringGearTeeth + sunGearTeeth);

                case LockedGear.PlanetCarrier:
                    // A fixed carrier does not turn.
                    return 0f;

                default:
                    return 0f;
            }
        }
    }

    private ZaldeLix.Axis VectorToAxis
    {
        get
        {
            float magnitude = 0;
            // Picks the component with the largest absolute value; on a tie the first one wins,
            // and a zero vector gives X.
            ZaldeLix.Axis axis = ZaldeLix.Axis.LocalXAxis;
            for (int c = 0; c < 3; c++)
            {
                float curMagnitude = Mathf.Abs(localRotationAxis[c]);
                if (curMagnitude > magnitude)
                {
                    magnitude = curMagnitude;
                    switch (c)
                    {
                        case 0:
                            axis = ZaldeLix.Axis.LocalXAxis;
                            break;
                        case 1:
                            axis = ZaldeLix.Axis.LocalYAxis;
                            break;
                        case 2:
                            axis = ZaldeLix.Axis.LocalZAxis;
                            break;
                    }
                }
            }

            return axis;
        }
    }

    /// <summary>
    ///     The maginitude and sign of the rotation of the planet gears relative to the ring gear change.
    /// </summary>
    private float PlanetFactor
    {
        get
        {
            switch (lockedGear)
            {
                case LockedGear.SunGear:
                    // With the sun fixed: (S/P) * carrier factor = 18/12 * 0.7 = 1.05 with the
                    // default teeth.
                    return (float) sunGearTeeth / planetGearTeeth * PlanetCarrierFactor;

                case LockedGear.PlanetCarrier:
                    // With the carrier fixed, the planets turn R/P = 42/12 = 3.5 times per ring
                    // turn.
                    return (float) ringGearTeeth / planetGearTeeth;

                default:
                    return 0f;
            }
        }
    }

    /// <summary>
    ///     The maginitude and sign of the rotation of the sun gear relative to the ring gear change.
    /// </summary>
    public float SunFactor
    {
        get
        {
            switch (lockedGear)
            {
                case LockedGear.PlanetCarrier:
                    // Sun turns -(P/S) * planet factor = -(12/18) * 3.5 = -2.333 = -R/S, the
                    // opposite way to the ring.
                    return (float) -planetGearTeeth / sunGearTeeth * PlanetFactor;

                // With the sun fixed, it does not turn.
                default:
                    return 0f;
            }
        }
    }

    /// <summary>
    /// Only the last ring direction is saved; the other gears' rotations are not saved here.
    /// </summary>
    public override void SetState(IReader reader) =>
        previousDirection = reader.ReadVector2();

    public override void GetState(IWriter writer) =>
        writer.Write(previousDirection);
}
