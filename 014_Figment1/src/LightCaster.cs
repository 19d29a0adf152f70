/*
 * Replaces an animated SkinnedMeshRenderer with a frozen copy: it bakes the current pose into a
 * new mesh once, shows that mesh through the MeshFilter and hides the skinned renderer. The baked
 * object's layer follows the HighQualityDarkness setting and switches again whenever that setting
 * changes.
 */
using ZaldeLix.Utility;
using UnityEngine;


public sealed class LightCaster : MonoBehaviour
{
    public SkinnedMeshRenderer skinnedMeshRenderer;
    public MeshFilter meshFilter;
    public Mesh bakedMesh;
    private Transform bakedTransform;
    private Transform skinnedTransform;
    private const int BACKGROUNDLAYER = 12;

    private void Start()
    {
        bakedTransform = meshFilter.GetComponent<Transform>();
        skinnedTransform = skinnedMeshRenderer.GetComponent<Transform>();
        // The baked transform's scale is derived from the skinned transform's world scale through
        // InverseScale.
        bakedTransform.localScale = Vector3Utility.one.InverseScale(skinnedTransform.lossyScale);

        bakedMesh = new Mesh();
        // BakeMesh captures only the pose at Start, so later animation of the skinned renderer is
        // not reflected.
        skinnedMeshRenderer.BakeMesh(bakedMesh);
        bakedMesh.RecalculateNormals();
        meshFilter.mesh = bakedMesh;

        skinnedMeshRenderer.enabled = false;

        SaveManager.Configuration.HighQualityDarkness.OnValueChanged += SetHighQuality;
        SetHighQuality(SaveManager.Configuration.HighQualityDarkness);
    }

    private void SetHighQuality(bool higQuality)
    {
        // High quality puts the baked object on BACKGROUNDLAYER, otherwise on the default layer 0.
        bakedTransform.gameObject.layer = higQuality ? BACKGROUNDLAYER : 0;
    }
}
