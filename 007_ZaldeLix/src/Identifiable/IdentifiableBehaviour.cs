/*
 * Base for scene components that carry a short identifier; Start runs StartSetup before Register,
 * so subclass setup is finished before the component reaches IdentifiableManager.
 */
using System.Text;
using UnityEngine;

namespace ZaldeLix.Identifiable
{
	public abstract class IdentifiableBehaviour : MonoBehaviour, IIdentifiable, IErrorCheck
	{
		[HideInInspector, Tooltip("Unique (per-scene) identifier.")]
		public short identifier;

		[HideInInspector]
		public bool lockBehaviourTriggers;

		public abstract StringBuilder ErrorCheck(StringBuilder builder);

		public virtual short Identifier
		{
			get { return identifier; }

			set
			{
				identifier = value;
			}
		}

		protected virtual void Start()
		{
			StartSetup();
			Register();
		}

		protected virtual void StartSetup()
		{
		}

		/// <summary>
		/// Here this is typed as IdentifiableBehaviour, so the unconditional IIdentifiable overload
		/// is chosen.
		/// </summary>
		protected virtual void Register()
		{
			IdentifiableExtras.RegisterIdentifiable(this);
		}
	}
}
