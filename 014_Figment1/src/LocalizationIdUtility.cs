/*
 * The static constructor builds, once, an ordinal name-to-value map over all LocalizationID
 * values. An enum value whose name is already in the map makes Add throw, and that error is logged
 * rather than rethrown. keyMap is only created empty.
 */
using System;
using System.Collections.Generic;
using Figment;

public static class LocalizationIdUtility
{
	static public readonly Dictionary<string, LocalizationID> MAP;
	static public readonly Dictionary<string, string> keyMap;
	static LocalizationIdUtility()
	{
		keyMap = new Dictionary<string, string>();
		MAP = new Dictionary<string, LocalizationID>(StringComparer.Ordinal);
		LocalizationID[] all = Enum.GetValues(typeof(LocalizationID)) as LocalizationID[];
		for (int i = 0; i < all.Length; i++)
		{
			try
			{
				MAP.Add(all[i].ToString(), all[i]);
			}
			catch (Exception e)
			{
				Log.ErrorNoContext(string.Format("{1} ({0}) - {2}", (int)all[i], all[i].ToString(), e));
			}
		}
	}
}
