/*
 * Holds a serialized list of bundle mappings; Start does nothing.
 */
using UnityEngine;
using ZaldeLix.Assets;

public class DataPreloader : MonoBehaviour
{
    public BundleMapping[] toPreload = new BundleMapping[0];

    void Start () {
    }
}
