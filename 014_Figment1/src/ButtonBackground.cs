/*
 * Every frame, copies the referenced button image's colour onto this object's own Image, so the
 * background follows the button's tint.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class ButtonBackground : MonoBehaviour {
    #region Serialized Fields
    [SerializeField]
    private Image button;
    #endregion

    #region Fields
    private Image background;
    #endregion

    #region Lifecycle
    private void Awake() {
        background = GetComponent<Image>();
    }

    private void Update() {
        // Because the colour is copied every frame, it also picks up the button's transition tints
        // as they change.
        background.color = button.color;
    }
    #endregion
}
