/*
 * Exercises general helpers: Sequence picking and its saved position, easing curves, time and
 * frame values with their clocks, colour parsing and HSV blending, seeded shuffling, transform
 * rotation helpers, MaterialWrapper state and rollback, and error-check helpers. Several tests
 * save through MemoryStreamStateWriter and restore through MemoryStreamStateReader, so each
 * GetState and SetState pair must agree. A second namespace block tests scripts reading tagged
 * members of a component.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using Xunit;
using ZaldeLix;
using ZaldeLix.Rendering;
using ZaldeLix.State;
using ZaldeLix.Utility;
using ColorUtility = ZaldeLix.Utility.ColorUtility;

namespace UnityTests.Library
{
    /// <summary>
    /// Sequence modes, easing curves, time values, colours, shuffling, material state and checks.
    /// </summary>
    public class UtilityTests
    {
        [Fact]
        public void SequenceModesPickInTheirOrder()
        {
            // Each Get call both returns an element and moves Index, so these assertions depend on
            // the order of the calls.
            var sequence = new Sequence<string>(new[] { "a", "b", "c" });
            // Sequential stops at the last element; Stay repeats it.
            Assert.Equal(new[] { "a", "b", "c", "c" }, Enumerable.Range(0, 4).Select(_ => sequence.Get(SequenceMode.Sequential)));
            Assert.Equal("c", sequence.Get(SequenceMode.Stay));

            // With three elements, UniqueRandom must land on a different index than the previous
            // one on every one of the 100 draws.
            int previous = sequence.Index;
            for (int i = 0; i < 100; i++)
            {
                sequence.Get(SequenceMode.UniqueRandom);
                Assert.NotEqual(previous, sequence.Index);
                previous = sequence.Index;
            }

            // With 0 for both further arguments, GetNextIndex returns -1. An empty sequence
            // returns null from Get.
            Assert.Equal(-1, Sequence<int>.GetNextIndex(SequenceMode.Sequential, 0, 0));
            Assert.Null(new Sequence<string>(new string[0]).Get(SequenceMode.Random));
        }

        [Fact]
        public void SequencePositionIsSavedUnlessStateless()
        {
            var writer = new MemoryStreamStateWriter();
            // The third constructor argument starts the sequence at index 2. GetState writes that
            // index, and SetState on a new sequence over the same items restores it.
            new Sequence<int>(new[] { 1, 2, 3 }, SequenceMode.Sequential, 2).GetState(writer);
            var restored = new Sequence<int>(new[] { 1, 2, 3 });
            restored.SetState(new MemoryStreamStateReader(writer.ToArray()));
            Assert.Equal(2, restored.Index);

            var stateless = new MemoryStreamStateWriter();
            // StatelessRandom writes no bytes at all, so its state stream stays empty.
            new Sequence<int>(new[] { 1, 2, 3 }, SequenceMode.StatelessRandom).GetState(stateless);
            Assert.Empty(stateless.ToArray());
        }

        [Fact]
        public void EveryEasingStartsAtZeroAndEndsAtOne()
        {
            // Enum.GetValues covers every curve, so any new Interpolation member must also map 0
            // to 0 and 1 to 1 within 0.001.
            foreach (Interpolation interpolation in Enum.GetValues(typeof(Interpolation)))
            {
                Assert.True(Mathf.Abs(Interpolate.Get(0f, interpolation)) < 1e-3f, interpolation + " at 0");
                Assert.True(Mathf.Abs(Interpolate.Get(1f, interpolation) - 1f) < 1e-3f, interpolation + " at 1");
            }
            // By default the input is clamped, so 2 gives 1; Range.Any lets Linear extrapolate to
            // 2. The Vector3 overload at t = 0.5 lands on the midpoint x = 5 for the ease-in-out
            // curve.
            Assert.Equal(1f, Interpolate.Get(2f, Interpolation.Linear));
            Assert.Equal(2f, Interpolate.Get(2f, Interpolation.Linear, Interpolate.Range.Any));
            Assert.Equal(new Vector3(5f, 0f, 0f), Interpolate.Get(Vector3.zero, new Vector3(10f, 0f, 0f), 0.5f, Interpolation.QuadraticEaseInOut));
        }

        [Fact]
        public void TimeAndFrameArithmeticKeepsOperandOrder()
        {
            // A float minus a TimeValue computes 5 - 2 = 3, not 2 - 5, and keeps the TimeValue's
            // clock; FrameValue does the same with 10 - 7. Adding values on the Normal and
            // FixedTime clocks throws rather than mixing them.
            TimeValue left = 5f - new TimeValue(2f, Clock.UnscaledTime);
            Assert.Equal(3f, left.Value);
            Assert.Equal(Clock.UnscaledTime, left.Clock);
            Assert.Equal(3, (10 - new FrameValue(7)).Value);
            Assert.Throws<IncompatibleClockException>(() => new TimeValue(1f, Clock.Normal) + new TimeValue(1f, Clock.FixedTime));

            // Unscaled and real time are driven from Update, and fixed time from FixedUpdate.
            Assert.True(Clock.UnscaledTime.UseUpdate() && Clock.RealTime.UseUpdate() && !Clock.FixedTime.UseUpdate());
            Assert.True(Clock.FixedTime.UseFixedUpdate());
        }

        [Fact]
        public void ColorsParseAndBlendAroundTheHueCircle()
        {
            // Eight hex digits read as RGBA, so 80 gives an alpha of 128/255. A colour name is
            // accepted, and five digits are rejected.
            Assert.True(ColorUtility.TryParse("#ff000080", out Color hex));
            Assert.Equal(new Color(1f, 0f, 0f, 128 / 255f), hex);
            Assert.True(ColorUtility.TryParse("Blue", out Color named));
            Assert.Equal(Color.blue, named);
            Assert.False(ColorUtility.TryParse("#12345", out _));

            // Hue comes back in degrees, with saturation and value on 0–1, so blue is (240, 1, 1).
            // The blend below spans 120 degrees going backwards past 360, so its midpoint is hue
            // 300.
            Assert.Equal(new Vector3(240f, 1f, 1f), ColorUtility.ColorToHsv(Color.blue));
            // Red (0 degrees) to blue (240 degrees) goes the short way, through magenta.
            Assert.Equal(Color.magenta, ColorUtility.Lerp(ZaldeLix.Utility.ColorSpace.Hsva, Color.red, Color.blue, 0.5f));
        }

        [Fact]
        public void SeededShuffleReachesEveryOrder()
        {
            // A fixed seed makes the run repeatable. Three items have 3! = 6 orders, and 200
            // shuffles must produce each one, keyed as strings such as "012".
            var random = new SeededRandom(7);
            var orders = new HashSet<string>();
            for (int i = 0; i < 200; i++)
            {
                var list = new List<int> { 0, 1, 2 };
                FisherYatesShuffle.Shuffle(list, random);
                orders.Add(string.Concat(list));
            }
            Assert.Equal(6, orders.Count);
        }

        [Fact]
        public void RotationsConvertBetweenLocalAndWorld()
        {
            var transform = new GameObject("turned").transform;
            // The transform is turned 90 degrees about Y. LocalToWorld must equal the rotation
            // times the local one, and WorldToLocal must undo it, each within 0.01 degrees.
            transform.rotation = Quaternion.Euler(0f, 90f, 0f);
            Quaternion local = Quaternion.Euler(30f, 0f, 0f);
            Assert.True(Quaternion.Angle(transform.rotation * local, transform.LocalToWorld(local)) < 0.01f);
            Assert.True(Quaternion.Angle(local, transform.WorldToLocal(transform.LocalToWorld(local))) < 0.01f);
        }

        [Fact]
        public void MaterialChangesSaveRestoreAndRollBack()
        {
            int color = Shader.PropertyToID("_Color"), power = Shader.PropertyToID("_Power");
            var material = new Material(Shader.Find("Test"));
            material.SetColor(color, Color.white);
            material.SetFloat(power, 1f);

            // The material holds white and 1 when it is wrapped, and those are what
            // SetDefaultState must bring back. The later changes are what GetState records.
            var wrapper = new MaterialWrapper(material);
            wrapper.Color = Color.red;
            wrapper.SetFloat(power, 4f);
            var writer = new MemoryStreamStateWriter();
            wrapper.GetState(writer);

            wrapper.SetDefaultState();
            Assert.Equal(Color.white, material.GetColor(color));
            Assert.Equal(1f, material.GetFloat(power));

            // SetState applies the saved red and 4 again after the rollback.
            wrapper.SetState(new MemoryStreamStateReader(writer.ToArray()));
            Assert.Equal(Color.red, material.GetColor(color));
            Assert.Equal(4f, wrapper.GetFloat(power));

            // A state without the float puts it back to its default.
            var colorOnly = new MaterialWrapper(new Material(Shader.Find("Test")));
            colorOnly.Color = Color.green;
            var writer2 = new MemoryStreamStateWriter();
            colorOnly.GetState(writer2);
            // The state comes from a different wrapper over a different material, yet it is
            // applied to this wrapper's material.
            wrapper.SetState(new MemoryStreamStateReader(writer2.ToArray()));
            Assert.Equal(Color.green, material.GetColor(color));
            Assert.Equal(1f, material.GetFloat(power));
        }

        [Fact]
        public void MaterialRollsBackToItsDefaultsAfterALoadedState()
        {
            int color = Shader.PropertyToID("_Color");
            var material = new Material(Shader.Find("Test"));
            material.SetColor(color, Color.white);
            var wrapper = new MaterialWrapper(material);
            wrapper.Color = Color.red;
            var writer = new MemoryStreamStateWriter();
            wrapper.GetState(writer);

            // Loading a state must not replace the remembered defaults: SetDefaultState afterwards
            // still gives white, not the loaded red.
            wrapper.SetState(new MemoryStreamStateReader(writer.ToArray()));
            wrapper.SetDefaultState();
            Assert.Equal(Color.white, material.GetColor(color));
        }

        [Fact]
        public void ErrorChecksNameWhatIsMissing()
        {
            // A new target has nothing assigned, and ErrorCheck names both missing parts. The ?.
            // and ?? turn a null result into an empty string.
            var target = new InvokeMethodTarget();
            string errors = target.ErrorCheck(null)?.ToString() ?? "";
            Assert.Contains("Target", errors);
            Assert.Contains("Invokable", errors);
            // AddToBuilderPositive adds nothing for a positive value and names the field for a
            // negative one.
            Assert.Equal("", new StringBuilder().AddToBuilderPositive(2f, "Speed").ToString());
            Assert.Contains("Speed", new StringBuilder().AddToBuilderPositive(-1f, "Speed").ToString());

            // An out-of-range enum value maps to Clockwise, and TryParse matches the name
            // regardless of case.
            Assert.Equal(RotationDirection.Clockwise, ((RotationDirection)99).GetNearestValid());
            Assert.True("counterclockwise".TryParse(out RotationDirection parsed));
            Assert.Equal(RotationDirection.CounterClockwise, parsed);
        }
    }
}

namespace UnityTests.Library
{
    /// <summary>
    /// Both members are read-only properties with fixed values, tagged so that scripts see them as
    /// corner and size.
    /// </summary>
    public class Probe : MonoBehaviour
    {
        [InvokableVariable(VariableAccess.Read, "corner")]
        public Vector3 Corner => new Vector3(1f, 2f, 3f);

        [InvokableVariable(VariableAccess.Read, "size")]
        public float Size => 2.5f;
    }

    public class PlayScriptBridgeTests
    {
        [Fact]
        public void ScriptsReadTaggedMembersBesideVectorOnes()
        {
            // The vector member is registered too (as Vector2, Vector3 and Vector4); that must
            // not stop scripts reading the others.
            var probe = new GameObject("probe").AddComponent<Probe>();
            // Only invokables are attached and AddCommon is not called, since the script reads
            // nothing but size; 2.5 * 2 gives 5.
            var process = new ZaldeLix.PlayScript.Process.PlayScriptProcess { code = "size * 2", invokables = new UnityEngine.Object[] { probe } };
            Assert.Equal(5f, process.Evaluate().SingleValue);
        }
    }
}
