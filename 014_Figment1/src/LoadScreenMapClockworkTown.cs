/*
 * Extends the load screen map with a second indicator for the train man. After the player's
 * transition is set up, it reads the train man's previous and current position variables and turns
 * each into a scene through a fixed table. It then picks a transition between them from its own
 * list and sets it up on the train man indicator, with the path hidden by default.
 */
using System.Collections.Generic;
using LinqExtensions;
using UnityEngine;

public class LoadScreenMapClockworkTown : LoadScreenMap
{
    [Header("TrainMan Transitions")]
    public bool hideTrainPath = true;
    public LoadScreenPlayerIndicator trainManIndicator;
    public List<Transition> trainManMapTransitions = new List<Transition>();

    /// <summary>
    /// Several position values share a scene; for example 3, 6 and 0 all map to W02_L01.
    /// </summary>
    private Dictionary<int, SceneIdentifier> trainVariableToSceneIdentifier = new Dictionary<int, SceneIdentifier>
    {
        {7, SceneIdentifier.W02_L05},
        {1, SceneIdentifier.W02_L02},
        {2, SceneIdentifier.W02_L04},
        {3, SceneIdentifier.W02_L01},
        {4, SceneIdentifier.W02_L03},
        {5, SceneIdentifier.W02_L02},
        {6, SceneIdentifier.W02_L01},
        {0, SceneIdentifier.W02_L01},
        {8, SceneIdentifier.W02_L05},
    };

    public override void Initialize(SceneInformation origin, SceneInformation destination)
    {
        base.Initialize(origin, destination);
        
        //HandleTrainTransition
        var trainManPosition = VariableManager.Get(Variable.W02_TrainManPositionID);
        var trainManPrevious = VariableManager.Get(Variable.W02_TrainManPositionIDPrevious);

        var transition = GetTrainTransition(trainManPrevious, trainManPosition);
        transition.SetUp(trainManIndicator, hideTrainPath);
        transitionList.Add(transition);
        trainManPrevious = trainManPosition;
    }

    public Transition GetTrainTransition(int last, int next)
    {
        // A value missing from the table leaves the identifier at its default.
        trainVariableToSceneIdentifier.TryGetValue(last, out var lastid);
        trainVariableToSceneIdentifier.TryGetValue(next, out var nextid);

        var pointA = new SceneInformation(lastid);
        var pointB = new SceneInformation(nextid);
        Transition bestTransition = null;

        // Equal positions skip the search and go straight to the frozen fallback.
        if (last != next)
        {
            bestTransition = BestMatch(trainManMapTransitions, pointA, pointB);
        }

        if (bestTransition == null || pointA.Equals(pointB))
        {
            // having no valid transition can mean one of two things:
            // 1. our destination is the same as our origin
            // 2. our destination is not compatïble with any of our paths and we should animate magic (this means a bug, though!)
            bestTransition = trainManMapTransitions.Where(t => (t.Contains(pointB))).FirstOrDefault();
            if (bestTransition == null)
            {
                Debug.Log("Absolutely no transitions were possible for playerneedle");
                bestTransition = trainManMapTransitions[0];
            }

            bestTransition.freezeEverything = true;
            // Both flags make SetUp place the indicator at the path end at once; freezing also
            // stops AdvanceT.
            bestTransition.standingStill = true;
            bestTransition.SetDirection(default, pointB);
        }
        else
        {
            bestTransition.SetDirection(pointA, pointB);
        }

        return bestTransition;
    }
}
