/*
 * A boundary-graph node holding a position, its neighbour vertices and a unit direction to each
 * neighbour. Neighbours can be set only once, and later SetNeighbors calls are ignored. The node
 * enumerates its neighbours. It counts as a border vertex when some neighbour shares at most one
 * common neighbour with it.
 */
using System.Collections;
using System.Collections.Generic;
using ZaldeLix.Utility;
using UnityEngine;

public sealed class NavMeshVertex : IEnumerable<NavMeshVertex>, IEnumerable
{
	private Vector3 position;

	private NavMeshVertex[] neighbors;

	private Vector3[] neighborDirections;

	private bool isBorderVertex;

	public Vector3 Position => position;

	public int Count => neighbors.Length;

	public NavMeshVertex this[int index] => neighbors[index];

	public bool IsBorderVertex
	{
		get
		{
			return isBorderVertex;
		}
		set
		{
			isBorderVertex = value;
		}
	}

	/// <summary>
	/// Leaves neighbours null, so Count, the indexer and enumeration all need SetNeighbors to have
	/// run first.
	/// </summary>
	public NavMeshVertex()
	{
	}

	public NavMeshVertex(Vector3 position)
	{
		this.position = position;
		neighbors = null;
		isBorderVertex = false;
	}

	public void SetNeighbors(NavMeshVertex[] neighbors)
	{
		if (this.neighbors != null)
		{
			return;
		}
		this.neighbors = neighbors;
		neighborDirections = new Vector3[neighbors.Length];
		for (int i = 0; i < neighborDirections.Length; i++)
		{
			neighborDirections[i] = neighbors[i].Position - Position;
			// A neighbour at the same position gives a zero-length vector, which stays zero after
			// Normalize.
			neighborDirections[i].Normalize();
		}
	}

	public void CalculateIsBorderVertex()
	{
		isBorderVertex = TestIsBorderVertex(this);
	}

	public bool GetClosestNeighborDirection(Vector3 direction, out Vector3 neighborDirection)
	{
		neighborDirection = Vector3Utility.zero;
		float bestDot = float.NegativeInfinity;
		for (int i = 0; i < neighborDirections.Length; i++)
		{
			float dot = Vector3.Dot(direction, neighborDirections[i]);
			if (dot > bestDot)
			{
				neighborDirection = neighborDirections[i];
				bestDot = dot;
			}
		}
		// Returns true when the best neighbour lies within 90 degrees of the given direction. For
		// direction (1,0,0) and neighbours along (0,0,1) and (-1,0,0), the dots are 0 and -1, so
		// the result is true. With no neighbours it returns false with a zero direction.
		return bestDot >= 0f;
	}

	public IEnumerator<NavMeshVertex> GetEnumerator()
	{
		foreach (NavMeshVertex neighbor in neighbors)
		{
			yield return neighbor;
		}
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return GetEnumerator();
	}

	private static bool TestIsBorderVertex(NavMeshVertex vertex)
	{
		for (int i = 0; i < vertex.Count; i++)
		{
			if (!HasMoreThanOneCommonNeighbor(vertex, vertex[i]))
			{
				return true;
			}
		}
		return false;
	}

	private static bool HasMoreThanOneCommonNeighbor(NavMeshVertex a, NavMeshVertex b)
	{
		// Vertices are compared by reference. The first shared neighbour drops the counter to 0
		// and the second drops it to -1, which returns true.
		int remaining = 1;
		for (int i = 0; i < a.Count; i++)
		{
			for (int j = 0; j < b.Count; j++)
			{
				if (a[i] == b[j] && --remaining < 0)
				{
					return true;
				}
			}
		}
		return false;
	}
}
