/*
 * Drives the AchievementManager singleton and its AchievementStorage, checking progress rules,
 * platform grants, and the save format read through MemoryStreamStateWriter and
 * MemoryStreamStateReader. The manager is shared between tests, so each test clears it or swaps in
 * its own storage and platform and then restores them.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Xunit;
using ZaldeLix.State;

namespace UnityTests.Game
{
    /// <summary>
    /// Achievements from Resources/Achievements/Achievements.json: progress through the manager
    /// (platform: the log-only one) and the per-save storage format.
    /// </summary>
    [Collection("game")]
    public class AchievementTests
    {
        [Fact]
        public void Progress_MovesForwardOnly_ClampsAtSteps_AndRoundTripsThroughStorage()
        {
            AchievementManager manager = AchievementManager.Instance;
            // ClearState zeroes any progress left by earlier tests.
            manager.ClearState();
            var changed = new List<int>();
            void OnChanged(Achievement a) => changed.Add(a.Progress);
            manager.OnAchievementChanged += OnChanged;

            // Trace for id 2, which has 5 steps. Setting 3 fires an event. Setting 1 is lower, so
            // it is ignored and fires no event. Adding 4 gives 7, which is clamped to 5. Then id 1
            // goes to 1. The events record 3, 5, 1.
            manager.SetProgress(2, 3);
            manager.SetProgress(2, 1);
            manager.AddProgress(2, 4);
            manager.AddProgress(1, 1);
            manager.OnAchievementChanged -= OnChanged;

            Achievement explorer = manager.storage.GetAchievementInstance(2);
            Assert.Equal(new[] { 3, 5, 1 }, changed);
            Assert.True(explorer.IsAchieved);
            Assert.Equal(5, explorer.CloudProgress);

            var writer = new MemoryStreamStateWriter();
            // ClearState resets the same Achievement instance in place, which is why explorer now
            // reads 0.
            manager.GetState(writer);
            manager.ClearState();
            Assert.Equal(0, explorer.Progress);

            var fresh = new AchievementStorage();
            fresh.SetState(new MemoryStreamStateReader(writer.ToArray()));
            Assert.Equal(5, fresh.GetAchievementInstance(2).Progress);
            Assert.Equal(1, fresh.GetAchievementInstance(1).Progress);
            // An id that exists but has no progress reads 0, while an id with no definition gives
            // null.
            Assert.Equal(0, fresh.GetAchievementInstance(183833600).Progress);
            Assert.Null(fresh.GetAchievementInstance(999));
        }

        sealed class RecordingPlatform : IAchievementPlatform
        {
            public readonly List<string> Calls = new List<string>();
            public void Initialize() { }
            public void ConnectUser(Action<List<Achievement>> platformData) { }
            public bool IsAchieved(Achievement achievement) => false;
            public void GrantAchievement(Achievement achievement, Action<bool> callback = null) => Calls.Add("grant");
            public void IncrementAchievementProgress(Achievement achievement, int amount) => Calls.Add("add " + amount);
            public void SetAchievementProgress(Achievement achievement, int progress, Action<bool> callback = null) => Calls.Add("set " + progress);
            public bool IsConnected() => true;
        }

        [Fact]
        public void SetProgress_ReachingTheSteps_GrantsOnThePlatform()
        {
            AchievementManager manager = AchievementManager.Instance;
            // The private platform field and the storage are swapped for a recorder and a fresh
            // store. Both are restored in finally so later tests see the real singleton again.
            FieldInfo field = typeof(AchievementManager).GetField("platform", BindingFlags.Instance | BindingFlags.NonPublic);
            object oldPlatform = field.GetValue(manager);
            AchievementStorage oldStorage = manager.storage;
            var platform = new RecordingPlatform();
            field.SetValue(manager, platform);
            manager.storage = new AchievementStorage();
            try
            {
                // Setting progress straight to the step count must send exactly one grant and no
                // set call.
                manager.SetProgress(2, manager.storage.GetAchievementInstance(2).progressSteps);
            }
            finally
            {
                field.SetValue(manager, oldPlatform);
                manager.storage = oldStorage;
            }

            Assert.Equal(new[] { "grant" }, platform.Calls);
        }

        [Fact]
        public void StorageSetState_SkipsUnknownIds_KeepingTheStreamAligned()
        {
            var writer = new MemoryStreamStateWriter();
            // The stream holds a count, then id, progress and steps for each entry. Entry 999 is
            // unknown, yet its two values are still read, so the next entry lines up as id 2,
            // progress 4, steps 6.
            writer.Write(2);
            foreach (int value in new[] { 999, 7, 7, 2, 4, 6 })
                writer.Write(value);

            var storage = new AchievementStorage();
            storage.SetState(new MemoryStreamStateReader(writer.ToArray()));

            Achievement explorer = storage.GetAchievementInstance(2);
            Assert.Equal((4, 6), (explorer.Progress, explorer.progressSteps));
            // The stored step count of 6 applies, so progress 4 of 6 is not achieved.
            Assert.False(explorer.IsAchieved);
            Assert.False(storage.CurrentAchievements.ContainsKey(999));
        }
    }
}
