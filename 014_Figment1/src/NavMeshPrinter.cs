using UnityEngine;

/// <summary>
/// Spawns one gizmo object per navmesh vertex, named by its index, so the graph can be viewed in
/// the editor.
/// </summary>
public sealed class NavMeshPrinter : MonoBehaviour
{
	private void Start()
	{
		for (int i = 0; i < NavMeshManager.VertexCount; i++)
		{
			Transform transform = new GameObject(i.ToString(), typeof(NavMeshVertexPrinter)).transform;
			NavMeshVertexPrinter component = transform.GetComponent<NavMeshVertexPrinter>();
			component.vertex = NavMeshManager.GetVertex(i);
			transform.position = component.vertex.Position;
			transform.SetParent(base.transform);
		}
	}
}
