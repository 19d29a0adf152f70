/*
 * Decides from an IIdentifiableStateType and an identifier whether a state object gets an
 * identifier, counts as valid, or is skipped at registration. StateBehaviour builds on
 * IdentifiableBehaviour with abstract reads and writes of its state through IReader and IWriter,
 * and applies these rules to its identifier and its registration.
 */
using ZaldeLix.State;
using UnityEngine;
using ZaldeLix.LegacyManagers;

namespace ZaldeLix.Identifiable
{
	public static class IdentifiableStateExtras
	{
		public static short GetIdentifierByType(IIdentifiableStateType type, short defaultIdentifier)
		{
			if (type == IIdentifiableStateType.NoSaveStateAndNoIdentifier)
				return (short)Identifier.Ignore;

			return defaultIdentifier;
		}

		/// <summary>
		/// The no-identifier type is valid whatever its stored value; every other type must hold
		/// neither None nor Error.
		/// </summary>
		public static bool HasValidID(this IIdentifiableState identifiableState)
		{
			return identifiableState.StateBehaviourType ==
					IIdentifiableStateType.NoSaveStateAndNoIdentifier ||
					(identifiableState.Identifier != (short)Identifier.None && identifiableState.Identifier != (short)Identifier.Error);
		}

		/// <summary>
		/// Both no-save types are skipped even when they hold a real identifier.
		/// </summary>
		public static bool IgnoreIdentifier(this IIdentifiableState identifiableState)
		{
			switch (identifiableState.StateBehaviourType)
			{
				case IIdentifiableStateType.NoSaveState:
				case IIdentifiableStateType.NoSaveStateAndNoIdentifier:
					return true;
			}

			return identifiableState.Identifier == (short)Identifier.Ignore;
		}

		public static bool IgnoreIdentifier(this IIdentifiable identifiable)
		{
			// Runtime check, so a state object passed as a plain IIdentifiable still gets the
			// type-based rule.
			if (identifiable is IIdentifiableState identifiableState)
				return IgnoreIdentifier(identifiableState);

			return identifiable.Identifier == (short)Identifier.Ignore;
		}
	}

	public abstract class StateBehaviour : IdentifiableBehaviour, IIdentifiableState
	{
		public abstract void SetState(IReader reader);

		public abstract void GetState(IWriter writer);

		protected bool WasEnabledAtStart { get; private set; }

		/// <summary>
		/// Only the getter is overridden; the inherited setter still writes the field, but
		/// NoSaveStateAndNoIdentifier types always read back Ignore.
		/// </summary>
		public override short Identifier
		{
			get { return IdentifiableStateExtras.GetIdentifierByType(StateBehaviourType, identifier); }
		}

		public virtual IIdentifiableStateType StateBehaviourType
		{
			get { return IIdentifiableStateType.Normal; }
		}

		public Transform CachedTransform
		{
			get { return this.transform; }
		}

		public GameObject CachedGameObject
		{
			get { return this.gameObject; }
		}

		protected override void StartSetup()
		{
			base.StartSetup();

			// Captured in Start, before Register runs.
			WasEnabledAtStart = isActiveAndEnabled;
		}

		/// <summary>
		/// Passes this typed as StateBehaviour, so the overload that checks IgnoreIdentifier is
		/// chosen over the unconditional IIdentifiable one.
		/// </summary>
		protected override void Register()
		{
			IdentifiableExtras.RegisterIdentifiable(this);
		}
	}
}
