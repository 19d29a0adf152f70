/*
 * Pairs a TrainTrackPath with a track index and caches the path's position in
 * TrainManMovement.TrainTrackPaths. The lookup runs on first access, after which hasPathIndex
 * short-circuits it.
 */
using System;

[Serializable]
public sealed class TrackReference
{
    public TrainTrackPath path; //store
    public bool hasPathIndex;
    public int trackIndex; //store

    private int pathIndex; //cache

    public int PathIndex
    {
        get
        {
            if (!hasPathIndex)
            {
                pathIndex = TrainManMovement.TrainTrackPaths.IndexOf(path);
                hasPathIndex = true;
            }

            return pathIndex;
        }
    }
}
