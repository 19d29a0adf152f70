using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using Figment1;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;

namespace XnaTests
{
    /// <summary>
    /// Runs each test body on one thread that owns the game window and GL context: a fresh
    /// GameMain is started, run past its logo to the title menu, handed to the body, then disposed.
    /// </summary>
    static class GameHost
    {
        static readonly BlockingCollection<Action> work = new BlockingCollection<Action>();

        static GameHost()
        {
            new Thread(() => { foreach (Action a in work.GetConsumingEnumerable()) a(); }) { IsBackground = true }.Start();
        }

        public static void Run(Action<GameMain> body)
        {
            ExceptionDispatchInfo error = null;
            using (var done = new ManualResetEventSlim())
            {
                work.Add(() =>
                {
                    try
                    {
                        SoundEffect.Initialize(); // Game.Run does this; RunOneFrame does not
                        using (var game = new GameMain())
                        {
                            game.IsFixedTimeStep = false;
                            // A fixed-step frame makes one update, however slow the machine: no catch-up updates.
                            game.MaxElapsedTime = game.TargetElapsedTime;
                            for (int i = 0; i < 400 && !Get<bool>(game, "pastLogo"); i++)
                                game.RunOneFrame();
                            body(game);
                        }
                    }
                    catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); }
                    finally
                    {
                        // Disposing a game shuts OpenAL down; let the next game's Initialize start it again.
                        FieldInfo state = typeof(SoundEffect).GetField("_systemState", BindingFlags.NonPublic | BindingFlags.Static);
                        state.SetValue(null, Enum.ToObject(state.FieldType, 0));
                        Press();
                        done.Set();
                    }
                });
                done.Wait();
            }
            error?.Throw();
        }

        /// <summary>Holds exactly these keys down (none: all released).</summary>
        public static void Press(params Keys[] keys)
        {
            var held = (List<Keys>)typeof(Keyboard).GetField("_keys", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            held.Clear();
            held.AddRange(keys);
        }

        public static void Frames(Game game, int n)
        {
            for (int i = 0; i < n; i++)
                game.RunOneFrame();
        }

        public static T Get<T>(object o, string field) =>
            (T)o.GetType().GetField(field, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);

        public static void Set(object o, string field, object value) =>
            o.GetType().GetField(field, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).SetValue(o, value);

        /// <summary>The game's LoadManager with every load step done, as after the loading screen.</summary>
        public static LoadManager Loaded(GameMain game)
        {
            LoadManager lm = Get<LoadManager>(game, "LM");
            lm.Load4(); lm.Load5(); lm.Load6(); lm.Load7(); lm.Load8(); lm.Load9();
            lm.Load10(); lm.Load11(); lm.Load12(); lm.Load13(); lm.Load14(); lm.Load15();
            return lm;
        }

        /// <summary>Sublevel n of world 1 for Aranha alone, built as the game builds a level.</summary>
        public static Level NewLevel(GameMain game, int sublevel) =>
            new Level(Loaded(game), false, playerSelect.aranha, playerSelect.none, PlayerIndex.One, PlayerIndex.Two,
                game.Services, Path.Combine(AppContext.BaseDirectory, $"Content/Levels/1_{sublevel}.txt"), new Vector2(1, sublevel), 0, 1280,
                false, 0, new Vector2(100, 100), new Vector2(1, sublevel), 0, false, Guide.IsTrialMode);
    }
}
