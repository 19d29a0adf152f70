using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using ZaldeLix.Utility;

/// <summary>
///     A holder class for <see cref="BezierLine" />s
/// </summary>
public sealed class OrbPaths : MonoBehaviour
{
    public List<BezierLine> paths;
    public SequenceMode pathSequenceMode;

    public Sequence<BezierLine> pathSequence;
    
    /// <summary>
    ///     Gets the path for the next <see cref="Orb" />
    /// </summary>
    public BezierLine GetPath()
    {
        return pathSequence.Get(pathSequenceMode);
    }

    public void Awake()
    {
        // The serialized list is replaced by the child BezierLines at Awake.
        paths = GetComponentsInChildren<BezierLine>().ToList();
        // The inspector mode is passed here and again on every Get call.
        pathSequence = new Sequence<BezierLine>(paths, pathSequenceMode);
    }
}
