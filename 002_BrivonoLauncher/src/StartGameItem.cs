/*
 * Component with no fields or methods of its own.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Brivono.Launcher
{
    public class StartGameItem : MonoBehaviour
    {
       
    }
}
