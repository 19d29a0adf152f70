/*
 * Adds identifiables to IdentifiableManager; the StateBehaviour and IIdentifiableState overloads
 * skip objects whose identifier is ignored, while the IIdentifiable overload always adds.
 */
using ZaldeLix.LegacyManagers;
using UnityEngine;

namespace ZaldeLix.Identifiable
{
	public static class IdentifiableExtras
	{
		public static void RegisterIdentifiable(StateBehaviour stateBehaviour)
		{
			if (!stateBehaviour.IgnoreIdentifier())
				IdentifiableManager.Add(stateBehaviour);
		}

		public static void RegisterIdentifiable(IIdentifiableState identifiable)
		{
			if (!identifiable.IgnoreIdentifier())
				IdentifiableManager.Add(identifiable);
		}

		public static void RegisterIdentifiable(IIdentifiable identifiable)
		{
			IdentifiableManager.Add(identifiable);
		}
	}
}
