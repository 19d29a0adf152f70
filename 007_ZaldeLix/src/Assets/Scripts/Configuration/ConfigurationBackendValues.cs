/*
 * Closes the generic value asset over each supported primitive type, so Unity can create instances
 * from the asset menu and serialize their key and value lists.
 */
using UnityEngine;

namespace Assets.Scripts.Configuration
{
    /// <summary>
    /// These classes add no members; their purpose is to give Unity a non-generic type for each
    /// value type.
    /// </summary>
    [CreateAssetMenu(fileName = "ConfigurationBool", menuName = "ZaldeLix/Configuration/Bool")]
    public class ConfigurationBackendBool : ConfigurationBackendValue<bool>
    {
    }

    [CreateAssetMenu(fileName = "ConfigurationInt", menuName = "ZaldeLix/Configuration/Int")]
    public class ConfigurationBackendInt : ConfigurationBackendValue<int>
    {
    }

    [CreateAssetMenu(fileName = "ConfigurationFloat", menuName = "ZaldeLix/Configuration/Float")]
    public class ConfigurationBackendFloat : ConfigurationBackendValue<float>
    {
    }

    [CreateAssetMenu(fileName = "ConfigurationDouble", menuName = "ZaldeLix/Configuration/Double")]
    public class ConfigurationBackendDouble : ConfigurationBackendValue<double>
    {
    }

    [CreateAssetMenu(fileName = "ConfigurationString", menuName = "ZaldeLix/Configuration/String")]
    public class ConfigurationBackendString : ConfigurationBackendValue<string>
    {
    }
}
