/*
 * Describes the supported configuration value kinds as a fixed set of five instances. Each
 * instance pairs a name with a wrapper value class. ValueOf maps a primitive type to its matching
 * instance.
 */
using System;
using System.Collections.Generic;

namespace Assets.Scripts.Configuration
{
    public class ConfigurationTypes
    {
        /// <summary>
        /// Type refers to the wrapper class (ConfigurationBool), not to bool itself; ValueOf goes
        /// in the other direction, from the primitive type.
        /// </summary>
        public static readonly ConfigurationTypes BOOL = new ConfigurationTypes(typeof(ConfigurationBool), "BOOL");

        public static readonly ConfigurationTypes INT = new ConfigurationTypes(typeof(ConfigurationInt), "INT");

        public static readonly ConfigurationTypes FLOAT = new ConfigurationTypes(typeof(ConfigurationFloat), "FLOAT");

        public static readonly ConfigurationTypes DOUBLE = new ConfigurationTypes(typeof(ConfigurationDouble), "DOUBLE");

        public static readonly ConfigurationTypes STRING = new ConfigurationTypes(typeof(ConfigurationString), "STRING");

        private ConfigurationTypes(Type type, string name) 
        { 
            this.name = name;
            this.type = type;
        }

        private readonly string name;

        private readonly Type type;

        /// <summary>
        /// Yields the five kinds in a fixed order: bool, int, float, double, string.
        /// </summary>
        public static IEnumerable<ConfigurationTypes> Values
        {
            get
            {
                yield return BOOL;
                yield return INT;
                yield return FLOAT;
                yield return DOUBLE;
                yield return STRING;
            }
        }

        public string Name => name;

        public Type Type => type;

        /// <summary>
        /// Uses exact type equality, so an unlisted type such as long returns null.
        /// </summary>
        public static ConfigurationTypes ValueOf(Type t)
        {
            if (t == typeof(bool))
            {
                return BOOL;
            }
            else if (t == typeof(int))
            {
                return INT;
            }
            else if(t == typeof(float))
            {
                return FLOAT;
            }
            else if (t == typeof(double))
            {
                return DOUBLE;
            }
            else if (t == typeof(string))
            {
                return STRING;
            }
            return null;
        }
    }
}
