/*
 * Saves and restores every blend shape weight of the SkinnedMeshRenderer on the same object.
 * GetState writes a pair of flags for each blend shape, then raw floats only for weights that are
 * not exactly 0 or 1. SetState reads all the flags first, then consumes one float for each
 * unflagged shape in index order, so both sides must see the same blend shape count. BlendNames
 * reads names straight from the mesh and does not depend on Awake having run.
 */
using ZaldeLix.Identifiable;
using ZaldeLix.State;
using UnityEngine;

/// <summary>
/// Project-specific SkinnedMeshRenderer state storage that is optimized to compress into 1bit when blend shape value is either 0 or 1.
/// </summary>
[RequireComponent(typeof(SkinnedMeshRenderer))]
public sealed class ControlledSkinnedMeshRenderer : ErrorLessStateBehaviour
{
    private SkinnedMeshRenderer skinnedMeshRenderer;
    private Mesh sharedMesh;
    private string[] blendNames;

    /// <summary>
    /// weightBuffer holds the weights read during GetState, and weightCompressBuffer holds two
    /// flags per blend shape: at i*2 (the weight is exactly 0 or 1) and at i*2+1 (the weight is
    /// non-zero).
    /// </summary>
    private float[] weightBuffer;
    private bool[] weightCompressBuffer;

    /// <summary>
    /// Returns blend shape names that are written on the skinned mesh renderer.
    /// </summary>
    public string[] BlendNames {
        get {
            bool refreshBlendNames = false;
            var skinnedMeshRenderer = GetComponent<SkinnedMeshRenderer>();
            // A fresh GetComponent result that differs from the cached renderer forces the names
            // to be rebuilt, and it also replaces the renderer that Awake cached.
            if (this.skinnedMeshRenderer != skinnedMeshRenderer) {
                this.skinnedMeshRenderer = skinnedMeshRenderer;
                refreshBlendNames = true;
            }

            if (blendNames == null)
                refreshBlendNames = true;

            if (refreshBlendNames) {
                // With no renderer the names become an empty array rather than null, so later
                // reads rebuild them only once a different renderer is found.
                if (this.skinnedMeshRenderer == null) {
                    blendNames = new string[] { };
                } else {
                    Mesh sharedMesh = this.skinnedMeshRenderer.sharedMesh;
                    blendNames = new string[sharedMesh.blendShapeCount];
                    for (int i = 0; i < sharedMesh.blendShapeCount; i++) {
                        blendNames[i] = sharedMesh.GetBlendShapeName(i);
                    }
                }
            }

            return blendNames;
        }
    }

    private void Awake()
    {
        skinnedMeshRenderer = GetComponent<SkinnedMeshRenderer>();
        sharedMesh = skinnedMeshRenderer.sharedMesh;

        weightBuffer = new float[sharedMesh.blendShapeCount];
        // Both buffers are sized from the mesh cached here, so state written for one blend shape
        // count can be read back only by an object with the same count.
        weightCompressBuffer = new bool[sharedMesh.blendShapeCount * 2];
    }

    /// <summary>
    /// Sets blend shape weight with identical semantics as the SkinnedMeshRenderer.SetBlendShapeWeight
    /// </summary>
    public void SetBlendShapeWeight(int index, float value) => skinnedMeshRenderer.SetBlendShapeWeight(index, value);

    /// <summary>
    /// Gets blend shape weight with identical semantics as the SkinnedMeshRenderer.GetBlendShapeWeight
    /// </summary>
    public float GetBlendShapeWeight(int index) => skinnedMeshRenderer.GetBlendShapeWeight(index);

    public override void SetState(IReader reader)
    {
        int blendShapeCount = sharedMesh.blendShapeCount;

        // The whole flag array is read in one call, before any float, matching the order in which
        // GetState writes them.
        reader.Read(weightCompressBuffer);

        for (int i = 0; i < blendShapeCount; i++) {
            float value;
            if (weightCompressBuffer[i * 2]) {
                value = weightCompressBuffer[i * 2 + 1] ? 1 : 0;
            } else {
                value = reader.ReadSingle();
            }

            skinnedMeshRenderer.SetBlendShapeWeight(i, value);
        }
    }

    public override void GetState(IWriter writer)
    {
        int blendShapeCount = sharedMesh.blendShapeCount;

        for (int i = 0; i < blendShapeCount; i++) {
            weightBuffer[i] = skinnedMeshRenderer.GetBlendShapeWeight(i);
            // Example: weights 0, 1 and 0.5 give the flags true,false, true,true, false,true,
            // followed by the single float 0.5. Reading them back sets 0 and 1 from the flags,
            // then reads 0.5 for the third shape.
            weightCompressBuffer[i * 2] = weightBuffer[i] == 0f || weightBuffer[i] == 1f;
            weightCompressBuffer[i * 2 + 1] = weightBuffer[i] != 0f;
        }

        writer.Write(weightCompressBuffer);

        for (int i = 0; i < blendShapeCount; i++) {
            if (!weightCompressBuffer[i * 2]) {
                writer.Write(weightBuffer[i]);
            }
        }
    }
}
