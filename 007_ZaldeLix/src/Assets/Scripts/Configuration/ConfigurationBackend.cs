/*
 * Stores the list of configuration entries as a Unity asset and tracks three selections over it
 * (active, default and test), each by uid. The getters for these selections resolve the stored uid
 * by a linear search on every call, so they return null when no entry carries that uid. Setters
 * accept a uid, look it up first, and change the selection only when an entry is found. The
 * Is...Active/Default/Test checks compare uids directly, without consulting the list.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

namespace Assets.Scripts.Configuration
{
    [System.Serializable]
    [CreateAssetMenu(fileName = "ConfigurationBackend", menuName = "ZaldeLix/Configuration Backend")]
    public class ConfigurationBackend : ScriptableObject
    {
        [SerializeField]
        private List<Assets.Scripts.Configuration.Configuration> configurations;

        /// <summary>
        /// GenerateUid pre-increments this counter, so starting from 0 the first generated uid is 1
        /// and the next is 2.
        /// </summary>
        [SerializeField]
        private int lastUid = 0;

        /// <summary>
        /// Defaults to 0, so before any selection IsConfigurationActive(0) returns true, while
        /// ActiveConfiguration is null unless an entry actually has uid 0.
        /// </summary>
        [SerializeField]
        private int activeConfigurationUid = 0;

        [SerializeField]
        private int defaultConfigurationUid = 0;

        [SerializeField]
        private int testConfigurationUid = 0;

        private Assets.Scripts.Configuration.Configuration activeConfiguration = null;

        private Assets.Scripts.Configuration.Configuration defaultConfiguration = null;

        private Assets.Scripts.Configuration.Configuration testConfiguration = null;

        public ReadOnlyCollection<Assets.Scripts.Configuration.Configuration> Configurations => configurations.AsReadOnly();

        public Assets.Scripts.Configuration.Configuration ActiveConfiguration => FindConfiguration(activeConfigurationUid);

        /// <summary>
        /// An unknown uid finds nothing, and the previous selection is kept unchanged.
        /// </summary>
        public void SetActiveConfiguration(int uid) => SetActiveConfiguration(FindConfiguration(uid));

        private void SetActiveConfiguration(Assets.Scripts.Configuration.Configuration configuration)
        {
            if (configuration != null)
            {
                activeConfiguration = configuration;
                activeConfigurationUid = configuration.Uid;
            }
        }

        public Assets.Scripts.Configuration.Configuration DefaultConfiguration => FindConfiguration(defaultConfigurationUid);

        public void SetDefaultConfiguration(int uid) => SetDefaultConfiguration(FindConfiguration(uid));

        private void SetDefaultConfiguration(Assets.Scripts.Configuration.Configuration configuration)
        {
            if (configuration != null)
            {
                defaultConfiguration = configuration;
                defaultConfigurationUid = configuration.Uid;
            }
        }

        public Assets.Scripts.Configuration.Configuration TestConfiguration => FindConfiguration(testConfigurationUid);

        public void SetTestConfiguration(int uid) => SetTestConfiguration(FindConfiguration(uid));

        private void SetTestConfiguration(Assets.Scripts.Configuration.Configuration configuration)
        {
            if (configuration != null)
            {
                testConfiguration = configuration;
                testConfigurationUid = configuration.Uid;
            }
        }

        private int GenerateUid() => ++lastUid;

        /// <summary>
        /// Scans in list order and returns the first match, or null when no entry has the uid.
        /// </summary>
        private Assets.Scripts.Configuration.Configuration FindConfiguration(int uid)
        {
            foreach (var configuration in configurations)
            {
                if (configuration.Uid == uid)
                {
                    return configuration;
                }
            }
            return null;
        }

        public string GetConfigurationName(int uid)
        {
            var configuration = FindConfiguration(uid);
            // An unknown uid yields an empty string instead of null.
            return configuration == null ? string.Empty : configuration.Name;
        }

        /// <summary>
        /// Compares only the stored uid, so the result can be true even when no configuration with
        /// that uid exists.
        /// </summary>
        public bool IsConfigurationActive(int uid) => uid == activeConfigurationUid;

        public bool IsConfigurationDefault(int uid) => uid == defaultConfigurationUid;

        public bool IsConfigurationTest(int uid) => uid == testConfigurationUid;
    }
}
