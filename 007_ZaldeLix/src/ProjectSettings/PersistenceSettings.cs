/*
 * Exposes a read-only persisted integer from the "Storage" resources storage, read through
 * ValueStore's conversion to int.
 */
using ZaldeLix.Persistence;
using UnityEngine;

namespace ZaldeLix.ProjectSettings
{
	public static class PersistenceSettings
	{
		private static ValueStore<int> persistenceVersion = new ValueStore<int> (nameof(PersistenceSettings) + ".persistenceVersion", ResourcesStorage.GetStorage("Storage"));

		public static int PersistenceVersion
		{
			get { return persistenceVersion; }
		}
	}
}
