using UnityEngine;

[System.Serializable]
public sealed class Direction
{
    public Transform target;
    public Transform[] gasClouds;
}

/// <summary>
/// Turns toward targets via SendMessage calls and switches gas clouds per direction; wings spin
/// only while activated.
/// </summary>
public class WindmillMockup : MonoBehaviour
{
    public enum RotationAxis { X = 1, Y = 2, Z = 3 }; //Allows for rotation along defined axes

    public bool activated = false;
    public Transform target;

    public Direction[] directions;
    private int curDirection = 0;

    //INIT ROTATIONS
    Vector3 initRot;
    Vector3 destRot;
    Vector3 curRot; //Curent rotation (updated for lerping 'between it and dest rot')

    public bool turnable = true;
    public float speed = 1; //speed in radians per second

    public Transform[] wings; //Wings of the current object

    //Wing Speed
    public float wingSpeed = 90; //speed in degrees (should be angle between 2 existing wings)

    public RotationAxis wingRotationAxis = RotationAxis.X; //X = 1, Y = 2, Z = 3

    private Vector3 _wingRotationAxis; //Local axis to rotate on
	
	void Start ()
    {
        if (wings.Length == 0)
        {
            // With no wings assigned, the first descendant named "Wings", or the object itself,
            // becomes the only wing.
            Transform foundWings = transform.Search("Wings");
            if (foundWings != null)
            {
                wings = new[] { foundWings };
            }
        }
        switch(wingRotationAxis)
        {
            case RotationAxis.X: //Rotate around the local x axis
                _wingRotationAxis = new Vector3(1, 0, 0);
                break;
            case RotationAxis.Y: //Rotate around the local y axis
                _wingRotationAxis = new Vector3(0, 1, 0);
                break;
            case RotationAxis.Z: //Rotate around local z axis
                _wingRotationAxis = new Vector3(0, 0, 1);
                break;
            default:
                _wingRotationAxis = new Vector3(0, 0, 0);
                break;
        }
        initRot = this.transform.forward;
        // destRot is fixed at start from the target's position then; later target movement is
        // ignored by TurnIn.
        destRot = target.position - transform.position;
        curRot = initRot;
    }

    void Update()
    {
        float step = speed * Time.deltaTime; //Generate steps from speed to rotate each frame
        // Rotates at most speed radians per second toward curRot; zero magnitude delta means no
        // length change.
        Vector3 newDir = Vector3.RotateTowards(transform.forward, curRot, step, 0);
        transform.rotation = Quaternion.LookRotation(newDir);

        if (activated) //Animate the wings
        {
            foreach (Transform wing in wings)
            {
                // wingSpeed is in degrees per second about the chosen local axis; the default case
                // leaves the wings still.
                wing.Rotate(_wingRotationAxis * wingSpeed * Time.deltaTime);
            }
        }
    }

    //Custom SendMessages:
    void TurnIn()
    {
        curRot = destRot;
    }

    void TurnOut()
    {
        curRot = initRot;
    }

    void ToggleRotation()
    {
        curDirection++;
        // Wraps to 0 after the last direction, cycling through all of them; an empty array throws
        // on the index.
        if (curDirection > (directions.Length - 1)) //If we go out of index or more, reset to 0
        {
            curDirection = 0;
        }
        curRot = directions[curDirection].target.position - transform.position;
        //Update gas as well
        UpdateGas();
    }

    void UpdateGas()
    {
        // First every cloud is activated, then only the current direction's clouds are set
        // opposite to the windmill's state.
        foreach (Direction d in directions)
        {
            foreach (Transform g in d.gasClouds)
            {
                g.SendMessage("Activate");
            }
        }
        foreach (Transform g in directions[curDirection].gasClouds)
        {
            if (activated)
            {
                g.SendMessage("Deactivate"); //If currently activated, means we are actually supposed to shut it down
            }
            else g.SendMessage("Activate");
        }
    }

    void Activate()
    {
        activated = true;
        UpdateGas();
    }

    void Deactivate()
    {
        activated = false;
        UpdateGas();
    }
}
