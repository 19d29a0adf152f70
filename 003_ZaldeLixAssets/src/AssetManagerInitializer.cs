/*
 * Runs the enabled initializers from the load order one after another, awaiting each with the
 * asset manager data. Each result removes its initializer from a shared list. A per-frame check
 * waits for that list to be empty, then unsubscribes itself, sets Step to Done and loads the
 * configured start scene.
 */
using ZaldeLix.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace ZaldeLix.Assets
{
    public sealed class AssetManagerInitializer
    {
        public enum InitializationStep
        {
            PreInitialization = -1,
            Initializing = 0,
            Done = 1,
        }

        public InitializationStep Step { get; private set; } = InitializationStep.PreInitialization;

        List<IAssetInitializer> initializers = new();

        public void Initialize()
        {
            // Only the first call in play mode does anything, because later calls find Step
            // already past PreInitialization.
            if (Application.isPlaying && Step == InitializationStep.PreInitialization)
            {
                BedLog.Log("Initializing...");
                Step = InitializationStep.Initializing;

                RunInitializers();

                Updater.UpdateEvent += Update;
            }
        }

        void Update()
        {
            CheckForCompletion();
        }

        async void RunInitializers()
        {
            var orderResource = AssetInitializerLoadOrder.FromResources();
            // Entries that are disabled or whose type can't be resolved are skipped, so they never
            // hold up completion.
            var queue = initializers = new List<IAssetInitializer>(
                orderResource.Initializers
                .Where(i => i.Type != null && i.Enabled)
                .Select(i => i.CreateInstance()));

            BedLog.Log($"There are {initializers.Count} initializers");
            // Iterates a copy because each completion removes from the shared list. An exception
            // from an initializer becomes a Failure result, so the list still empties.
            foreach (var initializer in new List<IAssetInitializer>(queue))
            {
                try
                {
                    BedLog.Log("Running initializer [" + initializer.GetType().Name + "]");
                    OnAssetInitializerComplete(await initializer.Initialize(AssetManager.Data));
                }
                catch (Exception exception)
                {
                    OnAssetInitializerComplete(
                        new AssetInitializationResult(
                            initializer,
                            exception.ToString(),
                            AssetInitializationResult.AssetResultCode.Failure));
                }
            }
        }

        void OnAssetInitializerComplete(AssetInitializationResult result)
        {
            BedLog.Log($"{result.initializer.GetType().Name} finished with result [{result.status}] {result.message}");
            initializers.Remove(result.initializer);
        }

        void CheckForCompletion()
        {
            // With no enabled initializers the list is empty from the start, so Done is reached on
            // the first update.
            if (!initializers.Any())
            {
                Updater.UpdateEvent -= Update;
                Step = InitializationStep.Done;
                BedLog.Log("No more Initializers...");

                var target = AssetManager.Data.ApplicationStartTarget;
                LoadInitialScene(target);
            }
        }

        void LoadInitialScene(SceneMapping target)
        {
            if (target != null)
            {
                target.LoadSceneAsync(LoadSceneMode.Single).AllowSceneActivation = true;
                BedLog.Log("Loading initial scene " + target.name + "...");
            }
        }
    }
}
