/*
 * Drives the launcher against a local FileServer: Serve writes a content tree and a
 * remote-settings file naming the server and the tags, Start builds a fresh controller with its
 * view, and tests poll frames with Loop.RunUntil until the model or bridge they inspect appears.
 * Internal launcher types and members are reached by reflection, by type name or through Loop.Get
 * and Loop.Set by member name. Shared static state is put back: build metadata in a finally block,
 * Navigation by resetting it before and after use. The link parser theory needs no scene, only a
 * subclass that records what it would open.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using Brivono.Launcher;
using UnityEngine;
using Xunit;

namespace UnityTests.Launcher
{
    [Collection("player loop")]
    public class LauncherTests
    {
        // Serves the launcher's content; the game's bridge (FigmentLauncherBridge) reads its server path and tags from the remote settings.
        static FileServer Serve(string tags = "BrivonoLauncher;figment")
        {
            // The content tree below lives under v2, the path the remote settings hand to the
            // launcher.
            var s = new FileServer();
            // The root lists two games, other then figment, plus the localization CSV and one
            // icon.
            s.Write("v2/content.yml", "games: [other, figment]\nassets:\n  localizations-path: text/loc.csv\n  icons:\n    video: icons/video.png\n");
            // CRLF rows with English and German columns; fig-body's German cell is empty, and its
            // quoted English text with doubled quotes reads back as A game, with "news".
            s.Write("v2/text/loc.csv", "key,en,de\r\nfig-header,Figment,Figment DE\r\nfig-body,\"A game, with \"\"news\"\"\",\r\nnews-1,Trailer,Vorschau\r\n");
            s.Write("v2/icons/video.png", FileServer.Png(4, 4));
            // Two entries: demo first, then the figment-tagged one with colour '#FF8800', its art,
            // its two text keys and two news children listed b before a.
            s.Write("v2/figment/content.yml", "- tag: demo\n  thumbnail: demo.png\n- tag: figment\n  color: '#FF8800'\n  thumbnail: thumb.png\n  logo: logo.png\n  background: bg.png\n  text: [fig-header, fig-body]\n  children: [news/b, news/a]\n");
            // Other has no text and no children, and its thumb.png is not served.
            s.Write("v2/other/content.yml", "- thumbnail: thumb.png\n  text: []\n  children: []\n");
            // Only news/a carries a link, a video file.
            s.Write("v2/news/a/content.yml", "- thumbnail: t.png\n  text: [news-1]\n  link: clip.mp4\n");
            s.Write("v2/news/b/content.yml", "- thumbnail: t.png\n  text: [news-1]\n");
            // Every served picture is a 16 by 9 PNG, so a width of 16 shows a loaded thumbnail.
            foreach (var p in new[] { "figment/thumb.png", "figment/logo.png", "figment/bg.png", "news/a/t.png", "news/b/t.png" })
                s.Write("v2/" + p, FileServer.Png(16, 9));
            // The settings give the server's v2 path and the tag list, by default
            // BrivonoLauncher;figment.
            s.Write("remote.json", $"{{\"brivono-launcher-path\":\"{s.Url}/v2\",\"brivono-launcher-tags\":\"{tags}\"}}");
            Environment.SetEnvironmentVariable("UNITY_STANDIN_REMOTE_SETTINGS", Path.Combine(s.Root, "remote.json"));
            // A new play session: the launcher's remote setting and the remote settings are read afresh.
            typeof(RemoteSetting).GetMethod("Reset", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
            RemoteSettings.ForceUpdate();
            // One 0.02-second frame runs after the forced update, before any launcher is created.
            PlayerLoopRunner.RunFrame(0.02f);
            return s;
        }

        static LauncherController Start()
        {
            // The bridge is found in the scene if there; an earlier test's one would keep its tags.
            foreach (var bridge in UnityEngine.Object.FindObjectsOfType<MonoBehaviour>().OfType<ILauncherBridge>())
                UnityEngine.Object.DestroyImmediate(((MonoBehaviour)bridge).gameObject);
            var go = new GameObject("Launcher");
            var controller = go.AddComponent<LauncherController>();
            var view = new GameObject("View");
            view.transform.SetParent(go.transform);
            // LauncherView is looked up by its full name in the launcher assembly and added to a
            // child of the controller's object.
            view.AddComponent(typeof(ILauncherBridge).Assembly.GetType("Brivono.Launcher.LauncherView"));
            return controller;
        }

        [Fact]
        public void LauncherBuildsHomeGameGamesAndNewsFromServer()
        {
            using var server = Serve();
            SaveManager.Configuration.Language.Value = Language.German;
            var controller = Start();
            object model = null;
            // The model is cached once found; the wait ends when both games are listed and the
            // home game is ready.
            Assert.True(Loop.RunUntil(() => (model ??= Loop.Get(controller, "Model")) != null
                && ((IDictionary)Loop.Get(model, "Games")).Count == 2 && (bool)Loop.Get(Loop.Get(model, "HomeGame"), "IsReady")));

            var home = Loop.Get(model, "HomeGame");
            Assert.Equal("figment", home.ToString());
            Assert.Equal(0, Loop.Get(home, "Index"));
            // The entry tagged like the bridge (remote tags) is taken over the first one; texts come localized, an empty cell in English.
            var text = Loop.Get(home, "Text");
            Assert.Equal("Figment DE", Loop.Get(text, "Header"));
            Assert.Equal("A game, with \"news\"", Loop.Get(text, "Body"));
            // '#FF8800' gives red 1, green 0x88/255 (136/255, about 0.533) and blue 0.
            Assert.Equal(new Color(1f, 0x88 / 255f, 0f), Loop.Get(home, "Color"));
            var thumbnail = (Texture)Loop.Get(Loop.Get(Loop.Get(home, "Thumbnail"), "Value"), "Texture");
            Assert.Equal(16, thumbnail.width);

            // News is awaited separately, until the home game's list holds both children.
            Assert.True(Loop.RunUntil(() => ((IList)((IDictionary)Loop.Get(model, "News"))[home]).Count == 2));
            var news = ((IEnumerable)((IDictionary)Loop.Get(model, "News"))[home]).Cast<object>().ToList();
            // The news keeps the order of the children list, b before a.
            Assert.Equal(new[] { "news/b", "news/a" }, news.Select(n => n.ToString()));
            // news[1] is news/a, whose key news-1 reads Vorschau in German.
            Assert.Equal("Vorschau", Loop.Get(Loop.Get(news[1], "Text"), "Header"));
            Assert.True(Loop.RunUntil(() => news.All(n => (bool)Loop.Get(n, "IsReady"))));

            // The set holds every path the server was asked for.
            var asked = server.Requests.ToHashSet();
            Assert.Contains("/v2/text/loc.csv", asked);
            Assert.Contains("/v2/icons/video.png", asked);
            Assert.Contains("/v2/news/a/t.png", asked);
            // Only the home game's art is fetched up front.
            Assert.DoesNotContain("/v2/other/thumb.png", asked);
            UnityEngine.Object.DestroyImmediate(controller.gameObject);
        }

        [Fact]
        public void GameWithoutNewsIsLoaded()
        {
            using var server = Serve();
            // A game entry with no children list: a game without news.
            server.Write("v2/other/content.yml", "- thumbnail: thumb.png\n  text: []\n");
            var controller = Start();
            object model = null;
            Assert.True(Loop.RunUntil(() => (model ??= Loop.Get(controller, "Model")) != null
                && ((IDictionary)Loop.Get(model, "Games")).Count == 2));
            UnityEngine.Object.DestroyImmediate(controller.gameObject);
        }

        [Fact]
        public void LocalizationsSkipColumnThatIsNoCulture()
        {
            var type = typeof(ILauncherBridge).Assembly.GetType("Brivono.Launcher.Localizations");
            // The third column header, translator notes, names no culture.
            var csv = "key,en,translator notes\r\ntitle,Start,shown on the button\r\n";
            ((System.Threading.Tasks.Task)type.GetMethod("Create").Invoke(null, new object[] { csv, System.Globalization.CultureInfo.GetCultureInfo("en") })).GetAwaiter().GetResult();
            Assert.Equal("Start", type.GetMethod("GetString").Invoke(null, new object[] { "title" }));
        }

        [Fact]
        public void ExitReturnsToGameThroughBridge()
        {
            using var server = Serve();
            var controller = Start();
            object bridge = null;
            Assert.True(Loop.RunUntil(() => (bridge = Loop.Get(controller, "Bridge")) != null));
            // With the default tags the bridge sets activateNews, unlike the disabled case below.
            Assert.NotNull(Loop.Get(bridge, "activateNews"));
            // As if the splash screen had handed over to the launcher.
            bool returned = false;
            // The callback is replaced so the return to the game can be observed.
            Loop.Set(bridge, "nextLevelCallback", (Action)(() => returned = true));
            // Raised here so the exit can be seen to clear it.
            InputManager.BrivonoNewsActive = true;
            // The view has no landing screen here, so hiding it fails; the bridge still gets control back.
            var exit = controller.Exit();
            Assert.True(Loop.RunUntil(() => exit.IsCompleted));
            Assert.True(returned);
            Assert.False(InputManager.BrivonoNewsActive);
            UnityEngine.Object.DestroyImmediate(controller.gameObject);
        }

        [Fact]
        public void DisabledLauncherStaysUnhooked()
        {
            // A build whose metadata lacks the activation key, and remote tags without it.
            var metadata = ZaldeLix.Versioning.Version.Metadata.Lookup;
            // Remove hands back the stored key, which the finally block puts back if it was
            // present.
            bool had = metadata.Remove("BrivonoLauncher", out var key);
            // Tags without BrivonoLauncher.
            using var server = Serve("figment");
            try
            {
                var controller = Start();
                object bridge = null;
                Assert.True(Loop.RunUntil(() => (bridge = Loop.Get(controller, "Bridge")) != null));
                // The condition never holds, so this only runs frames up to the bound of 300,
                // giving any late enabling time to happen; its result is ignored.
                Loop.RunUntil(() => false, 300);
                Assert.False(((ILauncherBridge)bridge).IsLauncherEnabled);
                Assert.Null(Loop.Get(bridge, "activateNews"));
                UnityEngine.Object.DestroyImmediate(controller.gameObject);
            }
            finally { if (had) metadata["BrivonoLauncher"] = key; }
        }

        [Fact]
        public void Navigation_MoveAlongARowOfHiddenItems_FindsNothing()
        {
            // A row of two tiles, both hidden (as while downloading), the highlight on one of them.
            var navigation = typeof(ILauncherBridge).Assembly.GetType("Brivono.Launcher.Navigation");
            // Navigation keeps static state, so it is reset before this test and again at its end.
            navigation.GetMethod("Reset", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
            var view = new GameObject("View");
            var launcherView = view.AddComponent(typeof(ILauncherBridge).Assembly.GetType("Brivono.Launcher.LauncherView"));
            var tiles = new[] { new GameObject("a"), new GameObject("b") };
            foreach (var tile in tiles)
            {
                // Each tile is made inactive before it joins the view.
                tile.SetActive(false);
                tile.transform.SetParent(view.transform);
                tile.AddComponent<HighlightableItem>();
            }
            // Initialized with the view and null as its second argument, then switched on.
            navigation.GetMethod("Initialize").Invoke(null, new object[] { launcherView, null });
            navigation.GetMethod("SetActive").Invoke(null, new object[] { true });

            // Moving right from tile a meets only the inactive tile b, so no highlight is set.
            navigation.GetMethod("Navigate", new[] { typeof(GameObject), typeof(InputNavigation) }).Invoke(null, new object[] { tiles[0], InputNavigation.Right });
            Assert.Null(navigation.GetProperty("Highlight").GetValue(null));
            navigation.GetMethod("Reset", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
            UnityEngine.Object.DestroyImmediate(view);
        }

        /// <summary>
        /// Records the URI instead of opening it, so the theory can check what an action would
        /// open.
        /// </summary>
        class RecordingParser : DefaultLinkParser
        {
            public string Opened;
            protected override void Open(string uri) => Opened = uri;
        }

        [Theory]
        [InlineData("news/clip.MP4", LinkType.EmbeddedVideo, "video")]
        [InlineData("itms-apps://apps.apple.com/app/1", LinkType.Browser, "app-store")]
        [InlineData("market://details?id=x", LinkType.Browser, "play-store")]
        [InlineData("https://play.google.com/store/apps", LinkType.Browser, "link")]
        [InlineData("https://store.steampowered.com/app/1", LinkType.Browser, "steam")]
        [InlineData("https://www.epicgames.com/store/p/x", LinkType.Browser, "epic")]
        [InlineData("mailto:team@example.org", LinkType.Browser, "link")]
        public void LinkParserPicksTypeAndIcon(string link, LinkType type, string icon)
        {
            var parser = new RecordingParser();
            var parsed = ((ILinkParser)parser).Parse(link);
            Assert.Equal((type, icon), (parsed.type, parsed.icon));
            // Parsing alone opens nothing; only invoking the action passes the original link to
            // Open.
            Assert.Null(parser.Opened);
            parsed.action();
            Assert.Equal(link, parser.Opened);
        }
    }
}
