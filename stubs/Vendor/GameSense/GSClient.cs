// Stand-in for SteelSeries.GameSense.GSClient (SteelSeries GameSense SDK): with no GameSense engine running the client is inactive and events go nowhere.
using UnityEngine;

namespace SteelSeries.GameSense
{
	public class GSClient : MonoBehaviour
	{
		/// <summary>True once connected to the GameSense engine; there is none here.</summary>
		public bool _isClientActive() => false;

		public void SendEvent(string eventName, int value)
		{
		}
	}
}
