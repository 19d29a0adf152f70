// Stand-in for XftWeapon.XWeaponTrail (X-WeaponTrail asset): a weapon trail between two points; holds its state, draws nothing.
using UnityEngine;

namespace XftWeapon
{
	public class XWeaponTrail : MonoBehaviour
	{
		public Transform PointStart;
		public Transform PointEnd;
		public float TrailWidth { get; private set; }

		/// <summary>Measures the trail width from its two points.</summary>
		public void Init()
		{
			if (PointStart != null && PointEnd != null)
				TrailWidth = (PointStart.position - PointEnd.position).magnitude;
		}

		public void Activate()
		{
			Init();
			gameObject.SetActive(true);
		}

		public void Deactivate()
		{
			gameObject.SetActive(false);
		}

		/// <summary>Fades the trail out over fadeTime; nothing is drawn, so there is nothing to fade.</summary>
		public void StopSmoothly(float fadeTime)
		{
		}
	}
}
