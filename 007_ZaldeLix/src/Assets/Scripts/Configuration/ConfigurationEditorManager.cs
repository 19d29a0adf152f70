using System.Collections.ObjectModel;
using UnityEngine;

namespace Assets.Scripts.Configuration
{
    /// <summary>
    /// This is a scene-based counterpart of ConfigurationManager for use in the editor. It exposes
    /// the same queries over a serialized backend.
    /// </summary>
    public class ConfigurationEditorManager : MonoBehaviour
    {
        /// <summary>
        /// The name of the configuration manager to be displayed in the error-check
        /// </summary>
        private const string CONFIGURATION_MANAGER_NAME = "ConfigurationManager";

        /// <summary>
        /// The default configuration directory of the asset folder.
        /// </summary>
        private const string DEFAULT_CONFIGURATION_DIRECTORY = "Assets/Configuration";

        /// <summary>
        /// The unique instance of this manager.
        /// </summary>
        private static ConfigurationEditorManager instance = null;

        /// <summary>
        /// The configuration backend of this manager. May be specified in the editor.
        /// </summary>
        [SerializeField]
        private ConfigurationBackend configurationStorage;

        /// <summary>
        /// The directory for configurations. May be specified in the editor.
        /// </summary>
        [SerializeField]
        private string configurationDirectory;

        /// <summary>
        /// Gets the unique instance of this manager.
        /// </summary>
        public static ConfigurationEditorManager Instance
        {
            get
            {
                // Instance is not set -> search in scene
                if (instance == null)
                {
                    // FindObjectOfType searches the loaded scene, and the result is cached until
                    // it becomes null.
                    instance = FindObjectOfType<ConfigurationEditorManager>();

                    // No instance found in scene
                    if (instance == null)
                    {
                        // With no instance in the scene, the getter searches again on every call
                        // until one appears.
                        return null;
                    }
                }
                return instance;
            }
        }

        /// <summary>
        /// Gets the configuration directory. This is the default directory if it is undefined.
        /// </summary>
        public string ConfigurationDirectory
        {
            get
            {
                if (string.IsNullOrEmpty(configurationDirectory))
                {
                    // An empty or null directory is replaced and stored, so the default sticks
                    // after the first read.
                    configurationDirectory = DEFAULT_CONFIGURATION_DIRECTORY;
                }
                return configurationDirectory;
            }
        }

        /// <summary>
        /// Gets the currently active configuration
        /// </summary>
        /// <returns></returns>
        public Assets.Scripts.Configuration.Configuration GetActiveConfiguration() => configurationStorage.ActiveConfiguration;

        /// <summary>
        /// Gets the uid of the currently active configuration
        /// </summary>
        /// <returns></returns>
        public int GetActiveConfigurationUid() => configurationStorage.ActiveConfiguration.Uid;

        /// <summary>
        /// Gets the currently default configuration
        /// </summary>
        /// <returns></returns>
        public Assets.Scripts.Configuration.Configuration GetDefaultConfiguration() => configurationStorage.DefaultConfiguration;

        /// <summary>
        /// Gets the uid of the currently default configuration
        /// </summary>
        /// <returns></returns>
        public int GetDefaultConfigurationUid() => configurationStorage.DefaultConfiguration.Uid;

        /// <summary>
        /// Gets all configurations.
        /// </summary>
        /// <returns></returns>
        public ReadOnlyCollection<Assets.Scripts.Configuration.Configuration> GetConfigurations() => configurationStorage.Configurations;

        /// <summary>
        /// Gets the name of the configuration for given uid.
        /// </summary>
        /// <returns></returns>
        public string GetConfigurationName(int uid) => configurationStorage.GetConfigurationName(uid);
    }
}
