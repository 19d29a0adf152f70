/*
 * Checks several helpers. CommandLineArgumentUtility reads a private static argument array, which
 * the test replaces by reflection. SafeAction is tested for changes made during Invoke, handlers
 * of destroyed Unity objects and handlers that throw. ReflectionUtility must reach private
 * members. Updater is driven by PlayerLoopRunner frames. SemaphoreAsyncResult must run its work on
 * another thread.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using Xunit;
using ZaldeLix.Async;
using ZaldeLix.Reflection;
using ZaldeLix.Utility;

namespace UnityTests.Core
{
    /// <summary>
    /// Every member is private or privately set, so only reflection can read or change them.
    /// </summary>
    public class ReflectionTarget
    {
        private int count = 2;
        public string Label { get; private set; } = "a";
        private void Bump() => count++;
    }

    /// <summary>
    /// Command line values, SafeAction, ReflectionUtility and SemaphoreAsyncResult.
    /// </summary>
    public class UtilityTests
    {
        [Fact]
        public void CommandLineValuesAreParsedByType()
        {
            // The array replaces the process arguments, with the first entry in the program's
            // place. Names match regardless of case, and a value is the next entry converted to
            // the out type.
            typeof(CommandLineArgumentUtility).GetField("arguments", BindingFlags.NonPublic | BindingFlags.Static)
                .SetValue(null, new[] { "game", "-Level", "3", "-name", "Bob", "-fast", "true", "-empty", "", "-last" });

            Assert.True(CommandLineArgumentUtility.TryGetValueAfterArgument("-level", out int level));
            Assert.Equal(3, level);
            Assert.True(CommandLineArgumentUtility.TryGetValueAfterArgument("-NAME", out string name));
            Assert.Equal("Bob", name);
            Assert.True(CommandLineArgumentUtility.TryGetValueAfterArgument("-fast", out bool fast) && fast);
            // A lookup fails when the next entry does not convert ("Bob" as int), is empty, or is
            // missing because the argument is last; ContainsArgument still finds that last
            // argument.
            Assert.False(CommandLineArgumentUtility.TryGetValueAfterArgument("-name", out int _));
            Assert.False(CommandLineArgumentUtility.TryGetValueAfterArgument("-empty", out string _));
            Assert.False(CommandLineArgumentUtility.TryGetValueAfterArgument("-last", out string _));
            Assert.True(CommandLineArgumentUtility.ContainsArgument("-LAST"));
        }

        [Fact]
        public void SafeActionDefersChangesMadeDuringInvoke()
        {
            var calls = new List<string>();
            var action = new SafeAction();
            System.Action late = () => calls.Add("late");
            System.Action first = null;
            // first adds late and removes itself while Invoke runs. Both changes wait until Invoke
            // ends, so this pass calls only first and second, and the count afterwards is 2.
            first = () => { calls.Add("first"); action.Subscribe(late); action.Unsubscribe(first); };
            action += first;
            action += () => calls.Add("second");

            action.Invoke();
            Assert.Equal(new[] { "first", "second" }, calls);
            Assert.Equal(2, action.Count);

            calls.Clear();
            action.Invoke();
            // late was appended after second, so the second pass runs second, then late.
            Assert.Equal(new[] { "second", "late" }, calls);
        }

        [Fact]
        public void SafeActionDropsHandlersOfDestroyedObjects()
        {
            var go = new UnityEngine.GameObject("handler owner");
            var owner = go.AddComponent<HandlerOwner>();
            var action = new SafeAction<int>();
            // The handler's target is a MonoBehaviour. Once its GameObject is destroyed, Invoke
            // skips the handler and removes it, leaving Taken at 0 and the count at 0.
            action += owner.Take;
            UnityEngine.Object.DestroyImmediate(go);

            action.Invoke(4);

            Assert.Equal(0, owner.Taken);
            Assert.Equal(0, action.Count);
        }

        [Fact]
        public void SafeActionKeepsWorkingAfterAHandlerThrows()
        {
            int calls = 0;
            bool fail = true;
            var action = new SafeAction();
            var go = new UnityEngine.GameObject("dead handler owner");
            // This handler's target is a Transform that is destroyed below, so the first Invoke
            // drops it.
            action += go.transform.DetachChildren;
            action += () => calls++;
            action += () => { if (fail) { fail = false; throw new System.InvalidOperationException(); } };
            UnityEngine.Object.DestroyImmediate(go);

            // The first pass drops the dead handler, counts once, and then the third handler
            // throws out of Invoke. The second pass still runs both remaining handlers, so calls
            // and the count both end at 2.
            Assert.Throws<System.InvalidOperationException>(() => action.Invoke());
            action.Invoke();

            Assert.Equal(2, calls);
            Assert.Equal(2, action.Count);
        }

        [Fact]
        public void ReflectionUtilityGetsSetsAndInvokes()
        {
            var target = new ReflectionTarget();

            // Sets a private field, calls a private method, and sets a property that has a private
            // setter: count 10, then Bump, gives 11.
            target.SetValue("count", 10);
            target.InvokeVoid("Bump");
            target.SetValue("Label", "b");

            Assert.Equal(11, target.GetValue<int>("count"));
            Assert.Equal("b", target.GetValue<string>("Label"));
            Assert.Throws<System.MemberAccessException>(() => target.GetValue<int>("missing"));
        }

        [Fact]
        public void UpdaterRaisesUpdateEventAndRunsCoroutinesEachFrame()
        {
            int updates = 0, steps = 0;
            System.Action onUpdate = () => updates++;
            Updater.UpdateEvent += onUpdate;
            Updater.RunCoroutine(Steps(() => steps++));

            // Each RunFrame advances one 0.02-second frame. The update handler sees two frames
            // before it is removed, while the coroutine has finished all three steps by the third
            // frame.
            UnityEngine.PlayerLoopRunner.RunFrame(0.02f);
            UnityEngine.PlayerLoopRunner.RunFrame(0.02f);
            Updater.UpdateEvent -= onUpdate;
            UnityEngine.PlayerLoopRunner.RunFrame(0.02f);

            Assert.Equal(2, updates);
            Assert.Equal(3, steps);
        }

        private static System.Collections.IEnumerator Steps(System.Action step)
        {
            for (int i = 0; i < 3; i++) { step(); yield return null; }
        }

        [Fact]
        public void SemaphoreAsyncResultRunsOnAWorkThread()
        {
            int mainThread = Thread.CurrentThread.ManagedThreadId;
            SemaphoreAsyncResult<int> result = SemaphoreAsyncResult<int>.Run(() => Thread.CurrentThread.ManagedThreadId);

            Assert.True(result.WaitOne(5000));
            Assert.True(result.IsCompleted);
            Assert.NotEqual(mainThread, result.Result);
            // A delegate that throws does not pass the exception on: WaitResult gives
            // default(int), which is 0.
            Assert.Equal(0, SemaphoreAsyncResult<int>.Run(() => throw new System.InvalidOperationException()).WaitResult());
        }
    }

    /// <summary>
    /// A MonoBehaviour, so that destroying its GameObject leaves the handler's target a destroyed
    /// Unity object.
    /// </summary>
    public class HandlerOwner : UnityEngine.MonoBehaviour
    {
        public int Taken;
        public void Take(int value) => Taken += value;
    }
}
