/*
 * Writes one shader property, chosen by type and name, into a renderer's MaterialPropertyBlock, so
 * the value applies to that renderer without changing the shared material. It runs once from
 * Awake, also in edit mode, and falls back to the object's own Renderer when none is assigned.
 */
using UnityEngine;

[ExecuteInEditMode]
public sealed class SetMaterialPropertyBlock : MonoBehaviour
{
    public enum MaterialDataType
    {
        Color,
        Float,
        Int,
        Matrix,
        Texture,
        Vector
    }

    public MaterialDataType matData;
    public string propertyName;
    public Renderer rendererToAffect;

    public Color _color;
    public float _float;
    public int _int;
    public Matrix4x4 _matrix;
    public Texture2D _texture;
    public Vector4 _vector;
    public bool floatRange;
    public float floatRangeMin = 0;
    public float floatRangeMax = 1;
    MaterialPropertyBlock _propBlock;

    // Use this for initialization
    void Awake()
    {
        Init();

        if (rendererToAffect == null)
        {
            // Reached only when no renderer was assigned and the object has none of its own
            // either.
            Debug.Log("There is no renderer on this GameObject to fall back to, please assign a renderer");
        }
    }

    void Init()
    {
        if (rendererToAffect == null && GetComponent<Renderer>() != null)
        {
            rendererToAffect = GetComponent<Renderer>();
            _propBlock = new MaterialPropertyBlock();
        }

        SetMaterialProperty();
    }

    void SetMaterialProperty()
    {
        if (rendererToAffect == null)
        {
            return;
        }

        if (_propBlock == null)
        {
            _propBlock = new MaterialPropertyBlock();
        }

        // The block is read back first so properties already set on the renderer survive; only
        // propertyName is overwritten.
        rendererToAffect.GetPropertyBlock(_propBlock);
        switch (matData)
        {
            case MaterialDataType.Color:
                _propBlock.SetColor(propertyName, _color);
                break;

            case MaterialDataType.Float:
                _propBlock.SetFloat(propertyName, _float);
                break;

            case MaterialDataType.Int:
                // The int is stored through SetFloat, as a float of the same value.
                _propBlock.SetFloat(propertyName, _int);
                break;

            case MaterialDataType.Matrix:
                _propBlock.SetMatrix(propertyName, _matrix);
                break;

            case MaterialDataType.Texture:
                _propBlock.SetTexture(propertyName, _texture);
                break;

            case MaterialDataType.Vector:
                _propBlock.SetVector(propertyName, _vector);
                break;
        }

        rendererToAffect.SetPropertyBlock(_propBlock);
    }

    public void DebugWebs()
    {
        Debug.LogError("Set material property");
    }
}
