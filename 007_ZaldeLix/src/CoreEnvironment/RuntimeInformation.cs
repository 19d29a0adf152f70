/*
 * Holds a serializable snapshot of values that change while the game runs: time since startup,
 * window size, scene state and connected controllers. Create reads all of them at the moment of
 * the call, and the private constructor leaves Create as the way to build one in code.
 */
using System;
using UnityEngine;

namespace ZaldeLix.CoreEnvironment
{
	[Serializable]
	public class RuntimeInformation
	{
		/// <summary>
		/// Seconds since startup, as reported by Time.realtimeSinceStartup when Create ran.
		/// </summary>
		[SerializeField]
		private float realTimeSinceStartup;

		[SerializeField]
		private string windowSize;

		[SerializeField]
		private string openScenes;

		[SerializeField]
		private string controllers;

		public float RealTimeSinceStartup
		{
			get { return realTimeSinceStartup; }
		}

		public string WindowSize
		{
			get { return windowSize; }
		}

		public string OpenScenes
		{
			get { return openScenes; }
		}

		public string Controllers
		{
			get { return controllers; }
		}

		private RuntimeInformation (float realTimeSinceStartup, string windowSize, string openScenes, string controllers)
		{
			this.realTimeSinceStartup = realTimeSinceStartup;
			this.windowSize = windowSize;
			this.openScenes = openScenes;
			this.controllers = controllers;
		}

		public static RuntimeInformation Create ()
		{
			return new RuntimeInformation (Time.realtimeSinceStartup, Platform.WindowSize, Scene.GetSceneState (), Controller.GetConnectedControllers ());
		}
	}
}
