/*
 * Routes T into settings of the global post-processing volumes held by CameraManager. Depending on
 * imageEffect and vignetteHurt, it drives a greyscale intensity on the main volume or one of two
 * vignette factors on the front volume. The setter maps T into minValue..maxValue before writing;
 * the getter returns the stored setting as it is.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

public sealed class ImageEffectInterpolatee : MonoBehaviour, ITInterpolatee {

    public ImageEffectType imageEffect;
    public string property;
    public float minValue;
    public float maxValue = 1;
    public bool vignetteHurt;
    public PostProcessVolume globalVolume;
    private int propertyHash;

    void Awake() {
        propertyHash = Shader.PropertyToID(property);
    }


    public float T {
        get {
            switch(imageEffect) {
                case ImageEffectType.Undefined:
                    break;
                case ImageEffectType.InventoryGreyscale:
                    // The stored setting is returned without undoing the minValue..maxValue
                    // mapping, so T only round-trips when the range is 0..1. For example, with a
                    // range of 0.2..1, setting 0 reads back 0.2.
                    if(CameraManager.MainGlobalPostProcessVolume.profile.TryGetSettings(out FigmentPostGreyscale greyscale)) {
                        return greyscale.greyScaleIntensity;
                    }
                    break;
                case ImageEffectType.Vignette:
                    if(CameraManager.FrontGlobalPostProcessVolume.profile.TryGetSettings(out FigmentPostVignette vignette)) {
                        return vignetteHurt ? vignette.hurtFactor : vignette.inventoryFactor;
                    }
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            // Reached for Undefined, or when the profile lacks the requested setting.
            return -1;
        }

        set {
            switch (imageEffect) {
                case ImageEffectType.InventoryGreyscale:
                    var volume = CameraManager.MainGlobalPostProcessVolume;

                    // A missing volume or a missing greyscale setting leaves the effect unchanged
                    // without any message.
                    if(volume != null && volume.profile.TryGetSettings<FigmentPostGreyscale>(out var bw)) {
                        bw.greyScaleIntensity.value = Mathf.Lerp(minValue,maxValue,value);
                    }
                    break;
                case ImageEffectType.Vignette:
                    var vignetteVolume = CameraManager.FrontGlobalPostProcessVolume;

                    if(vignetteVolume != null && vignetteVolume.profile.TryGetSettings<FigmentPostVignette>(out var vignette)) {
                        // Mathf.Lerp clamps value to 0..1 before mapping it into the min..max
                        // range.
                        var v = Mathf.Lerp(minValue,maxValue,value);
                        if(vignetteHurt) {
                            vignette.hurtFactor.value = v;
                        }
                        else {
                            vignette.inventoryFactor.value = v;
                        }
                    }
                    break;
                // Any enum value not listed throws, so a new ImageEffectType needs its own case in
                // both the getter and the setter.
                default:
                    throw new ArgumentOutOfRangeException();
                case ImageEffectType.Undefined:
                    break;
            }
        }
    }
}
