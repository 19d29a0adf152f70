/*
 * Startup step that finds the MainManager asset and initializes it. It looks first in bundles
 * named MANAGER_BUNDLE_NAME and then in Resources. It reports Neutral when the UseBrivonoManagers
 * setting is off, Success once a MainManager is found and initialized, and Error otherwise.
 */
using System.IO;
using System.Threading.Tasks;
using ZaldeLix.Assets;
using ZaldeLix.ProjectSettings;
using UnityEngine;

namespace ZaldeLix.Managers
{
    public class ManagerInitializer : IAssetInitializer
    {
        public async Task<AssetInitializationResult> Initialize(AssetManagerData data)
        {
            if (!ManagerSettings.UseBrivonoManagers)
            {
                return new AssetInitializationResult(this, AssetInitializationResult.AssetResultCode.Neutral);
            }

            MainManager mainManager = null;

            // The loop does not stop at a match, so with several matching bundles the last load
            // result is kept.
            foreach (var bundle in AssetManager.Data.AllBundles)
            {
                if (bundle.Name == MainManager.MANAGER_BUNDLE_NAME)
                {
                    mainManager = await bundle.LoadAssetByPath<MainManager>(nameof(MainManager));
                }
            }

            if (mainManager == null)
            {
                BedLog.Log(nameof(MainManager), "Could not load the main manager from asset bundles. Trying resources.");
                // Resources.Load takes the path without extension, so this builds
                // MainManager/MainManager from the relative path.
                mainManager = Resources.Load<MainManager>(Path.Combine(Path.GetDirectoryName(MainManager.MAIN_MANAGER_RELATIVE_PATH), Path.GetFileNameWithoutExtension(MainManager.MAIN_MANAGER_RELATIVE_PATH)));
            }

            if (mainManager != null)
            {
                mainManager.Initialize();
                return new AssetInitializationResult(this, AssetInitializationResult.AssetResultCode.Success);
            }

            return new AssetInitializationResult(this, AssetInitializationResult.AssetResultCode.Error);
        }
    }
}
