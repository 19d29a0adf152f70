/*
 * Drives a CanvasGroup from an interpolation value. T is optionally inverted and then mapped
 * linearly into alphaRange. It can also switch interaction, raycast blocking and the GameObject's
 * active state on or off.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(CanvasGroup))]
public sealed class CanvasGroupInterpolatee : MonoBehaviour, ITInterpolatee {
    public CanvasGroup canvasGroup;
    public bool alphaControlsInteraction;
    [MinMaxSlider(0,1)]
    [SerializeField]
    private Vector2 alphaRange = new Vector2(0,1);

    [SerializeField]
    private bool alphaControlsActivation;

    public bool inverseT;

    private Selectable[] selectables;

    public Selectable[] Selectables {
        get {
            // Cached on first use. Only Selectables on this same GameObject are found, not those
            // on children.
            if(selectables == null) {
                selectables = GetComponents<Selectable>();
            }
            return selectables;
        }
    }

    void Reset() {
        canvasGroup = GetComponent<CanvasGroup>();
    }

    private float t;

    public float T {
        get { return t; }
        set {
            t = inverseT ? 1 - value : value;
            // Not clamped: with alphaRange (0.2, 0.8) and t 0.5, alpha is 0.2 + 0.5 * 0.6 = 0.5.
            canvasGroup.alpha = alphaRange.x + t * (alphaRange.y - alphaRange.x);
            // Judged from the incoming value before inversion. So with inverseT, an input of 0
            // gives full alpha yet still counts as inactive.
            var active = value > 0;
            if(alphaControlsInteraction) {
                canvasGroup.interactable = active;
                canvasGroup.blocksRaycasts = active;
                foreach(var selectable in Selectables) {
                    selectable.interactable = active;
                }
            }

            if(alphaControlsActivation) {
                canvasGroup.gameObject.SetActive(active);
            }
        }
    }
}
