using ZaldeLix.Managers;
using System;
using System.Collections.ObjectModel;
using UnityEngine;

namespace Assets.Scripts.Configuration
{
    /// <summary>
    /// This is a ScriptableObject manager that MainManager registers. Value assets use it to learn
    /// the active and default uids at runtime.
    /// </summary>
    [Serializable]
    [CreateAssetMenu(menuName = "ZaldeLix/Managers/ConfigurationManager", fileName ="ConfigurationManager")]
    public class ConfigurationManager : Manager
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
        private static ConfigurationManager instance = null;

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
        public static ConfigurationManager Instance
        {
            get
            {
                // A missing or destroyed instance is looked up again through MainManager on every
                // call.
                if(instance == null)
                {
                    // Attempt getting the configuration manager from the main manager
                    if(MainManager.Instance != null)
                    {
                        // GetManager may return null, and in that case null is returned below.
                        instance = MainManager.Instance.GetManager<ConfigurationManager>();
                    }

                    // None of the conditions above could've set a valid instance, so return null
                    if (instance == null)
                    {
                        return null;
                    }
                }
                return instance;
            }
        }

        /// <summary>
        /// Nothing needs to be set up here, because all state is in the serialized backend.
        /// </summary>
        protected override void InitializeManager()
        {
        }

        /// <summary>
        /// Gets the configuration directory. This is the default directory if it is undefined.
        /// </summary>
        public string ConfigurationDirectory
        {
            get 
            {
                // An empty or null directory is replaced and stored, so the default sticks after
                // the first read.
                if (configurationDirectory == null || configurationDirectory == string.Empty) 
                {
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
