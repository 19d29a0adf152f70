/*
 * Copies the tint that a parent Selectable puts on its target graphic onto a second image every
 * frame. In the editor, empty references are filled from this object and its parents.
 */
using UnityEngine;
using UnityEngine.UI;

public class AdditionalButtonImage : MonoBehaviour
{
    [SerializeField] private Selectable parentSelectable;
    [SerializeField] private Image targetImage;

    private void Update()
    {
        targetImage.canvasRenderer.SetColor(parentSelectable.targetGraphic.canvasRenderer.GetColor());
    }

    private void OnValidate()
    {
        if (targetImage == null)
            targetImage = GetComponent<Image>();
        if (parentSelectable == null)
        {
            // Walks up from this object through its parents and stops at the first one that has a
            // Button.
            for (Transform parent = transform; parent != null && parentSelectable == null; parent = parent.parent)
            {
                parentSelectable = parent.GetComponent<Button>();
            }
        }
    }
}
