/*
 * Random helpers on UnityEngine.Random: a uniform point in a triangle or ring, a weighted coin
 * flip, and a random element of an array or list. All draws come from Unity's shared generator, so
 * results depend on its seed and call order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public static class RandomUtility
{
    public static Vector2 InsideTriangle(Vector2 a, Vector2 b, Vector2 c)
    {
        var s = Random.value;
        var t = Random.value;
        // Taking the square root of s spreads points evenly over the area instead of bunching them
        // near a.
        return (1f - Mathf.Sqrt(s)) * a + Mathf.Sqrt(s) * (1f - t) * b + Mathf.Sqrt(s) * t * c;
    }

    public static bool Outcome(float probability)
    {
        return Random.value < probability;
    }
    
    public static T GetRandom<T>(this T[] array)
    {
        return array[Random.Range(0, array.Length)];
    }

    public static T GetRandom<T>(this List<T> list)
    {
        return list[Random.Range(0, list.Count)];
    }

    public static Vector2 InsideRing(float innerRadius, float outerRadius)
    {
        var innerRadiusSquared = innerRadius * innerRadius;
        var outerRadiusSquared = outerRadius * outerRadius;
        
        // Drawing r² uniformly between the squared radii spreads points evenly by area, not
        // crowded at the inner edge.
        var r = Mathf.Sqrt(innerRadiusSquared + (outerRadiusSquared - innerRadiusSquared) * Random.value);
        var theta = 2 * Mathf.PI * Random.value;
 
        return new Vector2(r * Mathf.Cos(theta), r * Mathf.Sin(theta));
    }
}
