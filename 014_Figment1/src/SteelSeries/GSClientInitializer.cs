/*
 * Asset initializer that creates the persistent GameSense client object from a Resources prefab
 * and sends an initial zero-intensity hub beat. It reports success or failure through an
 * AssetInitializationResult.
 */
using ZaldeLix.Assets;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Scripting;

namespace SteelSeries
{
    /// <summary>
    /// Preserve keeps the class from being removed by Unity's managed code stripping.
    /// </summary>
    [Preserve]
    [DefaultNicenessAttribute(1000)]
    public class GSClientInitializer : IAssetInitializer
    {
        private const string GS_CLIENT_RESOURCES_PATH = "Misc/GSManager";
        public async Task<AssetInitializationResult> Initialize(AssetManagerData data)
        {
            // Task<TResult> is derived from Task. Setting a TResult for a Task will set the result.
            TaskCompletionSource<AssetInitializationResult> taskSource = new TaskCompletionSource<AssetInitializationResult>();

            // Instantiate the MonoBehaviour from the resource path
            GameObject gSManagerObject = GameObject.Instantiate(Resources.Load<GameObject>(GS_CLIENT_RESOURCES_PATH));

            // Failure
            if (gSManagerObject == null)
            {
                taskSource.SetResult(new AssetInitializationResult(this, "Failed to find GS Manager", AssetInitializationResult.AssetResultCode.Failure));
            }

            // Success
            try
            {
                UnityEngine.Object.DontDestroyOnLoad(gSManagerObject); // needed so the script isnt destroyed on load!
                var manager = gSManagerObject.GetComponent<SteelSeries.GameSense.GSClient>();
                // A zero W00_BEAT is sent right away, the same event GamesenseBeatManager sends
                // for the hub and for World.None.
                manager.SendEvent("W00_BEAT", 0);
                taskSource.SetResult(new AssetInitializationResult(this, AssetInitializationResult.AssetResultCode.Success));
            }
            catch (System.Exception)
            {
                // Any exception in these setup steps, such as a missing GSClient component, yields
                // a Failure result without a message.
                taskSource.SetResult(new AssetInitializationResult(this, AssetInitializationResult.AssetResultCode.Failure));
            }

            // In the success path the source already holds its result, so the await completes
            // without yielding.
            return await taskSource.Task;
        }
    }
}
