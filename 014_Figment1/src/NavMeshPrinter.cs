/*
 * On Start, creates one child object per navmesh vertex, named by its index and placed at the
 * vertex position, with a NavMeshVertexPrinter for gizmos.
 */
using UnityEngine;

public sealed class NavMeshPrinter : MonoBehaviour
{
	private void Start()
	{
		for (int i = 0; i < NavMeshManager.VertexCount; i++)
		{
			Transform vertexTransform = new GameObject(i.ToString(), typeof(NavMeshVertexPrinter)).transform;
			NavMeshVertexPrinter printer = vertexTransform.GetComponent<NavMeshVertexPrinter>();
			printer.vertex = NavMeshManager.GetVertex(i);
			vertexTransform.position = printer.vertex.Position;
			vertexTransform.SetParent(base.transform);
		}
	}
}
