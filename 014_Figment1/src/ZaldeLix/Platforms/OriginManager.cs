/*
 * Holds the process-wide Origin session: the SDK handle, profile name, persona and achievement
 * code live in static members that OriginAchievements reads. Initialize reports success at once.
 * The SDK callbacks form a chain, and each one re-enters the main thread through ThreadManager.
 * Profile data leads to a game-info request, and that result completes tcs, sets the language when
 * none is saved and hooks scene loads to update rich presence. In-game overlay open and close
 * events are rebroadcast through OnIGOChange.
 */
using System;

using System.Threading.Tasks;
using ZaldeLix.Assets;
using ZaldeLix.LegacyManagers;
using ZaldeLix.Utility;

using UnityEngine;
using UnityEngine.Scripting;
using UnityEngine.SceneManagement;

namespace ZaldeLix.Platforms
{
    [Preserve, DefaultNiceness(50)]
    sealed class OriginManager : IAssetInitializer
    {
        /// <summary>
        /// SafeAction backing the OnIGOChange event; the add and remove accessors forward
        /// subscribers to it.
        /// </summary>
        static readonly SafeAction<bool> onIGOChange = new SafeAction<bool>();

        public static event Action<bool> OnIGOChange
        {
            add { onIGOChange.Subscribe(value); }
            remove { onIGOChange.Unsubscribe(value); }
        }

        public static SDK OriginSDK { get; private set; }
        public static string ProductId { get; private set; }
        public static string ProfileName { get; private set; }

        public static string AchievementCode { get; private set; }
        
        const int TIMEOUT = 5000;

        static OriginManager instance;

        void HandleApplicationQuit()
        {
            BedLog.Log(this, "Origin SDK Shutting Down");
            // Nulling the handle after Shutdown makes Initialized false, so OriginAchievements
            // drops query responses that arrive later.
            OriginSDK.Shutdown();
            OriginSDK = null;
        }

        void OnReceiveProfileData(GetProfileResponseT response, OriginErrorT err)
        {
            ThreadManager.ExecuteInMainThread(() =>
            {
                // Each error path completes tcs with Failure and stops, so the game-info request
                // is made only after a good profile response.
                if (err != OriginErrorT.CORE_NO_ERROR)
                {
                    tcs.SetResult(new AssetInitializationResult(this, $"Origin profile [{err}]!", AssetInitializationResult.AssetResultCode.Failure));
                    return;
                }

                ProfileName = response.Persona;
                // A null PersonaId here makes PersonaId fall back to the SDK's default persona.
                personaId = response.PersonaId;
                BedLog.Log(this,"Connected to Origin - Greetings " + ProfileName + "!");

                OriginSDK.GetAllGameInfo(TIMEOUT, OnReceiveGameInfo);
            });
        }

        void OnReceiveGameInfo(GetAllGameInfoResponseT response, OriginErrorT err)
        {
            ThreadManager.ExecuteInMainThread(() =>
            {
                if (err != OriginErrorT.CORE_NO_ERROR)
                {
                    tcs.SetResult(new AssetInitializationResult(this, $"GameInfo: {err}", AssetInitializationResult.AssetResultCode.Failure));
                    return;
                }

                // Success is reported before the language and the scene hook are applied.
                tcs.SetResult(new AssetInitializationResult(this, AssetInitializationResult.AssetResultCode.Success));
                ApplyLanguage(response.InstalledLanguage);
                UnityEngine.SceneManagement.SceneManager.sceneLoaded += HandleSceneLoaded;
                
            });
        }
        void ApplyLanguage(string langStr) {
            var store = SaveManager.Configuration.Language;
            Language language;
            // A language that is already saved wins; Origin's language is parsed and saved only
            // when no saved value exists.
            if (!store.TryGetSavedValue(out language))
            {
                BedLog.Log(this, "Received origin language " + langStr);
                language = ParseOriginLanguage(langStr);
               store.Value = language;
                store.Save();
            }
        }

