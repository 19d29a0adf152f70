/*
 * Each frame sets one blend shape weight from the shared DialogueEventShaderCurve.InstanceVector.
 * The vector is dotted with vectorInfluence, and the result lerps unclamped between min and max.
 */
using UnityEngine;

public sealed class BlendShapeFromStaticVec4 : MonoBehaviour
{
    #region Fields

    public Vector4 vectorInfluence = new Vector4(1, 0, 0, 0);

    public float min, max = 100;
    public int blendIndex;

    private float lerpParam;

    private SkinnedMeshRenderer skinnedMesh;

    #endregion Fields

    #region Functions

    // Use this for initialization
    void Start()
    {
        skinnedMesh = GetComponent<SkinnedMeshRenderer>();
    }

    // Update is called once per frame
    void Update()
    {
        if (skinnedMesh != null)
        {
            Vector4 eventVector = DialogueEventShaderCurve.InstanceVector;
            // Dot product: eventVector (0.5,0,0,0) with the default influence gives 0.5, so the
            // weight is 50 with min 0 and max 100.
            lerpParam = eventVector.x * vectorInfluence.x + eventVector.y * vectorInfluence.y
                + eventVector.z * vectorInfluence.z + eventVector.w * vectorInfluence.w;
            skinnedMesh.SetBlendShapeWeight(blendIndex,
            Mathf.LerpUnclamped(min, max, lerpParam));
        }
    }
    #endregion Functions
}
