using System.Collections.Generic;

namespace Assets.Scripts.Configuration
{
    /// <summary>
    /// This interface is implemented by the container of the various backend values in order to make
    /// any required adjustments when a particular value is added or removed from a configuration.
    /// </summary>
    public interface IConfigurationBackendValue
    {
        /// <summary>
        /// Called when the value with this uid is removed from a configuration.
        /// </summary>
        void DeleteValue(int uid);

        /// <summary>
        /// Called when a configuration gains a value with this uid.
        /// </summary>
        void AddConfigurationValue(int uid);

        /// <summary>
        /// Fetch the list of all Uids that have corresponding configuration values
        /// </summary>
        IList<int> GetConfigurationUids();

        /// <summary>
        /// Gets the type of the value stored in the configuration. Note that all
        /// this should return is the string representation of the type, not the type itself.
        /// 
        /// Ex: "int" rather than "System.Int32"
        /// </summary>
        string FetchType();
    }
}
