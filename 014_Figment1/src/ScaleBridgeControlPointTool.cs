/*
 * Generates control points at runtime or in edit mode by sampling evenly along the straight line
 * from trackStart to trackEnd, and stores them in the TrainTrackPath arrays under two parents. The
 * coroutine sets the animator's DirectionState to 1 and waits a second. It then places two
 * endpoint points under controlPointsUp, switches DirectionState to 2, and places
 * amountOfControlPoints points under controlPointsDown, pausing briefly between each one.
 */
using System.Collections;
using UnityEngine;
using ZaldeLix.Utility;

[ExecuteInEditMode]
public sealed class ScaleBridgeControlPointTool : MonoBehaviour
{
    public int amountOfControlPoints;

    [Space]
    public Transform trackStart;
    public Transform trackEnd; 
    
    [Space]
    public Transform controlPointsUp;
    public Transform controlPointsDown;

    public Animator animator;
    
    public void GenerateControlPoints()
    {
        StartCoroutine(coGenerateControlPoints());
    }

    IEnumerator coGenerateControlPoints()
    {
        animator.SetInteger("DirectionState", 1);
        yield return new WaitForSeconds(1f);

        CreateControlPoint(1, 0f, controlPointsUp);
        CreateControlPoint(2, 1f, controlPointsUp);
        animator.SetInteger("DirectionState", 2);

        for (int i = 0; i <= amountOfControlPoints-1; i++)
        {
            // Points are spaced evenly from 0 to 1 inclusive. With amountOfControlPoints at 5, t
            // takes the values 0, 0.25, 0.5, 0.75 and 1.
            float t = 1f/(amountOfControlPoints - 1f) * i;
            CreateControlPoint(i + 1, t, controlPointsDown);
            yield return new WaitForSeconds(1f/ (amountOfControlPoints));
        }
    }

    void CreateControlPoint(int i, float t, Transform parent)
    {
        GameObject prefab = new GameObject(i.ToString("D2"));
        
        Vector3 position = Vector3.Lerp(trackStart.position, trackEnd.position, t);
        Debug.Log(t + " " + position);

        var newObject = Instantiate(prefab, position, QuaternionUtility.identity);
        newObject.name = i.ToString("D2");
        newObject.transform.SetParent(parent);
        // Point i goes into slot i-1, so the parent must have a TrainTrackPath whose controlPoints
        // array already holds at least i entries.
        parent.GetComponent<TrainTrackPath>().controlPoints[i-1] = newObject.transform;
    }
}
