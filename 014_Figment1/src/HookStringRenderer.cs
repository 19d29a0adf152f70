/*
 * Each LateUpdate copies the world positions of stringPoints into the LineRenderer. It also
 * scrolls the material's main texture horizontally by the polyline's total length. The vertex
 * count is fixed once in Start from the array length.
 */
using UnityEngine;

public sealed class HookStringRenderer : MonoBehaviour
{
    #region Fields

    public Transform[] stringPoints;
    public float textureScale = 1;

    private LineRenderer cachedLineRenderer;
    private Material cachedMaterial;

    #endregion Fields

    #region Functions

    // Use this for initialization
    void Start()
    {
        cachedLineRenderer = GetComponent<LineRenderer>();

        cachedLineRenderer.SetVertexCount(stringPoints.Length);

        cachedMaterial = cachedLineRenderer.material;
    }

    void LateUpdate()
    {
        for (int i = 0; i < stringPoints.Length; i++)
        {
            cachedLineRenderer.SetPosition(i, stringPoints[i].position);
        }

        cachedMaterial.SetTextureOffset("_MainTex", new Vector2(GetStringLength(), 1));
    }

    private float GetStringLength()
    {
        float length = 0;

        for (int i = 0; i < stringPoints.Length - 1; i++)
        {
            // Adds up segment lengths: points at x 0, 3 and 7 give 3 + 4 = 7. With fewer than two
            // points the loop never runs and the length is 0.
            length += (stringPoints[i].position - stringPoints[i + 1].position).magnitude;
        }

        return length;
    }
    #endregion Functions
}
