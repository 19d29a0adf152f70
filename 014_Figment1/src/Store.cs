/*
 * Holds two MonoBehaviours that keep UI and prefab references for an in-game store, with Purchase,
 * Start and ShowDLC left empty.
 */
using Microsoft.Xbox.Gdk;
using UnityEngine;
using UnityEngine.UI;

public class SampleInGamePurchasableItem : MonoBehaviour
{
    public Text titleUIElement;
    public Text priceUIElement;
    public Text ownedUIElement;

    public void Purchase()
    {
    }
}

public class StoreSampleLogic : MonoBehaviour
{
    public GameObject inGamePurchasableItemPrefab;
    public Transform canvasTransform;

    // Start is called before the first frame update
    void Start()
    {
    }

    public void ShowDLC()
    {
    }
}
