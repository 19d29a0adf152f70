/*
 * Reset fills text from this object's TextMeshProUGUI when the component is added or reset.
 */
using UnityEngine;
using TMPro;

public class SetPurchasePriceString : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI text;

    private void Reset()
    {
        text = GetComponent<TextMeshProUGUI>();
    }

    private void Start()
    {
    }
}
