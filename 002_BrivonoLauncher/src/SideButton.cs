/*
 * Button that sends its configured direction to Navigation, starting from the current selection.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Brivono.Launcher
{
    class SideButton : Button
    {
        [SerializeField] InputNavigation _navigation;

        protected override void Start()
        {
            base.Start();

            onClick.AddListener(() => Navigation.NavigateNews(_navigation));
        }
    }
}
