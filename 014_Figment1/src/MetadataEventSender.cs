/*
 * Invokes one of two inspector-wired UnityEvents depending on whether the serialized Metadata is a
 * subset of Version.Metadata, checking in Awake, Start, both or neither as set by a flags field.
 */
using ZaldeLix.Persistence;
using ZaldeLix.Utility;
using UnityEngine;
using UnityEngine.Events;
using Version = ZaldeLix.Versioning.Version;


public class MetadataEventSender : MonoBehaviour
{
    [SerializeField, EnumFlag]
    private EvaluationTime evaluationTime = EvaluationTime.OnStart;


    [Header("Evaluates if keys and values are in the build")]
    public Metadata data;

    [SerializeField]
    private UnityEvent onTrue;

    [SerializeField]
    private UnityEvent onFalse;

    private void Awake()
    {
        if ((evaluationTime & EvaluationTime.OnAwake) != 0)
        {
            Evaluate();
        }
    }

    private void Start()
    {
        if ((evaluationTime & EvaluationTime.OnStart) != 0)
        {
            Evaluate();
        }
    }

    private void Evaluate()
    {
        if (data.IsSubSetOf(Version.Metadata))
        {
            onTrue.Invoke();
        }
        else
        {
            onFalse.Invoke();
        }
    }

    /// <summary>
    /// Being flags, both bits can be set, so value 3 evaluates in Awake and again in Start, and 0
    /// never evaluates.
    /// </summary>
    [System.Flags]
    private enum EvaluationTime
    {
        OnAwake = 1,
        OnStart = 2
    }
}
