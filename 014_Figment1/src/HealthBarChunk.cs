/*
 * Pooled divider image whose horizontal anchors span a slice of the given width, centred on a 0..1
 * position along the bar; its pool hooks do nothing.
 */
using UnityEngine;
using UnityEngine.UI;

public class HealthBarChunk : MonoBehaviour, IPoolable
{
    public RectTransform rect;
    public Image image;
    
    float position;
    public void SetAnchor(float position, float width)
    {
        // Position 0.5 and width 0.02 give anchors 0.49 to 0.51 over the full height; zeroed
        // offsets make the image fill that span.
        rect.anchorMin = new Vector2(position - width / 2, 0);
        rect.anchorMax = new Vector2(position + width / 2, 1);
        
        rect.position = Vector3.zero;
        rect.localScale = Vector3.one;
        rect.anchoredPosition = Vector2.zero;
        rect.rotation = Quaternion.Euler(Vector3.zero);
        
        rect.offsetMin = Vector2.zero;
        rect.offsetMax = Vector2.zero;
        this.position = position;
    }

    public void Allocate()
    {
    }

    public void Free()
    {
    }
}
