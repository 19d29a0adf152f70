/*
 * When selected in the editor, draws the vertex as a sphere, red for a border vertex and green
 * otherwise, with yellow lines to each neighbour.
 */
using UnityEngine;

public sealed class NavMeshVertexPrinter : MonoBehaviour
{
	public NavMeshVertex vertex;

	private void OnDrawGizmosSelected()
	{
		if (vertex != null)
		{
			Gizmos.color = ((!vertex.IsBorderVertex) ? Color.green : Color.red);
			Gizmos.DrawSphere(vertex.Position, 0.1f);
			Gizmos.color = Color.yellow;
			for (int i = 0; i < vertex.Count; i++)
			{
				Gizmos.DrawLine(vertex.Position, vertex[i].Position);
			}
		}
	}
}
