/*
 * Animates one float shader property between minValue and maxValue by moving t towards a target
 * given to SetTargetT, shaping t through an in or out curve. Update steps t in scaled time, and
 * Set writes the curved, lerped value to every material of the renderer.
 */
using UnityEngine;
using ZaldeLix.Utility;

public sealed class ShaderFloatLerp : MonoBehaviour
{
    [Tooltip("The renderer containing the material with the property to set.")]
    public new Renderer renderer;

    [Tooltip("The name of the shader property to set.")]
    public string shaderProperty;

    [Tooltip("Value the float will be set to when t = 0.")]
    public float minValue;

    [Tooltip("Value the float will be set to when t = 1.")]
    public float maxValue;

    [Tooltip("The curve to use when moving from t = 0 to t = 1.")]
    public ExtendedCurve curveIn;

    [Tooltip("The duration in seconds to move from t = 0 to t = 1.")]
    public float durationIn;

    [Tooltip("The curve to use when moving from t = 1 to t = 0.")]
    public ExtendedCurve curveOut;

    [Tooltip("The duration in seconds to move from t = 1 to t = 0.")]
    public float durationOut;


    private int property;

    private Material[] materials;

    private float t;
    private float targetT;

    private float Speed
    {
        get
        {
            // Rate of change of t per second: durationIn 0.5 gives 2, so t goes from 0 to 1 in
            // half a second; any nonzero target uses durationIn.
            return 1 / (targetT != 0 ? durationIn : durationOut);
        }
    }

    public ExtendedCurve Curve
    {
        get
        {
            // The out curve is used only when the target is exactly 0.
            if (targetT == 0f)
            {
                return curveOut;
            }
            else
            {
                return curveIn;
            }
        }
    }

    public float TargetT
    {
        get
        {
            return targetT;
        }
    }

    private void Awake()
    {
        if (renderer == null)
        {
            materials = new Material[0];
        }
        else
        {
            // Renderer.materials returns this renderer's own material instances, so values set
            // here do not reach other renderers sharing the material.
            materials = renderer.materials;
        }
        property = Shader.PropertyToID(shaderProperty);

        // Starts with t and its target both at 0, so nothing moves until SetTargetT is called.
        Set(0f);
    }

    void Update()
    {
        if (t == targetT)
        {
            return;
        }
        Set(Mathf.MoveTowards(t, targetT, Speed * Time.deltaTime));
    }

    /// <summary>
    /// Set to specific t and applies to material
    /// </summary>
    public void Set(float t)
    {
        this.t = t;
        for (int m = 0; m < materials.Length; m++)
        {
            materials[m].SetFloat(property, Mathf.Lerp(minValue, maxValue, Curve.Get(t)));
        }
    }

    /// <summary>
    /// Sets the t to move towards over time
    /// </summary>
    public void SetTargetT(float targetT)
    {
        this.targetT = targetT;
    }
}
