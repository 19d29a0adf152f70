/*
 * Collects mesh data in lists that callers fill directly, plus triangles added as index triples,
 * and turns it into a Unity Mesh in CreateMesh. The lists are not cleared afterwards, so a second
 * call builds everything added so far.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public sealed class MeshBuilder
{
    private List<Vector3> m_Vertices = new List<Vector3>();
    public List<Vector3> Vertices
    {
        get
        {
            return m_Vertices;
        }
    }

    private List<Vector3> m_Normals = new List<Vector3>();
    public List<Vector3> Normals
    {
        get
        {
            return m_Normals;
        }
    }
    
    private List<Vector2> m_UVs = new List<Vector2>();
    public List<Vector2> UVs
    {
        get
        {
            return m_UVs;
        }
    }

    private List<int> m_Indices = new List<int>();

    public void AddTriangle(int index0, int index1, int index2)
    {
        m_Indices.Add(index0);
        m_Indices.Add(index1);
        m_Indices.Add(index2);
    }

    public Mesh CreateMesh()
    {
        Mesh mesh = new Mesh();
        mesh.vertices = m_Vertices.ToArray();
        // Vertices go in before triangles so Unity can check every index against the vertex count.
        mesh.triangles = m_Indices.ToArray();
        // Normals and UVs are applied only when there is exactly one per vertex; otherwise the
        // mesh is left without them.
        if (m_Normals.Count == m_Vertices.Count)
        {
            mesh.normals = m_Normals.ToArray();
        }
        
        if (m_UVs.Count == m_Vertices.Count)
        {
            mesh.uv = m_UVs.ToArray();
        }
        mesh.RecalculateBounds();
        return mesh;
    }
}
