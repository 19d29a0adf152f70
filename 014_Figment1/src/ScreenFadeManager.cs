/*
 * Keeps one fade manager, found in the scene or created through ManagerManager.CreateManager, that
 * caches the ScreenFader on its own GameObject and moves itself under ManagerRoot.PersistentRoot.
 */
using System;

using ZaldeLix.Utility;
using UnityEngine;
using ZaldeLix.LegacyManagers;

/// <summary>
/// Manages screen fading.
/// </summary>
public sealed class ScreenFadeManager : MonoBehaviour
{
    private ScreenFader screenFader;

    private static ScreenFadeManager instance;

    /// <summary>
    /// True while a create call is being awaited, so calls arriving meanwhile skip creation instead
    /// of starting another manager.
    /// </summary>
    private static bool isCreating;

    public static bool IsFading => Instance.screenFader.IsFading;

    public static bool HasInstance => instance != null;

    /// <summary>
    /// The screen fade manager instance.
    /// </summary>
    public static ScreenFadeManager Instance
    {
        get
        {
            EnsureExistence();
            return instance;
        }
    }

    /// <inheritdoc/>
    void Start()
    {
        if (!HasInstance)
        {
            instance = this;
            Initialize();
        }
        else if (instance != this)
        {
            this.Warning("Multiple Screeen Fade Managers in scene.");
            Destroy(this);
        }
    }

    /// <summary>
    /// Being async void, this is not awaited by callers, so when creation has not yet completed,
    /// the Instance getter returns null on that call.
    /// </summary>
    public static async void EnsureExistence()
    {
        if (instance == null && !isCreating)
        {
            var existingScreenFadeManager = FindObjectOfType<ScreenFadeManager>();

            if (existingScreenFadeManager == null)
            {
                isCreating = true;
                try
                {
                    existingScreenFadeManager = await ManagerManager.CreateManager<ScreenFadeManager>();
                }
                finally
                {
                    isCreating = false;
                }
                existingScreenFadeManager.name = "ScreenFadeManager";
            }

            instance = existingScreenFadeManager;
            instance.Initialize();
        }
    }

    void Initialize()
    {
        // Reads instance, which both Start and EnsureExistence set to this component before
        // calling Initialize.
        screenFader = instance.GetComponent<ScreenFader>();

        // Passing false keeps the local position, rotation and scale rather than the world ones.
        transform.SetParent(ManagerRoot.PersistentRoot, false);
    }

    public static ScreenFader ScreenFader => Instance.screenFader;
}
