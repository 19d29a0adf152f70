using System;
using System.Collections.Generic;
using ZaldeLix.Assets;
using ZaldeLix.Persistence;
using ZaldeLix.Utility;
using UnityEngine;
using ZaldeLix.LegacyManagers;

namespace Figment.IAP
{

    /// <summary>
    /// Handles how in app purchasing integration works when building the app for the app store related systems.
    /// </summary>
    public class IAPManager : MonoBehaviour
    {
        /// <summary>
        /// The "metadata" key for whether to enable the metadata systems or not.
        /// </summary>
        public const string INN_APP_PURCHASE_METADATA_KEY = "InAppPurchase";

        /// <summary>
        /// The string id for unlocking all of the whole game.
        /// In Xcode use this id to reprocess IAP purchase.
        /// </summary>
        public const string FigmentUnlockID = "unlockFigment";
        private const string FigmentUnlockIDGoogle = "unlock_figment";

        public const string LauncherDisableID = "remove_launcher";
        public const string WhitelistedScenesID = "paywall_scene_whitelist";
        #region Instance Management
        private static IAPManager instance;

        /// <summary>
        /// Internal static instance access to the game's IAPManager.
        /// </summary>
        public static IAPManager Instance
        {
            get
            {
                EnsureExistence();
                return instance;
            }
        }
        /// <summary>
        /// Ensures that there is an IAPManager in existence.
        /// </summary>
        public static async void EnsureExistence()
        {
            if (instance != null)
                return;

            // This is async void: the first caller may get a null Instance until CreateManager
            // completes, and callers that arrive during the await can start a second creation.
            instance = await ManagerManager.CreateManager<IAPManager>();
            instance.name = "IAPManager";
            instance.Initialize();
        }
        #endregion

        #region PaywallInstance
        [SerializeField]
        private List<SceneMapping> essentialSceneWhitelist;
        [SerializeField]
        private List<SceneMapping> freeToPlaySceneWhitelist;

        private List<string> sceneWhiteList = new List<string>();

        private readonly RemoteSettingsStorage remoteStorage = new RemoteSettingsStorage();
        #endregion
        #region Properties and Fields
        private static readonly SafeAction onGameUnlockPurchased = new SafeAction();

        /// <summary>
        /// Listen to this event to catch whenever the game was unlocked via the in app purchase.
        /// </summary>
        public static event Action OnGameUnlockPurchased
        {
            add
            {
                onGameUnlockPurchased.Subscribe(value);
            }
            remove
            {
                onGameUnlockPurchased.Unsubscribe(value);
            }
        }

        /// <summary>
        /// Indicates whether the main game unlock was purchased..
        /// </summary>
        public static bool GameUnlockPurchased
        {
            get
            {
                EnsureExistence();
                return gameUnlockPurchased;
            }
            private set
            {
                // The event fires only on a false-to-true change; setting true again or clearing
                // the flag does not invoke it.
                bool wasPurchased = gameUnlockPurchased;
                gameUnlockPurchased = value;

                if (gameUnlockPurchased && !wasPurchased)
                {
                    //since we just got the purchase
                    onGameUnlockPurchased.Invoke();
                }
            }
        }

        /// <summary>
        /// Bool indicating whether the launcher was purchased.
        /// </summary>
        public static bool LauncherDisabled { get; private set; }
        #endregion

        private static bool gameUnlockPurchased;
        /// <summary>
        /// Initializes the IAPManager when it gets created.
        /// </summary>
        public void Initialize()
        {
            transform.parent = ManagerRoot.PersistentRoot;
            gameUnlockPurchased = false;

            // When the metadata key is missing or false, the game counts as fully unlocked and
            // every scene is free.
            if (!ZaldeLix.Versioning.Version.Metadata.TryGetValue(INN_APP_PURCHASE_METADATA_KEY, out bool inAppPurchaseEnabled) || !inAppPurchaseEnabled)
            {
                gameUnlockPurchased = true;
                return;
            }
        }

        #region Purchase
        /// <summary>
        /// Initiates a purchase of the given product ID.
        /// </summary>
        /// <param name="productID">The product ID to purchase.</param>
        public static void InitiatePurchase(string productID)
        {
        }

        /// <summary>
        /// Restore purchases (For game unlock only.)
        /// </summary>
        public static void RestorePurchases()
        {
        }

        /// <summary>
        /// Invoked when purchases are restored.
        /// </summary>
        /// <param name="successful">Bool indicating whether the restore operation was a success.</param>
        private static void PurchasesRestored(bool successful)
        {
        }
        #endregion

        /// <summary>
        /// Returns true whether a scene is whitelisted and can be entered.
        /// </summary>
        /// <param name="scene">The scene to check.</param>
        /// <returns>True if the scene is on the whitelist, otherwise false.</returns>
        public static bool IsSceneWhitelisted(SceneMapping scene)
        {
            // Names are compared in lower case; the whitelist is stored lower-cased too.
            return Instance.sceneWhiteList.Contains(scene.Name.ToLowerInvariant());
        }


        public static bool IsSceneFree(SceneMapping scene)
        {
            return GameUnlockPurchased || IsSceneWhitelisted(scene);
        }
        /// <summary>
        /// Returns the localized price string for the given product ID; always empty in this build.
        /// </summary>
        /// <param name="productID">The product id to get the price for.</param>
        public static string GetLocalizedPriceString(string productID)
        {
            return "";
        }

        /// <summary>
        /// Whether the apple receipt is valid.
        /// </summary>
        /// <param name="receipt">The apple receipt to check.</param>
        /// <returns>True if the receipt is valid, otherwise false.</returns>
        private bool ValidateReceipt(string receipt)
        {
            return true;
        }

        private void RemoteSettingsUpdated(bool wasUpdatedFromServer, bool settingsChanged, int serverResponse)
        {
            UpdateSceneWhitelist();
        }

        private void UpdateSceneWhitelist()
        {
            // Essential scenes are always whitelisted. A non-empty remote list replaces the
            // free-to-play list; an empty or missing one falls back to it.
            sceneWhiteList.Clear();

            foreach (var scene in this.essentialSceneWhitelist)
            {
                this.sceneWhiteList.Add(scene.Name.ToLowerInvariant());
            }

            if (this.remoteStorage.TryGetString(WhitelistedScenesID, out var whitelistedScenes))
            {
                // Entries are separated by semicolons and empty entries are dropped, so ";;"
                // counts as no remote list.
                var scenes = whitelistedScenes.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

                if (scenes.Length > 0)
                {
                    foreach (var scene in scenes)
                    {
                        sceneWhiteList.Add(scene.ToLowerInvariant());
                    }

                    return;
                }
            }

            foreach (var scene in this.freeToPlaySceneWhitelist)
            {
                this.sceneWhiteList.Add(scene.Name.ToLowerInvariant());
            }
        }

        [InspectorButton]
        private void ToggleGameBought()
        {
            GameUnlockPurchased = !GameUnlockPurchased;
        }
        [InspectorButton]
        private void TakeScreenshot()
        {
            ScreenCapture.CaptureScreenshot("screenshot.png");
        }
    }
}
