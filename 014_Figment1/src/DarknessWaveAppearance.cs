/*
 * Drives the wave's shader. Up to two blocker transforms feed per-renderer material properties
 * with their X and Z positions and inverse scales, and the Y rotation is sent in radians each
 * frame. Setup must run before Update does anything, since it caches the child renderers and
 * builds the property names. The fade value passes straight to the interpolator through SetT.
 */
using UnityEngine;

using ZaldeLix.Utility;

public sealed class DarknessWaveAppearance : MonoBehaviour
{
    /// <summary>
    /// The shader has two blocker slots; any further blockers in the data are ignored.
    /// </summary>
    private const int MAX_BLOCKERS = 2;

    public Transform shadow;
    public TInterpolator interpolator;

    Transform[] blockers = new Transform[MAX_BLOCKERS];
    string[] blockerVarNames = new string[MAX_BLOCKERS];
    string[] scaleNames = new string[MAX_BLOCKERS];
    float[] scale = new float[MAX_BLOCKERS];
    [SerializeField]
    Mesh lowQualityWave;
    private MeshRenderer[] mRenderers;
    private MeshFilter meshFilter;
    private bool initialized = false;

    public void Setup(Transform[] blockers, float[] scale, Vector2 size, float shadowOffset)
    {
        Initialize();
        // All blocker slots are zeroed first, so a slot this Setup leaves empty keeps no position
        // from an earlier wave.
        SetVectors(true);

        if (shadow != null)
        {
            shadow.position = transform.position - Vector3Utility.up * shadowOffset;
        }

        for (int i = 0; i < MAX_BLOCKERS; i++)
        {
            if (blockers == null || i >= blockers.Length)
                this.blockers[i] = null;
            else
                this.blockers[i] = blockers[i];

            if (scale == null || i >= scale.Length)
                this.scale[i] = 1f;
            else
                this.scale[i] = scale[i];
        }

        for (int i = 0; i < MAX_BLOCKERS; i++)
        {
            if (this.blockers[i] != null)
            {
                for (int j = 0; j < mRenderers.Length; j++)
                {
                    // The shader gets the reciprocal, so a scale of 2 is sent as 0.5.
                    // Renderer.material gives each renderer its own material copy, so these values
                    // stay on this wave.
                    mRenderers[j].material.SetFloat(scaleNames[i], 1f / (this.scale[i]));
                }
            }
        }

        // Size X and Y become the local X and Z scale, while Y stays 1.
        transform.localScale = new Vector3(size.x, 1f, size.y);
    }

    public void SetT(float t)
    {
        interpolator.SetT(t);
    }

    private void Initialize()
    {
        if (!initialized)
        {
            mRenderers = GetComponentsInChildren<MeshRenderer>();

            // The low quality mesh is swapped in once, on the first Setup.
            if (SaveManager.Configuration.LowQualityDarknessWaves)
            {
                meshFilter = GetComponent<MeshFilter>();
                meshFilter.mesh = lowQualityWave;
            }

            for (int i = 0; i < MAX_BLOCKERS; i++)
            {
                blockerVarNames[i] = "_BoxPos" + (i + 1).ToString();
                scaleNames[i] = "_BoxScale" + (i + 1).ToString();
            }

            initialized = true;
        }
    }

    private void Update()
    {
        SetVectors();
    }

    private void SetVectors(bool reset = false)
    {
        if (initialized)
        {
            for (int i = 0; i < MAX_BLOCKERS; i++)
            {
                if (blockers[i] != null && !reset)
                {
                    Vector3 p = blockers[i].position;

                    for (int j = 0; j < mRenderers.Length; j++)
                    {
                        // World X and Z go into the first two components, with W set to 1 to mark
                        // the slot as used; empty slots get all zeros.
                        mRenderers[j].material.SetVector(blockerVarNames[i], new Vector4(p.x, p.z, 0f, 1f));
                    }
                }
                else
                {
                    for (int j = 0; j < mRenderers.Length; j++)
                    {
                        mRenderers[j].material.SetVector(blockerVarNames[i], new Vector4(0f, 0f, 0f, 0f));
                    }
                }
            }

            for (int j = 0; j < mRenderers.Length; j++)
            {
                // Rotation around Y only, converted to radians.
                mRenderers[j].material.SetFloat("_Rotation", Mathf.Deg2Rad * transform.rotation.eulerAngles.y);
            }
        }

    }

    private Texture2D CreateTexFromGradient(Gradient g, int width)
    {
        Texture2D tex = new Texture2D(width, 1);
        tex.wrapMode = TextureWrapMode.Clamp;

        for (int i = 0; i < width; i++)
        {
            // Samples at i/width, so a width of 4 reads 0, 0.25, 0.5 and 0.75 and never reaches 1.
            tex.SetPixel(i, 1, g.Evaluate((1f / width) * i));
        }

        tex.Apply();

        return tex;
    }
}
