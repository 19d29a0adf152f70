// Stand-in for UnityEngine.Time (Unity engine): frame clock advanced by PlayerLoopRunner; realtimeSinceStartup from a Stopwatch.
using System.Diagnostics;

namespace UnityEngine
{
	public static partial class Time
	{
		static readonly Stopwatch s_Clock = Stopwatch.StartNew();
		static float s_FixedDeltaTime = 0.02f;
		public static float time { get; private set; }
		public static double timeAsDouble => time;
		public static float deltaTime => inFixedTimeStep ? fixedDeltaTime : s_DeltaTime;
		static float s_DeltaTime;
		public static float unscaledTime { get; private set; }
		public static double unscaledTimeAsDouble => unscaledTime;
		public static float unscaledDeltaTime { get; private set; }
		/// <summary>
		/// This stub returns the raw frame step with no smoothing, unlike Unity.
		/// </summary>
		public static float smoothDeltaTime => s_DeltaTime;
		public static float fixedTime { get; private set; }
		public static float fixedUnscaledTime { get; private set; }
		public static float fixedDeltaTime { get => s_FixedDeltaTime; set => s_FixedDeltaTime = value; }
		public static float fixedUnscaledDeltaTime => timeScale == 0f ? s_FixedDeltaTime : s_FixedDeltaTime / timeScale;
		public static float maximumDeltaTime { get; set; } = 0.3333333f;
		public static float timeScale { get; set; } = 1f;
		public static int frameCount { get; private set; }
		public static int renderedFrameCount => frameCount;
		public static float timeSinceLevelLoad => time - s_LevelLoadTime;
		public static double timeSinceLevelLoadAsDouble => timeSinceLevelLoad;
		public static float realtimeSinceStartup => (float)s_Clock.Elapsed.TotalSeconds;
		public static double realtimeSinceStartupAsDouble => s_Clock.Elapsed.TotalSeconds;
		public static int captureFramerate { get; set; }
		public static float captureDeltaTime { get; set; }
		public static bool inFixedTimeStep { get; internal set; }
		static float s_LevelLoadTime;

		internal static void BeginFrame(float unscaledDt)
		{
			frameCount++;
			// Only captureFramerate fixes the step here; captureDeltaTime is stored but never
			// read.
			if (captureFramerate > 0) unscaledDt = 1f / captureFramerate;
			unscaledDeltaTime = unscaledDt;
			unscaledTime += unscaledDt;
			// This stub does not cap the step at maximumDeltaTime, which Unity applies to
			// deltaTime.
			s_DeltaTime = unscaledDt * timeScale;
			time += s_DeltaTime;
			fixedTime += s_FixedDeltaTime * (timeScale > 0f ? 1f : 0f);
			fixedUnscaledTime += s_FixedDeltaTime;
		}
		// Marks a scene load (timeSinceLevelLoad restarts).
		internal static void LevelLoaded() => s_LevelLoadTime = time;
		internal static void ResetClock() { time = unscaledTime = fixedTime = fixedUnscaledTime = s_DeltaTime = unscaledDeltaTime = 0f; frameCount = 0; s_LevelLoadTime = 0f; timeScale = 1f; }
	}
}
