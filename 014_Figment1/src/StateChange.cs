/*
 * Asset that pairs a target state behaviour with an integer state value; it holds data only.
 */
using ZaldeLix.Identifiable;
using UnityEngine;

public sealed class StateChange : ScriptableObject
{
    public ErrorLessStateBehaviour targetScript;
    public int targetState;
}
