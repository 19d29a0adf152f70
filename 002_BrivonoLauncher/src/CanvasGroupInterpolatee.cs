/*
 * Maps an interpolation value T onto a CanvasGroup's alpha, scaled by maxAlpha and optionally
 * reversed. It can also switch interaction and raycast blocking along with it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Brivono.Launcher
{
  /// Interpolates the [CanvasGroup.alpha] of the [CanvasGroup] component on the gameobject
  [RequireComponent(typeof(CanvasGroup))]
  sealed class CanvasGroupInterpolatee : MonoBehaviour, IInterpolatee
  {
    [SerializeField] public CanvasGroup canvasGroup = null;
    [SerializeField] public bool alphaControlsInteraction;
    [Range(0, 1)] public float maxAlpha = 1;
    [SerializeField] public bool inverseT;

    Selectable[] selectables;
    public Selectable[] Selectables
    {
      get {
        if(selectables == null) {
          // Only Selectables on this same object are found, and only once; ones added later are
          // not picked up.
          selectables =  GetComponents<Selectable>();
        }
        return selectables;
      }
    }

    void Reset()
    {
      canvasGroup = GetComponent<CanvasGroup>();
    }

    public float T
    {
      // Inverts the setter: with maxAlpha 0.5 and alpha 0.25, T reads 0.5.
      get => Mathf.InverseLerp(0, maxAlpha, inverseT ? 1-canvasGroup.alpha : canvasGroup.alpha);
      set {
        var alpha = Mathf.Lerp(0, maxAlpha, value);
        canvasGroup.alpha = inverseT ? 1-alpha : alpha;
        // Any T above zero counts as interactive, even with inverseT, where T 0 leaves alpha at 1.
        var interactable = value > 0f;
        if (alphaControlsInteraction) {
          canvasGroup.interactable = interactable;
          canvasGroup.blocksRaycasts = interactable;
          foreach (var selectable in Selectables) {
            selectable.interactable = interactable;
          }
        }
      }
    }
  }
}
