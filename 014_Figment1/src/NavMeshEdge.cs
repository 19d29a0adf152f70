/*
 * An undirected edge between two points: edges with the same endpoints in either order are equal.
 * The XOR hash ignores endpoint order, so both orders fall into the same dictionary bucket.
 */
using System;
using UnityEngine;

public struct NavMeshEdge : IEquatable<NavMeshEdge>
{
	public Vector3 First { get; private set; }

	public Vector3 Second { get; private set; }

	public NavMeshEdge(Vector3 first, Vector3 second)
	{
		this = default(NavMeshEdge);
		First = first;
		Second = second;
	}

	public static bool Equals(NavMeshEdge a, NavMeshEdge b)
	{
		// (A,B) against (B,A) fails the same-order test, then passes the swapped test, which
		// checks that A equals B's Second and B equals A's First.
		if (!Equals(a.First, b.First) || !Equals(a.Second, b.Second))
		{
			if (Equals(a.First, b.Second))
			{
				return Equals(a.Second, b.First);
			}
			return false;
		}
		return true;
	}

	private static bool Equals(Vector3 a, Vector3 b)
	{
		return a == b;
	}

	public override bool Equals(object obj)
	{
		if (!(obj is NavMeshEdge))
		{
			return false;
		}
		return Equals(this, (NavMeshEdge)obj);
	}

	public bool Equals(NavMeshEdge other)
	{
		return Equals(this, other);
	}

	public override int GetHashCode()
	{
		return First.GetHashCode() ^ Second.GetHashCode();
	}
}
