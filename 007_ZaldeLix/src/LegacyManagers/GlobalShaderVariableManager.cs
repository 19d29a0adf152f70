/*
 * Provides a single global manager that owns one GlobalMaterial and passes state reads and writes
 * straight to it. Instance goes through Manager.EnsureExistence, which finds or creates the
 * object. The base class then runs Initialize once and, because EnvironmentType is Global, parents
 * the object under the persistent root.
 */
using UnityEngine;
using ZaldeLix.Utility;
using ZaldeLix.State;
using ZaldeLix.Rendering;

namespace ZaldeLix.LegacyManagers
{
    public class GlobalShaderVariableManager : Manager
    {
        #region Instance

        private static GlobalShaderVariableManager instance;

        public static GlobalShaderVariableManager Instance => EnsureExistence(instance);
        /// <summary>
        /// Checks the static slot without creating a manager, unlike Instance.
        /// </summary>
        public static bool HasInstance => instance != null;

        protected override Manager StaticInstance
        {
            get => instance;
            set => instance = value as GlobalShaderVariableManager;
        }

        protected override ManagerEnvironmentType EnvironmentType => ManagerEnvironmentType.Global;

        #endregion

        public GlobalMaterial GlobalMaterial { get; private set; }

        /// <summary>
        /// GlobalMaterial stays null until this runs, so SetState and GetState need the manager
        /// initialized first.
        /// </summary>
        protected override void Initialize()
        {
            GlobalMaterial = new GlobalMaterial();
        }

        public void SetState(IReader reader)
        {
            GlobalMaterial.SetState(reader);
        }

        public void GetState(IWriter writer)
        {
            GlobalMaterial.GetState(writer);
        }
    }
}
