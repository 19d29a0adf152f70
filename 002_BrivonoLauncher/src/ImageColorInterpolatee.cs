/*
 * Tints a Graphic between two colors by an interpolation value T, and can hide it entirely at
 * zero.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Brivono.Launcher
{
  public sealed class ImageColorInterpolatee : MonoBehaviour, IInterpolatee
  {
    [Tooltip("The image for which to control the color.")]
    public Graphic image;
    [Tooltip("The color at t equals zero.")]
    public Color originColor = Color.white;
    [Tooltip("The color at t equals one.")]
    public Color destinationColor = Color.white;
    [Tooltip("The starting/current t-value.")]
    public float t = 0;
    [Tooltip("If true, sets the color of the image at start. If false, does not set the color until changed by the interpolator.")]
    public bool setAtStart;
    public bool disableAtZero;


    void Start()
    {
      // Without setAtStart, the graphic keeps its authored color until T is first assigned.
      if (setAtStart) {
        UpdateColor();
      }
    }

    void Reset()
    {
      if (image == null) {
        image = GetComponent<Graphic>();
      }
    }

    public float T
    {
      get => t;
      set {
        t = value;
        UpdateColor();
      }
    }

    void UpdateColor()
    {
      // Color.Lerp clamps t, so overshooting curves stop at the end colors. With disableAtZero,
      // any t at or below zero disables the graphic.
      image.color = Color.Lerp(originColor,destinationColor, t);
      image.enabled = !disableAtZero || t > 0;
    }
  }
}
