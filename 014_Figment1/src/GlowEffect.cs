/*
 * Camera image effect that adds glow to the rendered frame. Each frame a mask shader writes the
 * glow source into a quarter-size buffer, reading the render texture owned by
 * cameraReplacementShader as _Mask. Four-tap blur passes, blurIterations of them, then ping-pong
 * that buffer through temporary textures, and the result is composited over a copy of the frame.
 * Materials are built lazily from the assigned shaders and destroyed on disable. With
 * useCamSizeScaling, blur spread and glow intensity are rescaled from the orthographic size every
 * frame.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
[AddComponentMenu("Image Effects/Bloom and Glow/Glow (Deprecated)")]
public sealed class GlowEffect : MonoBehaviour
{
    public float glowIntensity = 1.5f;
    public float scaledGlowIntensity = 1.5f;
    public int blurIterations = 3;
    public float blurSpread = 0.7f;
    public float scaledBlurSpread = 1;
    public Color glowTint = new Color(1.0f, 1.0f, 1.0f, 0f);

    Vector2[][] fourTapOffsets;
    /// <summary>
    /// Built once, on first read, from blurIterations and scaledBlurSpread as they are at that
    /// moment. Each pass samples four diagonal taps at plus or minus off; a spread of 0.7 gives off
    /// = 0.5, 1.2 and 1.9.
    /// </summary>
    Vector2[][] FourTapOffsets
    {
        get
        {
            if (fourTapOffsets == null)
            {
                fourTapOffsets = new Vector2[blurIterations][];

                for (int i = 0; i < blurIterations; i++)
                {
                    float off = 0.5f + i * scaledBlurSpread;
                    fourTapOffsets[i] = new[]
                    {
                        new Vector2(off, off), new Vector2(-off, off), new Vector2(off, -off), new Vector2(-off, -off)
                    };
                }
            }
            return fourTapOffsets;
        }
    }

    Camera cachedCamera;
    public Camera CachedCamera
    {
        get
        {
            if (cachedCamera == null)
                cachedCamera = GetComponent<Camera>();
            return cachedCamera;
        }
    }

    private float CamSize
    {
        get { return CachedCamera.orthographicSize; }
    }

    private float SpreadMultiplier
    {
        get { 
            // Equals 1 at orthographic size 3.6; size 7.2 halves the blur spread and size 1.8
            // doubles it.
            return 3.6f / CamSize;
        }
    }

    public Shader compositeShader;
    Material m_CompositeMaterial = null;
    Material CompositeMaterial
    {
        get
        {
            if (m_CompositeMaterial == null)
            {
                // This and the other lazily built materials are hidden and not saved. OnDisable
                // destroys them, after which Unity's null check makes the getter build a new one.
                m_CompositeMaterial = new Material(compositeShader);
                m_CompositeMaterial.hideFlags = HideFlags.HideAndDontSave;
            }
            return m_CompositeMaterial;
        }
    }

    public Shader blurShader;
    Material m_BlurMaterial = null;
    Material BlurMaterial
    {
        get
        {
            if (m_BlurMaterial == null)
            {
                m_BlurMaterial = new Material(blurShader);
                m_BlurMaterial.hideFlags = HideFlags.HideAndDontSave;
            }
            return m_BlurMaterial;
        }
    }

    public Shader downsampleShader;
    Material m_DownsampleMaterial = null;
    Material DownsampleMaterial
    {
        get
        {
            if (m_DownsampleMaterial == null)
            {
                m_DownsampleMaterial = new Material(downsampleShader);
                m_DownsampleMaterial.hideFlags = HideFlags.HideAndDontSave;
            }
            return m_DownsampleMaterial;
        }
    }

    public Shader maskShader;
    public bool FlipGlow;
    public bool useCamSizeScaling;
    Material m_MaskMaterial = null;
    Material MaskMaterial
    {
        get
        {
            if (m_MaskMaterial == null)
            {
                m_MaskMaterial = new Material(maskShader);

                m_MaskMaterial.hideFlags = HideFlags.HideAndDontSave;

                // Binding the mask here sets it whenever the material is created, not only when
                // the render texture is rebuilt.
                ResetMaskTexture();
            }

            return m_MaskMaterial;
        }
    }

    void OnDisable()
    {
        if (m_CompositeMaterial)
            DestroyImmediate(m_CompositeMaterial);

        if (m_BlurMaterial)
            DestroyImmediate(m_BlurMaterial);

        if (m_DownsampleMaterial)
            DestroyImmediate(m_DownsampleMaterial);

        if (m_MaskMaterial)
            DestroyImmediate(m_MaskMaterial);
    }

    public CameraReplacementShader cameraReplacementShader;
    public RenderTexture GlowValueRT => cameraReplacementShader.rt;

    void Start()
    {
        // Subscribed before any early exit, so the mask follows rebuilt render textures even if
        // the checks below disable the component.
        cameraReplacementShader.OnRTRebuilt += HandleReplacementShaderRTRebuilt;

        scaledBlurSpread = blurSpread;
        scaledGlowIntensity = glowIntensity;
        // Disable if we don't support image effects
        if (!SystemInfo.supportsImageEffects)
        {
            enabled = false;
            return;
        }

        // Disable if no downsample shader is assigned
        if (!downsampleShader)
        {
            Debug.Log("No downsample shader assigned! Disabling glow.");
            enabled = false;
            return;
        }

        // Reading each material property creates that material, so these checks also build the
        // materials; any unsupported shader turns the effect off.
        if (!BlurMaterial.shader.isSupported)
        {
            enabled = false;
        }
        if (!CompositeMaterial.shader.isSupported)
        {
            enabled = false;
        }
        if (!DownsampleMaterial.shader.isSupported)
        {
            enabled = false;
        }
        if (!MaskMaterial.shader.isSupported)
        {
            enabled = false;
        }
    }

    void HandleReplacementShaderRTRebuilt()
    {
        ResetMaskTexture();
    }
    void ResetMaskTexture()
    {
        MaskMaterial.SetTexture("_Mask", GlowValueRT);
    }

    void DownSample4x(RenderTexture source, RenderTexture dest)
    {
        // The tint's alpha is quartered before the blit, e.g. 0.8 becomes 0.2.
        DownsampleMaterial.color = new Color(glowTint.r, glowTint.g, glowTint.b, glowTint.a / 4);
        Graphics.Blit(source, dest, DownsampleMaterial);
    }

    void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        // Without the replacement render texture nothing is drawn this frame, not even the copy of
        // source to destination.
        if (GlowValueRT == null)
        {
            return;
        }

        scaledGlowIntensity = glowIntensity;
        scaledBlurSpread = blurSpread;

        if (useCamSizeScaling)
        {
            scaledBlurSpread = blurSpread * SpreadMultiplier;
            // At orthographic size 7.2 with blurSpread 0.7 and glowIntensity 1.5, spread becomes
            // 0.7 × 0.5 = 0.35 and intensity becomes 1.5 + 0.36 − 0.6 = 1.26.
            scaledGlowIntensity = glowIntensity + Mathf.Clamp(CamSize * 0.05f, 0, 10) - 0.6f;
        }

        // These clamps write back into the public fields; this frame's scaled values were already
        // taken from the unclamped ones.
        glowIntensity = Mathf.Clamp(glowIntensity, 0, 10);
        blurIterations = Mathf.Clamp(blurIterations, 0, 30);

        // Integer division, so a 1920×1080 source gives a 480×270 buffer.
        int rtW = source.width / 4;
        int rtH = source.height / 4;
        RenderTexture buffer = RenderTexture.GetTemporary(rtW, rtH, 0);
        
        MaskMaterial.SetFloat("_FlipGlow", FlipGlow ? 1 : 0);
        
        Graphics.Blit(source, buffer, MaskMaterial);

        float blurT = Mathf.Clamp01((scaledGlowIntensity - 1) / (5 - 1)); // Min glowiness is 1, max is 5
        // Blur alpha runs from 0.25 at intensity 1 or below to 1.25 at 5 or above; intensity 3
        // gives blurT 0.5 and alpha 0.75.
        BlurMaterial.color = new Color(1, 1, 1, 0.25f + blurT);
        BlurMaterial.SetTexture("_Mask", GlowValueRT);
        // Blur the small pixel buffer
        for (int i = 0; i < blurIterations; i++)
        {
            RenderTexture scratch = RenderTexture.GetTemporary(rtW, rtH, 0);
            // Each pass reads the previous buffer into a fresh temporary and releases the old one,
            // so one temporary remains after the loop. With zero iterations the unblurred mask
            // output is composited.
            Graphics.BlitMultiTap(buffer, scratch, BlurMaterial, FourTapOffsets[i]);

            RenderTexture.ReleaseTemporary(buffer);
            buffer = scratch;
        }
        // blit source to destination and add glow on top
        Graphics.Blit(source, destination);
        BlitGlow(buffer, destination);
        RenderTexture.ReleaseTemporary(buffer);
    }

    public void BlitGlow(RenderTexture source, RenderTexture dest)
    {
        // Alpha is clamped to 0..1, so scaled intensities above 1 composite the same as 1.
        CompositeMaterial.color = new Color(1, 1, 1, Mathf.Clamp01(scaledGlowIntensity));
        Graphics.Blit(source, dest, CompositeMaterial);
    }
}