        /// <summary>
        /// Parse Origin language string and convert it to the language enum
        /// </summary>
        /// <param name="language">Language string reported by Origin</param>
        Language ParseOriginLanguage(string language)
        {
            // Normalises before matching: "zh_TW" becomes "zh_tw", splits into "zh" and "tw" and
            // gives ChineseTraditional, while "en_US" matches on "en".
            language = language.ToLowerInvariant().Trim();
            language = language.Replace(" ", "");
            var parts = language.Split('_');
            var isoCode = language.Substring(0, 2);
            var langType = parts[0];

            // see more:
            // http://developer.valvesoftware.com/wiki/Supported_Languages
            // http://msdn.microsoft.com/en-us/library/ee825488(v=cs.20).aspx
            // http://msdn.microsoft.com/en-us/library/ms253329.aspx
            switch (langType)
            {
                case "ar": return Language.Arabic;
                case "en": return Language.English;
                case "ja": return Language.Japanese;
                case "fr": return Language.French;
                case "de": return Language.German;
                case "da": return Language.Danish;
                case "it": return Language.Italian;
                case "pl": return Language.Polish;
                case "tr": return Language.Turkish;
                case "es": return Language.Spanish;
                case "ko": return Language.Korean;
                case "pt": return Language.Portuguese;
                case "ru": return Language.Russian;
                // Chinese needs a region or script part; "zh" alone, or "zh" with an unlisted
                // part, falls through to English.
                case "zh":
                    if (parts.Length > 1)
                    {
                        var countryCode = parts[1];
                        switch (countryCode)
                        {
                            case "hans":
                            case "cn":
                                return Language.ChineseSimplified;
                            case "hant":
                            case "tw":
                                return Language.ChineseTraditional;
                        }
                    }
                    break;
            }
            // Any unlisted language code ends here as English.
            return Language.English;
        }
        void HandleIGOEvent(IGOEventT evnt)
        {
            BedLog.Log(this, $"IGO: {evnt.State}!");
            // Subscribers get true when the overlay state is open and false for every other state.
            onIGOChange.Invoke(evnt.State == IGOStateT.IGO_STATE_OPEN);
        }

        void HandleSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            var sceneId = SceneManager.GetSceneName(SceneManager.GetSceneIdentifier(scene));
            // A named scene sets presence only when its localized text is non-empty, and an
            // unnamed scene clears presence with an empty description.
            if (!sceneId.IsNullOrEmpty())
            {
                var sceneName = LocalizationManager.Get(sceneId);
                if (!string.IsNullOrEmpty(sceneName))
                    SetPresence(sceneName);
            }
            else SetPresence();
        }

        void SetPresence(string description = "")
        {
            var callback = new ResponseCallbackT<ErrorSuccessT>((t, err) =>
            {
                BedLog.Log(this, $"Setting presence! {description} [{err}]");
            });


            // A non-empty description is wrapped in parentheses, so "Forest" is sent as
            // "(Forest)", and an empty one is sent as it is.
            OriginSDK.SetPresence(UserId, PresenceT.INGAME, string.IsNullOrEmpty(description) ? description : $"({description})", Application.productName, null, TIMEOUT, callback);
        }

        void ClientDisconnected()
        {
            BedLog.Log(this, "Origin Disconnected");
        }


        public override string ToString()
        {
            return "OriginManager";
        }

        /// <summary>
        /// Static, while tcs belongs to the instance; it is filled from the profile response.
        /// </summary>
        static ulong? personaId;
        TaskCompletionSource<AssetInitializationResult> tcs;

        public async Task<AssetInitializationResult> Initialize(AssetManagerData data)
        {
            var completionSource = new TaskCompletionSource<AssetInitializationResult>();
            completionSource.SetResult(new AssetInitializationResult(this, AssetInitializationResult.AssetResultCode.Success));
            return await completionSource.Task;
        }

        /// <summary>
        /// Needs both a live handle and an open connection, so it is false after
        /// HandleApplicationQuit.
        /// </summary>
        public static bool Initialized => OriginSDK != null && OriginSDK.IsConnected;
        public static ulong PersonaId => personaId ?? OriginSDK.DefaultPersona;

        public static ulong UserId => OriginSDK.DefaultUser;

        public static string ContentId => OriginSDK.ContentId;

        public static string OriginVersion => OriginSDK.OriginVersion;
    }
}
