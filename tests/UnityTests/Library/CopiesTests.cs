/*
 * Tests library copies: a curve blending all four components of a Vector4, bit packing in a byte,
 * and whether an object belongs to the active scene.
 */
using UnityEngine;
using Xunit;
using ZaldeLix.State;
using ZaldeLix.Utility;

namespace UnityTests.Library
{
    /// <summary>
    /// The library copies that 014's callers were pointed at, with the members those callers use.
    /// </summary>
    public class CopiesTests
    {
        [Fact]
        public void CurveBlendsVector4WithW()
        {
            var curve = new ExtendedCurve { interpolation = Interpolation.Linear };
            // Linear at 0.5 gives each midpoint: x from 0 to 4 is 2, and w from 2 to 6 is 4.
            Vector4 v = curve.Get(new Vector4(0, 0, 0, 2), new Vector4(4, 0, 0, 6), 0.5f);
            Assert.Equal(new Vector4(2, 0, 0, 4), v);
        }

        [Fact]
        public void BooleanPackerSetsClearsAndRejectsBits()
        {
            byte pack = ((byte)0).Set(1, true).Set(3, true).Set(1, false);
            Assert.Equal(8, pack);
            Assert.True(pack.Get(3));
            Assert.False(pack.Get(1));
            // Bits 1 and 3 set, then 1 cleared, leave 8; index -1 gives 0, not the input byte.
            Assert.Equal(0, BooleanPacker.Set(pack, -1, true));
        }

        [Fact]
        public void ComponentInActiveSceneIsOwned()
        {
            var go = new GameObject("owned");
            Assert.True(go.transform.IsOwnedByCurrentScene());
            Object.DestroyImmediate(go);
            Assert.False(go.IsPartOfActiveScene());
        }
    }
}
