/*
 * The data side of the Origin session that OriginManager and OriginAchievements talk to. It holds
 * settable session properties, request methods that take a timeout and a typed ResponseCallbackT,
 * and the response types those callbacks carry. Shutdown is the only method that changes state.
 */
using System;


namespace ZaldeLix.Platforms
{
    class SDK
    {
        public bool IsConnected { get; set; }

        public ulong DefaultPersona { get; set; }
        /// <summary>
        /// Used by OriginManager.UserId for every presence and achievement request.
        /// </summary>
        public ulong DefaultUser { get; set; }

        public string ContentId { get; set; }
        public string OriginVersion { get; set; }
		
		public Action Disconnected { get; set; }

        // No Origin client runs beside the game: the calls below send nothing and no response
        // callback comes.
        public void Shutdown()
        {
            // Clearing the flag turns OriginManager.Initialized false.
            IsConnected = false;
        }

        public void GetAllGameInfo(int Timeout, ResponseCallbackT<GetAllGameInfoResponseT> Callback)
        {
        }

        public void SetPresence(ulong UserId, PresenceT Presence, string RichPresence, string GamePresence, string SessionString, int Timeout, ResponseCallbackT<ErrorSuccessT> Callback)
        {
        }

        public void QueryAchievements(ulong UserId, ulong PersonaId, bool All, string GameId, int Timeout, ResponseCallbackT<AchievementSetsT> Callback)
        {
        }

        public void GrantAchievement(ulong UserId, ulong PersonaId, string AchievementId, string AchievementCode, int Progress, int Timeout, ResponseCallbackT<AchievementT> Callback)
        {
        }

        public class StartupInputT
        {
            public string ContentId { get; set; }
            public string Title { get; set; }
		}

		public class StartupOutputT
		{
            public string ProductId { get; set; }
		}
    }

    public class ErrorSuccessT
    {
    }

    public class GetAllGameInfoResponseT
    {
        public string InstalledLanguage { get; set; }
    }

    public class GetProfileResponseT
    {
        /// <summary>
        /// Nullable so that OriginManager can fall back to DefaultPersona when the profile gives
        /// none.
        /// </summary>
        public ulong? PersonaId { get; set; }

        public string Persona { get; set; }
    }

    public class IGOEventT
    {
        public IGOStateT State { get; set; }
    }
    
    public class AchievementSetsT 
    {
        /// <summary>
        /// An array of sets, each holding its own array; OriginAchievements flattens all the sets'
        /// Achievement entries before matching.
        /// </summary>
        public AchievementSet[] AchievementSet { get; set; }
    }
    
    public class AchievementSet 
    {
        public AchievementT[] Achievement { get; set; }
    }

    public class AchievementT
    {
        /// <summary>
        /// Read by OriginAchievements as the Origin-side progress.
        /// </summary>
        public int Progress { get; set; }
        public int Total { get; set; }
        
        /// <summary>
        /// Compared against each game achievement's ToIdentifier().
        /// </summary>
        public string Id {get;set;}
    }
}
