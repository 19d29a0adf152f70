/*
 * Shows a float config as an on/off toggle: any value not approximately 0 counts as on, and
 * switching writes maxValue for on or 0 for off.
 */
using ZaldeLix.Persistence;
using ZaldeLix.Utility;
using UnityEngine;

public sealed class ConfigFloatToggleMenuComponent : ConfigBoolMenuComponent
{
    [SerializeField]
    private float maxValue;

    private ValueStore<float> configuration;
    protected override bool configurationValue {
        get {
            return !(configuration?.Value ?? 0f).Approximately(0f);
        }
        set {
            configuration.Value = value ? maxValue : 0f;
        }
    }

    protected override void OnActivate() {
        // The float store is set before the base OnActivate, which reads configurationValue to
        // draw the toggle.
        configuration = Config as ValueStore<float>;
        base.OnActivate();
    }
}
