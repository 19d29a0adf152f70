/*
 * Drives the real game through GameHost. Each test gets a fresh GameMain at the title menu,
 * simulates held keys with Press, advances with Frames or RunOneFrame, and reads or sets private
 * fields by name with Get and Set. Keys stay held until the next Press, so the tests release them
 * with an empty Press between strokes. Loops wait for a field to change but cap their frame count,
 * so a stuck game fails an assertion instead of hanging. Tests that walk or time events switch to
 * a fixed time step.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Figment1;
using Figment1.Particles;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;
using static XnaTests.GameHost;

namespace XnaTests
{
    public class GameTests
    {
        [Fact]
        public void PlayStoryLoadsFirstMapAndItsExitLeadsToTheNextMap()
        {
            Run(game =>
            {
                // Enter on the first entry leads to the character select; releasing for a frame
                // separates it from the next Enter.
                Press(Keys.Enter); // Story
                Frames(game, 1);
                Press();
                Frames(game, 1);
                Press(Keys.Enter); // the character select's default, Aranha
                Frames(game, 2);
                Press(Keys.Right); // hurries the intro scroll, then walks right
                Level level = null;
                // The level field stays null until the intro ends and a level is built; up to 3000
                // frames are allowed for that.
                for (int i = 0; i < 3000 && (level = Get<Level>(game, "level")) == null; i++)
                    game.RunOneFrame();
                // The story opens on sublevel 0 of world 1, whose exit at tile (30, 9) names
                // sublevel 1 as the next map.
                Assert.Equal(new Vector2(1, 0), new Vector2(level.levelID, level.sublevelID));
                Assert.NotNull(level.Aranha);
                Assert.Equal(new Vector2(1, 1), level.ReadExit(30, 9).nextLevel);

                game.IsFixedTimeStep = true; // walking is timed in seconds
                // 600 fixed frames of walking right bring Aranha to the exit. Up then takes it,
                // and the loop ends once the level field holds a different Level.
                Frames(game, 600); // to the wall beside the exit
                Press(Keys.Up);
                for (int i = 0; i < 400 && Get<Level>(game, "level") == level; i++)
                    game.RunOneFrame();
                Level next = Get<Level>(game, "level");
                Assert.Equal(new Vector2(1, 1), new Vector2(next.levelID, next.sublevelID));
                Assert.NotNull(next.Aranha);
            });
        }

        [Fact]
        public void OneDownThenEnterOpensTheCredits()
        {
            Run(game =>
            {
                // One Down from the first entry selects the credits; after Enter the credits list
                // must hold 15 lines.
                Press(Keys.Down);
                Frames(game, 1);
                Press();
                Frames(game, 1);
                Press(Keys.Enter);
                Frames(game, 1);
                Assert.True(Get<bool>(game, "inCredits"));
                Assert.Equal(15, Get<List<string>>(game, "myCredits").Count);
            });
        }

        [Fact]
        public void TrialListsBuyThatNeverPurchasesAndKeepsSecondPlayerOut()
        {
            Run(game =>
            {
                // In trial mode the last menu entry has type 3, the buy entry, three Downs from
                // the top.
                var menu = Get<List<MenuEntry>>(game, "menuEntries");
                Assert.Equal(3, menu.Last().type);
                for (int i = 0; i < 3; i++)
                {
                    Press(Keys.Down);
                    Frames(game, 1);
                    Press();
                    Frames(game, 1);
                }
                Assert.Equal(3, Get<MenuEntry>(game, "selected").type);
                Press(Keys.Enter); // on the buy entry: this profile may not purchase
                Frames(game, 1);
                // This profile may not purchase, so Enter on buy opens no marketplace and trial
                // mode stays on.
                Assert.Equal(0, Guide.MarketplaceShown);
                Assert.True(Guide.IsTrialMode);

                // character select, as after player one chose Play Story; O is player two's join
                Set(game, "inMain", false);
                Set(game, "characterSelect", true);
                Set(game, "p1set", true);
                // While in trial, player two's join key is ignored and multiplayer stays off.
                Press(Keys.O);
                Frames(game, 1);
                Assert.False(Get<bool>(game, "multiplayer"));

                // Trial mode is static state, so the finally block turns it back on for later
                // tests.
                Guide.SetTrialModeForTest(false);
                try
                {
                    // Out of trial, O joins player two. The buy entry is removed from the menu,
                    // and the selection falls back to the entry of type 2.
                    Press();
                    Frames(game, 1);
                    Press(Keys.O);
                    Frames(game, 1);
                    Assert.True(Get<bool>(game, "multiplayer"));
                    Assert.DoesNotContain(menu, e => e.type == 3);
                    Assert.Equal(2, Get<MenuEntry>(game, "selected").type);
                }
                finally { Guide.SetTrialModeForTest(true); }
            });
        }

        [Fact]
        public void TrialEndsAtTheSublevelSixBossWithTheBuyScreen()
        {
            Run(game =>
            {
                // Sublevel 6 is built directly and set as the current level, skipping the menus.
                // The loop runs until buyNow turns on, for at most 600 fixed frames.
                var level = NewLevel(game, 6);
                Set(game, "level", level);
                Set(game, "inGame", true);
                Set(game, "inMain", false);
                game.IsFixedTimeStep = true;
                for (int i = 0; i < 600 && !game.buyNow; i++)
                    game.RunOneFrame();
                Assert.True(level.inBoss);
                Assert.True(game.buyNow);
                // Reaching the boss in trial sets buyNow and clears the game's level field, while
                // the local variable still holds the Level whose inBoss was checked.
                Assert.Null(Get<Level>(game, "level"));
            });
        }

        [Fact]
        public void FallingIntoThePitRespawnsAtTheCheckpointInTheSameLevel()
        {
            Run(game =>
            {
                // Every load step is run first, as after the loading screen, and the level is then
                // entered through the private LoadNextLevel.
                Loaded(game);
                Set(game, "inGame", true);
                Set(game, "inMain", false);
                // entered as the first level is: no checkpoint touched yet, (0, 0)
                typeof(GameMain).GetMethod("LoadNextLevel", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(game,
                    new object[] { new Vector2(1, 1), 0, 0, new GameTime(), new Vector2(100, 100), Vector2.Zero, 0 });
                Level level = Get<Level>(game, "level");
                game.IsFixedTimeStep = true;
                Press(Keys.Right); // over the checkpoint beside the start, on into the pit
                // Falling in replaces the level, so the loop waits for a new Level object; its IDs
                // must still be (1, 1).
                for (int i = 0; i < 1200 && Get<Level>(game, "level") == level; i++)
                    game.RunOneFrame();
                Level next = Get<Level>(game, "level");
                Assert.NotSame(level, next);
                Assert.Equal(new Vector2(1, 1), new Vector2(next.levelID, next.sublevelID));
                // The expected position is x = 3 * 64 + 32 = 224 and y = 10 * 48 + 18 = 498.
                Assert.Equal(new Vector2(3 * 64 + 32, 10 * 48 + 18), next.Aranha.Position); // on the checkpoint tile (3, 9)
            });
        }

        [Fact]
        public void GroundDashGoesTheWayAranhaFaces()
        {
            Run(game =>
            {
                var level = NewLevel(game, 1);
                MethodInfo dash = typeof(Figment1.Sprites.Aranha).GetMethod("Dash", BindingFlags.NonPublic | BindingFlags.Instance);
                // Dash is private, so it is called by reflection with zero velocity and a 1/60 s
                // frame. Facing right must give a velocity of (1000, 0).
                level.Aranha.right = true;
                var velocity = (Vector2)dash.Invoke(level.Aranha, new object[] { Vector2.Zero, new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(1 / 60.0)) });
                Assert.Equal(new Vector2(1000, 0), velocity);
            });
        }

        /// <summary>
        /// Subclass used only to read the protected particle array and free list.
        /// </summary>
        class Probe : CombatParticleSystem
        {
            public Probe(Texture2D texture) : base(1, texture) { }
            public Particle[] Live => particles.Where(p => p.Active).ToArray();
            public int Free => freeParticles.Count;
        }

        [Fact]
        public void ParticleSystemSpawnsAgesAndFreesParticles()
        {
            Run(game =>
            {
                var dust = new Probe(Loaded(game).smashDust);
                Vector2 hit = new Vector2(100, 100);
                // One update with a hit spawns 40 to 49 particles from a pool of 50, none left
                // exactly on the hit point. Live plus free must total 50.
                dust.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(1 / 60.0)), true, hit);
                Assert.InRange(dust.Live.Length, 40, 49);
                Assert.Equal(50, dust.Live.Length + dust.Free);
                Assert.All(dust.Live, p => Assert.NotEqual(hit, p.Position));

                // A half-second update without a hit ages every particle out, returning all 50 to
                // the free list.
                dust.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(0.5)), false, hit);
                Assert.Empty(dust.Live);
                Assert.Equal(50, dust.Free);
            });
        }
    }
}
