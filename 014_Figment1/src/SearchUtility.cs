/*
 * Finds the first position a selector accepts, trying the origin first and then rings of evenly
 * spaced points rotated around Vector3Utility.up, starting from forward.
 */
using System;
using ZaldeLix.Utility;
using UnityEngine;

public static class SearchUtility
{

    public static bool PositionCircleSearch(Func<Vector3, bool> selector, float radius, int angleSegmentCount, int radiusSegmentCount, out Vector3 position)
    {
        position = Vector3Utility.zero;
        if (selector(position))
        {
            return true;
        }

        radiusSegmentCount = Mathf.Max(0, radiusSegmentCount);
        angleSegmentCount = Mathf.Max(0, angleSegmentCount);

        // Ring spacing: radius 2 with 4 radius segments gives rings at 0.5, 1, 1.5 and 2; with 0
        // segments no ring is tried and the search returns false.
        float deltaRadius = radius / radiusSegmentCount;

        for (int r = 1; r < radiusSegmentCount + 1; r++)
        {
            float angle = 0;
            float magnitude = r * deltaRadius;
            for (int angleIndex = 0; angleIndex < angleSegmentCount; angleIndex++)
            {
                position = Quaternion.AngleAxis(angle, Vector3Utility.up) * (Vector3Utility.forward * magnitude);
                if (selector(position))
                {
                    return true;
                }
                angle += 360f / angleSegmentCount;
            }
        }
        return false;
    }
}
