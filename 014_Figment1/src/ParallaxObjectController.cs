/*
 * Owns the spawn rectangle (four corner transforms), the layer parents and the parking lot that
 * `ParallaxObject` relies on. When an object leaves the rectangle, `ResetObject` places it at a
 * random point on the opposite edge at its old z, or parks and queues it while
 * `parkAllParallaxObjects` is set. `Update` releases queued objects once parking is off, keeping
 * their original spacing. A bool ping toggles parking, and `GetState`/`SetState` save and restore
 * it. Per-type coroutines refill the pool-rotation counters.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using cs;
using ZaldeLix.State;
using ZaldeLix.Utility;
using ZaldeLix.Identifiable;

/// <summary>
/// Per-type settings, indexed by `ParallaxObject.controllerIndex`. `poolRotationCurrentAmount` is
/// the live counter that objects decrement and `ToggleRotation` refills to `poolRotationAmount`.
/// </summary>
[System.Serializable]
public sealed class ParallaxObjectTypeVar
{
    public string name = "ParallaxObjectType";
    public bool usePoolRotation = false;
    public float poolRotationTime = 60f;
    public float outOfRotationTime = 30f;
    public int poolRotationCurrentAmount;
    public int poolRotationAmount = 5;
}

/// <summary>
/// Everything needed to reset a parked object later. `parkedTime` is measured from `parkTime`, not
/// from startup.
/// </summary>
class ParkedObject
{
    public Transform obj;
    public float parkedTime;
    public FrumstrumEdge frustrumEdge;
    public float z;
}

public class ParallaxObjectController : PingableStateBehaviour
{
    public Transform[] parallaxLayers;
    public Transform topLeftSpawn;
    public Transform topRightSpawn;
    public Transform bottomLeftSpawn;
    public Transform bottomRightSpawn;
    public ParallaxObjectTypeVar[] parallaxObjectTypes;
    public Transform outOfRotationParkingLot;
    public bool parkAllParallaxObjects = false;

    /// <summary>
    /// Kept in parking order, so the head always has the smallest `parkedTime`.
    /// </summary>
    List<ParkedObject> parkedObjs = new List<ParkedObject>();

    /// <summary>
    /// `Time.time` at the last parking toggle, or 0 / the restored value after `SetState`.
    /// </summary>
    float parkTime;

    void Awake()
    {
        // Each coroutine is given i, the index into all types.
        for (int i = 0; i < parallaxObjectTypes.Length; i++)
        {
            if (parallaxObjectTypes[i].usePoolRotation)
            {
                StartCoroutine(ToggleRotation(i));
            }
        }
    }

    public void ResetObject(Transform obj, FrumstrumEdge frustrumEdge, float z)
    {
        if (parkAllParallaxObjects)
        {
            ParkObject(obj, frustrumEdge, z);
            return;

        }

        // Leaving the top respawns on the bottom segment, and so on. With `Random.value` 0.25, the
        // object lands a quarter of the way from bottom-left to bottom-right.
        if (frustrumEdge == FrumstrumEdge.Top)
        {
            obj.position = Vector3.Lerp(bottomLeftSpawn.position, bottomRightSpawn.position, Random.value);
        }

        if (frustrumEdge == FrumstrumEdge.Bottom)
        {
            obj.position = Vector3.Lerp(topLeftSpawn.position, topRightSpawn.position, Random.value);
        }

        if (frustrumEdge == FrumstrumEdge.Left)
        {
            obj.position = Vector3.Lerp(topRightSpawn.position, bottomRightSpawn.position, Random.value);
        }

        if (frustrumEdge == FrumstrumEdge.Right)
        {
            obj.position = Vector3.Lerp(topLeftSpawn.position, bottomLeftSpawn.position, Random.value);
        }


        // Keeps the object's own depth rather than the z lerped from the corners.
        obj.position = obj.position.ReplaceZ(z);

        return;
    }

    public void ParkObject(Transform obj, FrumstrumEdge frustrumEdge, float z)
    {
        // Setting `parked` stops the object's `Move` while it waits in the lot.
        obj.GetComponent<ParallaxObject>().parked = true;
        obj.position = outOfRotationParkingLot.position;
        ParkedObject parkedObj = new ParkedObject();
        parkedObj.obj = obj;
        // Seconds since parking began. If parking started at 10 and this object is parked at 14,
        // it stores 4.
        parkedObj.parkedTime = Time.time - parkTime;
        parkedObj.frustrumEdge = frustrumEdge;
        parkedObj.z = z;
        parkedObjs.Add(parkedObj);

    }
    public void Update()
    {
        if (!parkAllParallaxObjects)
        {
            if (parkedObjs.Count > 0)
            {
                // Only the head is checked, releasing at most one object per frame. Since
                // `parkTime` is restamped when parking turns off, an object stored with 4
                // reappears 4 seconds after unparking.
                if (parkedObjs[0].parkedTime < Time.time - parkTime)
                {
                    parkedObjs[0].obj.GetComponent<ParallaxObject>().parked = false;
                    ResetObject(parkedObjs[0].obj, parkedObjs[0].frustrumEdge, parkedObjs[0].z);
                    parkedObjs.RemoveAt(0);
                }
            }
        }
    }

    /// <summary>
    /// Lerps through three points. i in [0, 0.5] goes from x to y, and the rest from y to z; i =
    /// 0.75 lands halfway between y and z.
    /// </summary>
    public Vector3 Vector3Lerp3(Vector3 x, Vector3 y, Vector3 z, float i)
    {
        if (i <= 0.5f)
        {
            return Vector3.Lerp(x, y, i * 2f);
        }


        return Vector3.Lerp(y, z, (i - .5f) * 2f);
    }

    /// <summary>
    /// Refills the type's counter every `poolRotationTime` seconds for as long as the controller
    /// lives.
    /// </summary>
    IEnumerator ToggleRotation(int index)
    {
        while (true)
        {
            yield return new WaitForSeconds(parallaxObjectTypes[index].poolRotationTime);
            parallaxObjectTypes[index].poolRotationCurrentAmount = parallaxObjectTypes[index].poolRotationAmount;
        }
    }

    public override ZaldeLix.Identifiable.IIdentifiableStateType StateBehaviourType => IIdentifiableStateType.Normal;

    /// <summary>
    /// Only bool parameters reach the base handler; any other type is logged.
    /// </summary>
    public override void Ping(ZaldeLix.Identifiable.ErrorLessStateBehaviour sender, PingParameter parameter, float animationDelay, int index)
    {
        if (parameter.parameterType == PingParameterType.Bool)
        {
            base.Ping(sender, parameter, animationDelay, index);
        }
        else
        {
            LogWrongTypeError(parameter);
        }      
    }

    public override void AppearPinged(ErrorLessStateBehaviour sender, PingParameter parameter)
    {
        if (parameter.parameterType == PingParameterType.Bool)
        {
            parkAllParallaxObjects = parameter.boolParameter;
            // Stamped on both turning parking on and off; both `ParkObject` and `Update` measure
            // against it.
            parkTime = Time.time;
        }
        else
        {
            LogWrongTypeError(parameter);
        }
    }



    /// <summary>
    /// Reads the two bools in the order `GetState` writes them, then the float only when `fromZero`
    /// is false.
    /// </summary>
    public override void SetState(IReader reader)
    {
        BooleanReader br = new BooleanReader(reader);

        parkAllParallaxObjects = br.Read();

        bool fromZero = br.Read();



        if (fromZero)
        {
            parkTime = 0;
        }
        else
        {
            parkTime = reader.ReadSingle();
        }
    }

    public override void GetState(IWriter writer)
    {
        // A zero `parkTime` is encoded by the flag alone, so the float is skipped.
        bool fromZero = parkTime == 0;

        BooleanWriter bw = new BooleanWriter(writer);

        bw.Write(parkAllParallaxObjects);
        bw.Write(fromZero);

        // Order here (two bools, `Close`, then the optional float) must match what `SetState`
        // reads.
        bw.Close();

        if (!fromZero)
        {
            writer.Write(parkTime);
        }

    }
}
