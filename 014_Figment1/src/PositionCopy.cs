/*
 * Makes this object follow a target's world position each `Update` or `FixedUpdate`, or the object
 * tagged Player when `copyPlayerTransform` is set. `Move` can blend each axis between the object's
 * starting position and the target. The result is applied through `Rigidbody.MovePosition` when
 * requested and available, else through the transform.
 */
using UnityEngine;
using ZaldeLix.Utility;

public sealed class PositionCopy : MonoBehaviour
{
    public Transform positionToCopy;
    public bool useFixedUpdate = false;
    public bool useRigidbody = false;
    public bool copyPlayerTransform = false;
    public bool onlyY = false;
    public float xzInfluence;
    public bool useVectorInfluence = false;
    public Vector3 vectorInfluence = Vector3Utility.one;

    private Rigidbody rigidbody;
    private Vector3 origPos;

    void Start()
	{
        // The starting local position is the anchor for the per-axis blends in `Move`.
        origPos = transform.localPosition;

        if (GetComponent<Rigidbody>() != null)
        {
            rigidbody = GetComponent<Rigidbody>();
        }

        if (copyPlayerTransform == true)
        {
            GameObject player = GameObject.FindGameObjectWithTag("Player");
            // With no Player object, the target stays null and both update methods skip `Move`.
            positionToCopy = player != null ? player.transform : null;
            if (positionToCopy == null)
            {
                Debug.Log("Player not found");
            }
        }
    }
	
	void Update ()
	{
        // Exactly one of `Update` and `FixedUpdate` moves the object, chosen by `useFixedUpdate`.
        if (!useFixedUpdate)
        {
            if (positionToCopy != null)
            {
                Move();
            }
        }   
	}

    private void FixedUpdate()
    {
        if (useFixedUpdate)
        {
            if (positionToCopy != null)
            {
                Move();
            }
        }
    }

    private void Move()
    {
        Vector3 pos = positionToCopy.position;
        if (onlyY)
        {

            Vector3 localPos;
            if (transform.parent != null)
            {
                // origPos is a local position, so it is converted through the parent. Without a
                // parent, it is already a world position.
                localPos = transform.parent.LocalToWorld(origPos);
            }
            else
            {
                localPos = origPos;
            }

            // Y always follows the target; x and z lerp from the anchor by `xzInfluence`. With
            // anchor x 2, target x 6 and influence 0.25, x becomes 3.
            pos = new Vector3(Mathf.Lerp(localPos.x, pos.x, xzInfluence), pos.y, Mathf.Lerp(localPos.z, pos.z, xzInfluence));

        }

        // Runs after the `onlyY` blend, so with both set it blends the already blended position. A
        // component of 1 follows the target on that axis, and 0 keeps the anchor.
        if (useVectorInfluence)
        {
            Vector3 localPos;
            if (transform.parent != null)
            {
                localPos = transform.parent.LocalToWorld(origPos);
            }
            else
            {
                localPos = origPos;
            }
            pos = new Vector3(Mathf.Lerp(localPos.x, pos.x, vectorInfluence.x), Mathf.Lerp(localPos.y, pos.y, vectorInfluence.y), Mathf.Lerp(localPos.z, pos.z, vectorInfluence.z));
        }

        // The `Rigidbody` path is used only when both the flag is set and a body was found at
        // `Start`.
        if (useRigidbody == true && rigidbody != null)
        {
            rigidbody.MovePosition(pos);
        }
        else
        {
            transform.position = pos;
        }
    }
}
