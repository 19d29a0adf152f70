/*
 * Tests small runtime components and helpers. These are a camera image effect that adds its
 * command buffer only while enabled with a usable shader, destroy and collision forwarders, a
 * volume cap on audio sources, screenshot files, dictionary JSON, scene search by name and a
 * fixed-size circular buffer. Several tests set fields on a disabled component or an inactive
 * object and enable it afterwards, so the code that runs on enabling sees the final values.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Rendering;
using Xunit;
using ZaldeLix;
using ZaldeLix.Rendering;
using ZaldeLix.Utility;
using ZaldeLix.Utility.Screenshot;

namespace UnityTests.Library
{
    /// <summary>
    /// Camera image effects, message forwarders, screenshots and dictionary JSON.
    /// </summary>
    public class ComponentTests
    {
        [Fact]
        public void ImageEffectJoinsTheCameraOnlyWhileEnabledAndSupported()
        {
            var camera = new GameObject("camera").AddComponent<Camera>();
            var effect = camera.gameObject.AddComponent<ShaderImageEffectCommandBuffer>();
            // The effect is switched off and on around each shader change so that enabling sees
            // the new shader; with a null shader it adds nothing to the camera.
            effect.enabled = false;
            effect.camera = camera;
            effect.material = new ShaderOrMaterial((Shader)null);
            effect.enabled = true;
            Assert.Empty(camera.GetCommandBuffers(CameraEvent.BeforeImageEffects));

            effect.enabled = false;
            effect.material = new ShaderOrMaterial(Shader.Find("Blur"));
            effect.enabled = true;
            var buffers = camera.GetCommandBuffers(CameraEvent.BeforeImageEffects);
            Assert.Single(buffers);
            Assert.Equal("Shader Image Effect", buffers[0].name);

            // Disabling removes the effect's buffer, leaving the camera with none.
            effect.enabled = false;
            Assert.Equal(0, camera.commandBufferCount);
        }

        [Fact]
        public void DestroyIsForwardedToSubscribers()
        {
            var go = new GameObject("doomed");
            var seen = new List<GameObject>();
            go.SubscribeOnDestroy(seen.Add);
            Object.DestroyImmediate(go);
            Assert.Single(seen);
        }

        [Fact]
        public void AudioSourceAddedAtRuntimeCapsItsVolumeAtMaxVolume()
        {
            var go = new GameObject("audio");
            // The object stays inactive until maxVolume is set, so the cap is in place when the
            // source starts; asking for 1 then yields 0.5.
            go.SetActive(false);
            var audio = go.AddComponent<ZaldeLix.Identifiable.ControlledAudioSource>();
            audio.maxVolume = 0.5f;
            go.SetActive(true);
            audio.Volume = 1f;
            Assert.Equal(0.5f, go.GetComponent<AudioSource>().volume);
        }

        [Fact]
        public void HandlerAddedRightAfterTheLastOneLeftKeepsItsForwarder()
        {
            var collider = new GameObject("collider").AddComponent<ZaldeLix.Identifiable.ControlledCollider>();
            System.Action<GameObject, Collision> first = (_, _) => { }, second = (_, _) => { };
            collider.OnCollisionEnter += first;
            // Removing the only handler and adding another before a frame runs must still leave
            // the forwarder component in place after the frame.
            collider.OnCollisionEnter -= first;
            collider.OnCollisionEnter += second;
            PlayerLoopRunner.RunFrame();
            Assert.NotNull(collider.GetComponent<OnCollisionEnterEventForwarder>());
        }

        [Fact]
        public void ScreenshotResultWaitsForAWrittenPng()
        {
            var result = Screenshot.CaptureScreenshotPngFile(1);
            try
            {
                // keepWaiting is already false, so the PNG file exists by the time the call
                // returns; its first four bytes are the PNG signature.
                Assert.False(result.keepWaiting);
                byte[] png = File.ReadAllBytes(result.FileName);
                Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, png[..4]);
            }
            finally
            {
                File.Delete(result.FileName);
            }
        }

        [Fact]
        public void DictionariesRoundTripThroughJson()
        {
            var source = new Dictionary<string, int> { { "a", 1 }, { "b", 2 } };
            Assert.Equal(source, ExtendedJsonUtility.FromJson<string, int>(ExtendedJsonUtility.ToJson(source)));
        }
        [Fact]
        public void SceneSearchPrefersTheShallowestMatch()
        {
            var deep = new GameObject("target").transform;
            deep.SetParent(new GameObject("mid").transform);
            deep.parent.SetParent(new GameObject("root1").transform);
            var shallow = new GameObject("target").transform;
            shallow.SetParent(new GameObject("root2").transform);

            // Both objects are named target; the one under root2 is one level deep and the other
            // two, so the shallower one wins. The root search looks only at root objects, so it
            // finds root2 but not target.
            Assert.Same(shallow.gameObject, GameObjectUtility.FindInCurrentScene("target"));
            Assert.Null(GameObjectUtility.FindInCurrentSceneRoot("target"));
            Assert.Equal("root2", GameObjectUtility.FindInCurrentSceneRoot("root2").name);
        }

        [Fact]
        public void CircularBufferIndexesNewestFirstAndOverwritesOldest()
        {
            var buffer = new CircularBuffer<int>(3);
            foreach (int i in new[] { 1, 2, 3, 4 })
                buffer.Push(i);
            Assert.Equal(3, buffer.Length);
            Assert.Equal(new[] { 4, 3, 2 }, new[] { buffer[0], buffer[1], buffer[2] });
        }
    }
}
