/*
 * Base class for parallax scenery. Each `LateUpdate` it refreshes its time and tests whether it
 * has passed the controller's spawn rectangle by more than 1 unit; if so it hands itself to the
 * controller to be moved to the opposite edge or parked. It then calls the virtual `Move` unless
 * parked or out of rotation. A second after `Start`, it reparents itself under its layer
 * transform. Subclasses override `Move`, `GotKilled` and `ParentGotSet`.
 */
using UnityEngine;
using System.Collections;

public class ParallaxObject : MonoBehaviour
{
    public ParallaxLayer parallaxLayer;
    public Vector3 direction;
    public bool useParallax = true;
    public int controllerIndex;
    public float speed = 1f;
    public ParallaxObjectController controller;

    [HideInInspector]
    public float myTime;
    [HideInInspector]
    public float animationOffset;
    [HideInInspector]
    public bool takeOutOfRotation;
    [HideInInspector]
    public bool outOfRotation;

    private bool debug = false;
    private Transform thisTransform;
    private Vector3 bgContPos;
    private cs.FrumstrumEdge frustrumEdge;
    [HideInInspector]
    public bool parked = false;
    

    /// <summary>
    /// The cast to int indexes `controller.parallaxLayers`, so that array must follow this order
    /// and cover every layer used.
    /// </summary>
    public enum ParallaxLayer { FarLayer, MiddleLayer, NearLayer, ForeLayer, NearNearLayer, ForeLayer2, ForeLayer3 }

    public virtual void Start()
    {
        CacheVariables();
        Setup();
    }

    private void LateUpdate()
    {
        myTime = Time.time + animationOffset;
        CheckDestroyability();

        // Parked or resting objects still run the edge check but do not move.
        if (!outOfRotation && !parked )
        Move();
    }

    private void Setup()
    {
        StartCoroutine(SetParent());
    }

    void CacheVariables()
    {
        bgContPos = controller.transform.position;
        thisTransform = transform;
        // A value in [0, 1] that subclasses use to desynchronise speed and phase between copies.
        animationOffset = Random.value;
    }
    public virtual void Move()
    {
        transform.localPosition += direction * Time.deltaTime * speed;
    }
    public virtual void GotKilled()
    {

    }
    public virtual void ParentGotSet()
    {

    }
    /// <summary>
    /// Each test reads the position afresh, so after one `Kill` moves the object, the later tests
    /// see the new position.
    /// </summary>
    void CheckDestroyability()
    {
        if (thisTransform.position.y > controller.topLeftSpawn.position.y + 1)
        {
            frustrumEdge = cs.FrumstrumEdge.Top;
            Kill();
        }
        if (thisTransform.position.y < controller.bottomLeftSpawn.position.y - 1)
        {
            frustrumEdge = cs.FrumstrumEdge.Bottom;
            Kill();
        }
        if (thisTransform.position.x < controller.topLeftSpawn.position.x - 1)
        {
            frustrumEdge = cs.FrumstrumEdge.Left;
            Kill();
        }
        if (thisTransform.position.x > controller.topRightSpawn.position.x + 1)
        {
            frustrumEdge = cs.FrumstrumEdge.Right;
            Kill();
        }

        if (debug)
        {
            float xDif = bgContPos.x - thisTransform.position.x;
            float yDif = bgContPos.y - thisTransform.position.y;
            this.Debug("x: " + xDif + " y: " + yDif);  
        }

        

    }

    void Kill()
    {
        if (!controller)
        {
            this.Debug("Destroyed " + name + ", because it had no assigned controller");
            Destroy(this.gameObject);
            return;
        }

        // The controller either places the object on the opposite edge or parks it when parking is
        // on.
        controller.ResetObject(transform, frustrumEdge, thisTransform.position.z);

        

        // The counter is shared by every object of this type and refilled by the controller's
        // `ToggleRotation`. With an amount of 5, the first five kills in a period each rest in the
        // parking lot for `outOfRotationTime`.
        if (controller.parallaxObjectTypes[controllerIndex].poolRotationCurrentAmount > 0)
        {
            controller.parallaxObjectTypes[controllerIndex].poolRotationCurrentAmount--;
            StartCoroutine(WaitForRotation());
        }

        
        // Runs after the reset, so subclasses see the new position.
        GotKilled();
    }

    IEnumerator SetParent()
    {
        // Reparenting waits one second after `Start`. `ParentGotSet` is called even when
        // `useParallax` is false.
        yield return new WaitForSeconds(1);
        if (useParallax)
        {
            transform.parent = controller.parallaxLayers[(int)parallaxLayer];
        }


        ParentGotSet();

        yield return null;
    }

    IEnumerator WaitForRotation()
    {


        takeOutOfRotation = false;
        outOfRotation = true;
        // While under the parking lot, `outOfRotation` stops `Move`. After the wait the object
        // rejoins its layer.
        transform.parent = controller.outOfRotationParkingLot;
        yield return new WaitForSeconds(controller.parallaxObjectTypes[controllerIndex].outOfRotationTime);

        transform.parent = controller.parallaxLayers[(int)parallaxLayer];
        outOfRotation = false;

    }
}
