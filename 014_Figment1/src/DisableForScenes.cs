using ZaldeLix.Identifiable;
using ZaldeLix.State;
using ZaldeLix.Utility;
using System.Collections.Generic;
using UnityEngine;

public sealed class DisableForScenes : ErrorLessStateBehaviour, IActivationNode
{
    [Tooltip("List of scenes which should cause 'On Match Disable'-gameobjects to be disabled")]
    public List<SceneIdentifier> disableInScenes;

    [Tooltip("Targets to invoke when the current scene is one of the scenes specified in 'Disable In Scene'")]
    public BehaviourTriggerCollection onSceneMatch;

    [Tooltip("Gameobjects to disable when the scene matches one of the scenes in 'Disable In Scene'")]
    public List<GameObject> onMatchDisable;

    private bool isMatch;

    /// <summary>
    /// Stateless, so GetState and SetState have nothing to save.
    /// </summary>
    public override IIdentifiableStateType StateBehaviourType {
        get { return IIdentifiableStateType.NoSaveState; }
    }

    public IEnumerable<IActivationNode> Receivers {
        get { return onSceneMatch.Receivers; }
    }

    public Vector3 Position {
        get { return this.transform.position; }
    }

    #region Unity Methods
    // Set the reset values
    private void Reset()
    {
        // Add self to the objects disabled on a match
        onMatchDisable = new List<GameObject>();
        onMatchDisable.Add(this.gameObject);
    }

    // Non overriden from ErrorLessStateBehaviour
    // Run early since other objects need to register connections at Start
    private void Awake()
    {
        // The match is worked out once, in Awake, from the scene loaded at that time.
        isMatch = disableInScenes.AOTContains(SceneManager.Scene);
    }

    // For consistency with other Figment code, should have access to all components which may register connections at Awake within Start
    protected override void Start()
    {
        base.Start();

        // Subscribes before registering so the propagated callback cannot be missed. The handler
        // is never removed here.
        ActivatableManager.OnPropagated += HandlePropagated;
        ActivatableManager.RegisterSender(this);
    }
    #endregion

    #region Propagation
    /// <summary>
    /// Receivers always get the match state. Objects are only disabled on a match and never
    /// re-enabled here, and that can include this object itself by default.
    /// </summary>
    private void HandlePropagated()
    {
        // Send activation state to our connections
        onSceneMatch.Invoke(this, isMatch, 0);

        if (isMatch) {
            for (int i = 0; i < onMatchDisable.Count; i++) {
                onMatchDisable[i].SetActive(false);
            }
        }
    }

    public void Propagate()
    {
        onSceneMatch.Propagate(this, isMatch, 0);
    }
    #endregion

    public override void GetState(IWriter writer)
    {
    }

    public override void SetState(IReader reader)
    {
    }
}
