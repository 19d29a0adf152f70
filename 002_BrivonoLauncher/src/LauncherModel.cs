/*
 * Finds the host's bridge by reflection, then loads the server's content.yml into a Root and
 * creates a Game, with its News, for each listed game name. Loading starts in the constructor and
 * is not awaited there; GetBridge, GetRoot and GetHomeGame return a stored value at once or wait
 * for the matching event. Names found in the bridge's Tags are home games: they are ordered first,
 * and their visuals and news are downloaded straight away. Dispose drops every event subscriber
 * and disposes the WebHelper.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using UnityEngine;

namespace Brivono.Launcher
{
    internal class LauncherModel : System.IDisposable
    {
        private readonly LauncherController _controller;
        
        /// <summary>
        /// Keyed by game name; a game is added only after all of its news items have been
        /// attempted.
        /// </summary>
        public Dictionary<string, Game> Games { get; } = new Dictionary<string, Game>();
        /// <summary>
        /// News per game, re-sorted by Index after each insert; items whose data could not be
        /// fetched are absent.
        /// </summary>
        public Dictionary<Game, List<News>> News { get; } = new Dictionary<Game, List<News>>();

        public LauncherModel(LauncherController controller, GameObject gameObject)
        {
            _controller = controller;

            try
            {
                Initialize(gameObject);
            }
            catch (System.Exception e)
            {
                Utils.Log($"{e}");
            }
        }

        public WebHelper WebHelper { get; set; }

        public ILauncherBridge Bridge { get; set; }

        public Game HomeGame { get; private set; }
        private string ServerPath => Bridge.ServerPath;
        private HashSet<string> Tags => Bridge.Tags;
        public Root RootData { get; private set; }

        public void Dispose()
        {
            OnBridgeFound = null;
            OnRootFound = null;
            OnGameFound = null;
            OnNewsFound = null;
            WebHelper?.Dispose();
        }

        private async Task Initialize(GameObject gameObject)
        {
            try
            {
                Bridge = await FindBridge();
                OnBridgeFound?.Invoke(Bridge);
                // WebHelper takes the bridge, and FindRootData needs WebHelper, so the bridge must
                // be found first.
                WebHelper = new WebHelper(gameObject, Bridge);
                await FindRootData(Bridge.Language);
            }
            catch (System.Exception e)
            {
                Utils.Log($"{e}");
            }
        }

        public event System.Action<ILauncherBridge> OnBridgeFound;
        public event System.Action<Root> OnRootFound;
        public event System.Action<Game> OnGameFound;
        public event System.Action<News> OnNewsFound;

        public async Task<ILauncherBridge> GetBridge()
        {
            // Returns the stored bridge if discovery has finished; otherwise subscribes and waits
            // for OnBridgeFound. TrySetResult makes a second firing of the event harmless.
            if (Bridge != null) return Bridge;

            var tcs = new TaskCompletionSource<ILauncherBridge>();
            OnBridgeFound += bridge => { tcs.TrySetResult(bridge); };
            return await tcs.Task;
        }

        public async Task<Root> GetRoot()
        {
            if (RootData != null) return RootData;

            var tcs = new TaskCompletionSource<Root>();
            OnRootFound += root => { tcs.TrySetResult(root); };
            return await tcs.Task;
        }

        public async Task<Game> GetHomeGame()
        {
            if (HomeGame != null) return HomeGame;

            var tcs = new TaskCompletionSource<Game>();

            // Non-home games are ignored, so this task completes only when a home game is created;
            // if no game name matches Tags, it never completes.
            OnGameFound += game =>
            {
                if (game.IsHomeGame == false) return;
                tcs.TrySetResult(game);
            };

            return await tcs.Task;
        }

        private async Task<ILauncherBridge> FindBridge()
        {
            // Assemblies whose names contain mscorlib or UnityEngine are skipped; every other
            // loaded assembly is searched for concrete ILauncherBridge implementations.
            var localAssemblies = System.AppDomain.CurrentDomain.GetAssemblies()
                                        .Where(a => a.FullName.Contains("mscorlib")       == false &&
                                                    a.FullName.Contains("UnityEngine") == false).ToList();

            var type = typeof(ILauncherBridge);

            ILauncherBridge launcherBridge = null;
            
            foreach (var s in localAssemblies)
            {
                try
                {
                    // GetTypes throws ReflectionTypeLoadException when some types in an assembly
                    // cannot be loaded; the catch below skips that whole assembly.
                    foreach (var t in s.GetTypes().Where(t => !t.IsAbstract && !t.IsInterface && type.IsAssignableFrom(t)))
                    {
                        // MonoBehaviour implementations are taken from the scene or added to a new
                        // GameObject. After a scene instance is found, the loop goes on to the
                        // next type, and break leaves only this assembly's loop, so a later match
                        // overwrites launcherBridge.
                        if (typeof(MonoBehaviour).IsAssignableFrom(t))
                        {
                            launcherBridge = UnityEngine.Object.FindObjectOfType(t) as ILauncherBridge;
                            if (launcherBridge != null) continue;

                            Utils.Log($"Could not find {t} in current scene... Instantiating");
                            launcherBridge = new GameObject().AddComponent(t) as ILauncherBridge;
                            break;
                        }
                        
                        launcherBridge = System.Activator.CreateInstance(t) as ILauncherBridge;
                        break;
                    }
                }
                
                catch (ReflectionTypeLoadException)
                {
                }
            }

            if (launcherBridge == null) return null;
            // The object returned by the bridge's Initialize becomes Model.Bridge, and that is
            // what GetBridge callers receive.
            return await launcherBridge.Initialize();
        }
        
        private async Task FindRootData(CultureInfo language)
        {
            //Load assets
            var initData = Utils.Deserialize<InitData>(await WebHelper.GetText($"{ServerPath}/content.yml"));

            RootData = await Root.Create(initData, language, ServerPath, WebHelper);
            OnRootFound?.Invoke(RootData);
            
            // OrderByDescending on a bool puts names found in Tags first, because true sorts after
            // false, and it keeps the original order within each group. For example, games [a, b,
            // c] with tag b become [b, a, c] with indices 0, 1, 2.
            var gameList = RootData.Games.OrderByDescending(g => IsHomeGame(g)).ToList();

            for (var i = 0; i < gameList.Count; i++)
            {
                var gameName = gameList[i];
                // Games are created without awaiting, so they load concurrently and can raise
                // OnGameFound in any order; Index keeps the listed order.
                _ = CreateGame(gameName, i);
            }
        }

        private async Task<News> CreateNews(Game game, string name, int index)
        {
            var newsRawData = await WebHelper.GetRawData($"{ServerPath}/{name}");
            // A news item whose data comes back null is dropped, and its index is left as a gap.
            if (newsRawData == null) return null;

            var news = new News(name, newsRawData.Value, game, index);

            if (News.TryGetValue(game, out var newsList) == false)
            {
                newsList = News[game] = new List<News>();
            }

            newsList.Add(news);

            OnNewsFound?.Invoke(news);

            // Only the news of home games is downloaded here; other news items keep just their
            // URLs until Download is called elsewhere.
            if (news.Parent.IsHomeGame)
                news.Download();

            // Sorting after each add keeps the list ordered by Index, even though the news items
            // of one game finish in any order.
            newsList.Sort();

            return news;
        }

        private bool IsHomeGame(string name)
        {
            return Tags.Contains(name, System.StringComparer.InvariantCultureIgnoreCase);
        }

        private async Task<Game> CreateGame(string name, int index)
        {
            var isHomeGame = Tags.Contains(name, System.StringComparer.InvariantCultureIgnoreCase);

            var gameType = isHomeGame ? "home" : "away";
            var gameRawData = await WebHelper.GetRawData($"{ServerPath}/{name}", gameType);
            if (gameRawData == null) return null;

            var game = new Game(name, gameRawData.Value, isHomeGame, index);

            var newsTasks = new List<System.Threading.Tasks.Task>();

            for (var i = 0; i < (gameRawData.Value.children?.Count ?? 0); i++)
            {
                var newsName = gameRawData.Value.children[i];
                newsTasks.Add(CreateNews(game, newsName, i));
            }

            // Waits for every news item of this game, so OnGameFound subscribers see News[game]
            // complete; the entry is absent when the game has no news.
            await System.Threading.Tasks.Task.WhenAll(newsTasks);
            Games[game.ToString()] = game;

            if (game.IsHomeGame)
            {
                HomeGame = game;
                // Home-game visuals start downloading at once and are not awaited.
                game.Download();
            }

            OnGameFound?.Invoke(game);

            return game;
        }
    }
}
