/*
 * Marker component with no members; ClickableItem and DownloadableItem check whether it is
 * present.
 */
using Brivono.Launcher;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Brivono.Launcher
{
    public class SelectableItem : MonoBehaviour
    {
       
    }
}
