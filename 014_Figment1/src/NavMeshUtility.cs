using ZaldeLix.Utility;
using UnityEngine;
using UnityEngine.AI;

public static class NavMeshUtility 
{
    /// <summary>
    /// Gets closest position on navmesh to requested position
    /// </summary>
    /// <param name="position"></param>
    /// <returns></returns>
    public static Vector3 GetClosestPosition(Vector3 position, int areaMask = NavMesh.AllAreas)
    {
        // Searches outward with a growing radius instead of one large search, so nearby hits are
        // found cheaply first.
        NavMeshHit hit;
        // See https://docs.unity3d.com/ScriptReference/AI.NavMesh.SamplePosition.html
        const float distanceGrowthFactor = 2;
        const int maxAttempts = 10;

        float sampleDistance = 0.2f;
        for (int i = 0; i < maxAttempts; i++)
        {
            if (NavMesh.SamplePosition(position, out hit, sampleDistance, areaMask))
            {
                return hit.position;
            }
            // Radius doubles each try: 0.2, 0.4, 0.8 up to 0.2 * 2^9 = 102.4 after ten attempts.
            sampleDistance *= distanceGrowthFactor;
        }
        
        Log.ErrorNoContext("Couldn't find navmesh position for {0}", position);
        // A failure returns the origin, which callers cannot tell apart from a real hit at the
        // origin.
        return Vector3Utility.zero;
    }

    /// <summary>
    /// Returns true if you can reach your destination from origin using navmesh
    /// </summary>
    /// <param name="origin"></param>
    /// <param name="destination"></param>
    /// <param name="areaMask"></param>
    /// <returns></returns>
    public static bool CanReach(Vector3 origin, Vector3 destination, int areaMask = NavMesh.AllAreas)
    {
        NavMeshHit hit;
        // A raycast that hits no navmesh edge means a straight walkable line exists between the
        // points.
        return !NavMesh.Raycast(origin, destination, out hit, areaMask);
    }
}
