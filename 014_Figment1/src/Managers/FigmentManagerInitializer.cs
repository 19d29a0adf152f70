/*
 * Runs every static method in this assembly that carries InitializeAssetsAttribute, as one
 * asset-initialization step. When bundle simulation is off, it first awaits loading the bundle
 * mappings for the never-unloaded bundles. Each method is invoked with no arguments, one after
 * another; a failure is logged and the loop moves on, and the step reports Success either way.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using ZaldeLix;
using ZaldeLix.Assets;
using ZaldeLix.Reflection;
using UnityEngine;
using UnityEngine.Scripting;
using BL = ZaldeLix.BedLog;

namespace Managers
{
    [DefaultNiceness(100,Enabled= true)]
    [Preserve]
    public class FigmentManagerInitializer : IAssetInitializer
    {
        TaskCompletionSource<AssetInitializationResult> taskCompletionSource;

        public async Task<AssetInitializationResult> Initialize(AssetManagerData data)
        {
            taskCompletionSource = new TaskCompletionSource<AssetInitializationResult>();
            if (!AssetManager.AssetBundleSimulationMode)
            {
                await AssetManager.LoadBundleMappings(AssetManager.Data.NeverUnloaded);
            }
            
            var methods = ReflectionUtility.GetMethodsWithAttribute<InitializeAssetsAttribute>(
                Assembly.GetAssembly(typeof(FigmentManagerInitializer)),
                BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).ToList();

            foreach (var m in methods)
            {
                try
                {
                    // A method that needs parameters throws here and is logged like any other
                    // failure.
                    object returnValue = m.Invoke(null, null);

                    // Awaiting a returned Task (Task<T> included) or non-generic ValueTask keeps
                    // the methods from overlapping; any other return value is ignored.
                    if (returnValue is ValueTask result)
                    {
                        await result;
                    }
                    else if (returnValue is Task task)
                    {
                        await task;
                    }
                }
                catch (Exception e)
                {
                    BedLog.Log(this, e);
                }
            }
            taskCompletionSource.SetResult(new AssetInitializationResult(this, AssetInitializationResult.AssetResultCode.Success));
            return await taskCompletionSource.Task;
        }

    }
}
