/*
 * Scrolls the texture offset of the renderer's second material over time. The offset comes from
 * two animation curves evaluated at the game time, with tiling held at 1.
 */
using UnityEngine;

public sealed class TentacleEyeAnimation : MonoBehaviour
{
    public float              xMultiplier = 1;
    public float              yMultiplier = 1;
    public AnimationCurve xCurve;
    public AnimationCurve yCurve;
    
    private SkinnedMeshRenderer skinnedMeshRenderer;
    private Material            mat;
    
    // Start is called before the first frame update
    void Start ()
    {
        skinnedMeshRenderer = GetComponent<SkinnedMeshRenderer>();
        // Renderer.materials returns instances owned by this renderer, so the offset changes do
        // not reach other renderers that share the material.
        mat                 = skinnedMeshRenderer.materials[1];
    }

    // Update is called once per frame
    void Update ()
    {
        var offsetX  = xCurve.Evaluate(Time.time) * xMultiplier;
        var offsetY  = yCurve.Evaluate(Time.time) * yMultiplier;
        // The first two components are tiling and the last two are offset. For example, an xCurve
        // value of 0.2 with xMultiplier 2 gives an x offset of 0.4.
        var tilingOffset = new Vector4(1,1,offsetX, offsetY);
        mat.SetVector("_MainTex2_ST", tilingOffset);
    }
}
