/*
 * Switches every renderer on a target object, or on it and its children, on or off to follow a
 * boolean configuration value, optionally inverted. The value is applied once in Start and again
 * on each change. An unknown config name leaves the renderers disabled.
 */
using ZaldeLix.Persistence;
using UnityEngine;

public sealed class RendererActiveOnConfigValue : MonoBehaviour
{
        public string configName;

        public GameObject target;

        public bool reverse;

        public bool useChildren;

        private ValueStore<bool> config;

        private Renderer[] components;

        /// <summary>
        /// Collected on first access and cached. A later change to useChildren or target has no
        /// effect. GetComponentsInChildren also includes the target's own renderers.
        /// </summary>
        public Renderer[] Components
        {
                get
                {
                        if (components == null)
                        {
                                if (useChildren)
                                {
                                        components = Target.GetComponentsInChildren<Renderer>();
                                }
                                else
                                {
                                        components = Target.GetComponents<Renderer>();
                                }
                        }

                        return components;
                }
        }

        public GameObject Target
        {
                get
                {
                        // Falls back to this component's own GameObject and writes it back into
                        // the field.
                        if (target == null)
                        {
                                target = gameObject;
                        }

                        return target;
                }
        }

        private void Start()
        {
                config = SaveManager.Configuration.GetConfig<bool>(configName);
                if (config == null)
                {
                        // A missing config hides the renderers and subscribes to nothing.
                        Activate(false);
                }
                else
                {
                        config.OnValueChanged += HandleValueChanged;
                        // Applies the current value straight away instead of waiting for the first
                        // change.
                        HandleValueChanged(config);
                }
        }

        void Activate(bool state)
        {
                for (int i = 0; i < Components.Length; i++)
                {
                        Components[i].enabled = state;
                }
        }

        void HandleValueChanged(bool state)
        {
                // Equivalent to state != reverse; for example, reverse = true with state = false
                // enables the renderers.
                Activate((reverse && !state) || (!reverse && state));
        }
}
