/*
 * Holds one named configuration entry: a numeric uid plus a name, a description and a visibility
 * flag, all serialized by Unity through private fields and exposed as plain get/set properties.
 */
using Assets.Scripts.Configuration;
using System;
using UnityEngine;

namespace Assets.Scripts.Configuration
{
    [Serializable]
    public class Configuration
    {
        /// <summary>
        /// Each of these three strings equals the name of one of the public properties below.
        /// </summary>
        public static readonly string NAME_VARIABLE_NAME = "Name";

        public static readonly string DESCRIPTION_VARIABLE_NAME = "Description";

        public static readonly string IS_VISIBLE_VARIABLE_NAME = "IsVisible";

        [SerializeField]
        private int uid;

        [SerializeField]
        private string name;
        
        [SerializeField]
        private string description;

        [SerializeField]
        private bool isVisible;

        /// <summary>
        /// The backend matches entries by this value, and the first entry with a given uid wins if
        /// several share it.
        /// </summary>
        public int Uid
        {
            get { return uid; }
            set { uid = value; }
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public string Description
        {
            get { return description; }
            set { description = value; }
        }

        public bool IsVisible
        {
            get { return isVisible; }
            set { isVisible = value; }
        }
    }
}
