/*
 * Sets the navigation mode of the NavigationMenuComponent on the same object at Awake, using a
 * serialized list of entries that each pair a navigation mode with a platform mask.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(NavigationMenuComponent))]
public class ChangeNavigationByPlatform : MonoBehaviour
{
    [Serializable]
    private struct PlatformNavigationData
    {
        public NavigationMenuComponent.Navigation NavigationType;
        public RuntimePlatformMask Platforms;
    }

    [SerializeField]
    private List<PlatformNavigationData> NavigationByPlatform;

    //--------------------------------------------------------
    // Unity Startup
    //--------------------------------------------------------
    private void Awake()
    {
        NavigationMenuComponent menu = GetComponent<NavigationMenuComponent>();
        foreach (PlatformNavigationData data in NavigationByPlatform) {
            RuntimePlatformMask mask = data.Platforms;
            if (mask.IsMatch) {
                menu.navigationType = data.NavigationType;
                // The first entry whose mask matches wins, and later matches are ignored; if none
                // match, the menu keeps its own navigation type.
                break;
            }
        }
    }

}
