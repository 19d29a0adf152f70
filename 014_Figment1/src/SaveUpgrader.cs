using System;
using System.Collections.Generic;
using System.IO;
using ZaldeLix.Persistence;
using LinqExtensions;

/// <summary>
/// Migrates save data one version at a time. Handler index i upgrades data at version i to version
/// i + 1, so both handler arrays must stay ordered by version.
/// </summary>
public static class SaveUpgrader
{
	public enum SaveUpgradeResult : int
	{
		None = 0,
		Upgraded = 1,
		Discarded = 2,
		UpgradedAll = 3,
		Failed = 4
	}

	public static bool SaveWasOutOfDate = false;
	public static readonly int CURRENT_VERSION;

	static SaveUpgrader()
	{
		CHUNK_UPGRADE_HANDLERS = new Func<SaveChunk, Dictionary<int, SaveChunk>, SaveUpgradeResult>[] {
			Upgrade1,
			Upgrade2,
			Upgrade3,
			Upgrade4,
			Upgrade5,
			Upgrade6,
			Upgrade7
		};
		STREAM_UPGRADE_HANDLERS = new StreamUpgradeHandler[] {
			Upgrade1,
			Upgrade2,
			Upgrade3,
			Upgrade4,
			Upgrade5,
			Upgrade6,
			Upgrade7
		};
		// The current version equals the handler count, e.g. seven handlers give version 7.
		// Appending a handler raises it by one.
		CURRENT_VERSION = Math.Max(CHUNK_UPGRADE_HANDLERS.Length, STREAM_UPGRADE_HANDLERS.Length);
	}

	public static SaveUpgradeResult Upgrade(SaveDataHeader header, ref Stream stream)
	{
		var result = SaveUpgradeResult.None;
		// A header already at or beyond the handler count runs no step and returns None.
		for (int i = header.Version; i < STREAM_UPGRADE_HANDLERS.Length; i++)
		{
			SaveWasOutOfDate = true;
			UnityEngine.Debug.LogFormat("Stream upgrading from {0} to {1}..", i, i + 1);
			var chunkResult = STREAM_UPGRADE_HANDLERS[i].Invoke(header, ref stream);
			// Results are combined by numeric maximum, so enum order sets precedence. None <
			// Upgraded < Discarded < UpgradedAll < Failed.
			result = (SaveUpgradeResult) Math.Max((int)result, (int) chunkResult);
			// The check is on the combined result. Once a step fails or discards, no later step
			// runs.
			if (SaveUpgradeResult.Failed == result)
			{
				break;
			}
			else if (SaveUpgradeResult.Discarded == result)
			{
				// Discarded saves are disposed here, so the caller must not use the stream after a
				// Discarded result.
				stream.Dispose();
				break;
			}
		}
		return result;
	}

	public static SaveUpgradeResult Upgrade(Dictionary<int, SaveChunk> idToChunk)
	{
		// This works on a snapshot, because handlers may remove or replace entries in the
		// dictionary while it is being walked.
		var pairs = idToChunk.ToArray();
		var result = SaveUpgradeResult.None;
		// Each version pass only touches chunks whose Version equals i. A chunk bumped to i + 1 is
		// therefore picked up by the next pass, so an old chunk climbs through every step in one
		// call.
		for (int i = 0; i < CHUNK_UPGRADE_HANDLERS.Length; i++)
		{
			foreach (var pair in pairs)
			{
				var saveChunk = pair.Value;
				if (saveChunk.Version == i)
				{
					UnityEngine.Debug.LogFormat("Chunk upgrading from {0} to {1}..", i, i + 1);
					SaveUpgradeResult chunkResult;
					try
					{
						chunkResult = CHUNK_UPGRADE_HANDLERS[i].Invoke(saveChunk, idToChunk);
					}
					catch (Exception e)
					{
						chunkResult = SaveUpgradeResult.Failed;
						// Any exception in a handler becomes Failed, and the whole upgrade stops
						// at the switch below.
						UnityEngine.Debug.LogErrorFormat("Failed upgrading {0} from {1} to {2}: {3}", pair.Key, i, i + 1, e);
					}

					// Set max
					result = (SaveUpgradeResult) Math.Max((int)result, (int) chunkResult);

					switch (chunkResult)
					{
						case SaveUpgradeResult.Discarded:
							idToChunk.Remove(pair.Key);
							// Version -1 marks a chunk as removed, so no later pass matches it.
							// The UpgradedAll loop also skips it.
							saveChunk.Version = -1;
							break;
						case SaveUpgradeResult.Failed:
							return SaveUpgradeResult.Failed;
						default:
							saveChunk.Version = i + 1;
							break;
					}

					// UpgradedAll means the handler rebuilt the whole dictionary. Every surviving
					// chunk is moved to i + 1, and the snapshot is refreshed. The break ends this
					// pass early, so no chunk sees the same version step twice.
					if (SaveUpgradeResult.UpgradedAll == chunkResult)
					{
						// Some versions apply to all Savechunks instead. Therefore set all chunks' versions.
						foreach (var samePair in pairs)
						{
							var sameChunk = samePair.Value;
							if (sameChunk.Version != -1)
							{
								sameChunk.Version = i + 1;
							}
						}
						// Reset pairs
						pairs = idToChunk.ToArray();
						break;
					}
				}
			}
		}

		return result;
	}

	#region Upgrades
	/*
	 * Version 1 / Chapter 02.1
	 * Upgrade description: This save iteration is discarded because the game logic changed: Relays are now infinitely-use relays instead of limit 1.
	 */
	private static SaveUpgradeResult Upgrade1(SaveChunk saveChunk, Dictionary<int, SaveChunk> idToChunk)
	{
		return SaveUpgradeResult.Discarded;
	}

	/*
	 * Version 2 / Chapter 02.3
	 * Upgrade description: The save data format is now capable of supporting versioning (of the data). Older versions 1 of save data are not compatible and this version is very similar to Version 1.
	 */
	private static SaveUpgradeResult Upgrade2(SaveChunk saveChunk, Dictionary<int, SaveChunk> idToChunk)
	{
		return SaveUpgradeResult.None;
	}
	
	/*
	 * Version 3 / Chapter 02.4
	 * Upgrade description: This save iteration is discarded because the game logic changed: "W01_L02 (05_W01_L02)" is no longer a level the player can restart from.
	 */
	private static SaveUpgradeResult Upgrade3(SaveChunk saveChunk, Dictionary<int, SaveChunk> idToChunk)
	{
		return SaveUpgradeResult.Discarded;
	}
	
	/*
	 * Version 4 / Indev 1.0.0 (?)
	 * Upgrade description: The upgraded "RestartScene" and "RestartGlobal" are discarded conditionally:
	 * 	If the scene is "W00_L01" or the global chunk is missing, discard "RestartScene" and "RestartGlobal".
	 * 	Else, the upgrade does nothing.
	 * Upgrade description: If the save data is corrupted, replace all save data with the matching legacy save game.
	 * Upgrade description: If in a trumpet-related chunk, fix the emitting state of the trumpets.
	 */
	private static SaveUpgradeResult Upgrade4(SaveChunk saveChunk, Dictionary<int, SaveChunk> idToChunk)
	{
		// If is restart chunk
		if (saveChunk.Id == SaveChunkId.RestartScene || saveChunk.Id == SaveChunkId.RestartGlobal)
		{
			/*
			 * If GlobalSaveChunk indicates the scene was W00_L01
			 */
			if (!idToChunk.TryGetValue(-3, out SaveChunk globalSaveChunk) || SceneManager.GetScene(SaveVersion3Utility.GetCurrentLevel(globalSaveChunk)) == SceneIdentifier.W00_L01)
			{
				return SaveUpgradeResult.Discarded;
			}
		}
		else if (saveChunk.Id == SaveChunkId.Global && SaveVersion3Utility.IsLevelRestartCorrupted(idToChunk))
		{
			/*
			 * The old save game was corrupted. Load a matching legacy save game.
			 */
			var newChunkMap = new Dictionary<int, SaveChunk>();
			// The reference save is chosen from the scene chunks present. It replaces every chunk,
			// so the handler reports UpgradedAll.
			using (var savegame = SaveVersion3Utility.GetMatchingSaveGame(idToChunk))
			using (var stream = NamedStreamSaveData.Load(savegame))
			{
				SaveManager.ReadChunksToMaps(stream, newChunkMap, new Dictionary<int, BinaryDataSaveChunk>());
			}

			// Make sure to keep the legacy save game chunks for future version 3 testcases.
			if (idToChunk.TryGetValue(-2, out SaveChunk legacyChunk))
			{
				// The -2 chunk is carried over from the old data. The matching -2 chunk in the
				// reference save is disposed so only one instance survives.
				idToChunk.Remove(-2);
				if (newChunkMap.TryGetValue(-2, out SaveChunk disposableChunk))
				{
					disposableChunk.Dispose();
				}

				newChunkMap[-2] = legacyChunk;
			}

			// Clear the idToChunk
			foreach (var entry in idToChunk.Values)
			{
				// Old chunks are disposed before the clear, since nothing refers to them
				// afterwards. The carried-over -2 chunk was removed earlier, so it is not
				// disposed.
				entry.Dispose();
			}
			idToChunk.Clear();

			// Extract the new chunkMap
			foreach (var newEntry in newChunkMap)
			{
				idToChunk.Add(newEntry.Key, newEntry.Value);
			}

			return SaveUpgradeResult.UpgradedAll;
		}
		else if (saveChunk.Id == SaveChunkId.W01_L05)
		{
			SaveVersion3Utility.FixTrumpetState(saveChunk);
			return SaveUpgradeResult.Upgraded;
		}
		return SaveUpgradeResult.None;
	}
	
	/*
	 * Version 5 / Indev 1.3.0
	 * Upgrade description: The upgraded "GlobalSaveChunk" mark all achievements as "unreceived".
	 */
	private static SaveUpgradeResult Upgrade5(SaveChunk saveChunk, Dictionary<int, SaveChunk> idToChunk)
	{
		if (!SaveVersion4Utility.SetAchievementsNotReceived(saveChunk, idToChunk))
		{
			return SaveUpgradeResult.None;
		}
		return SaveUpgradeResult.Upgraded;
	}
	
	/*
	 * Version 6 / Indev 1.3.1
	 * Upgrade description: The acid state respects the GlobalSaveChunk and its state is fixed with respect to this.
	 */
	private static SaveUpgradeResult Upgrade6(SaveChunk saveChunk, Dictionary<int, SaveChunk> idToChunk)
	{
		return SaveVersion5Utility.FixFallingAcidState(saveChunk) ? SaveUpgradeResult.Upgraded : SaveUpgradeResult.None;
	}
	
	/*
	 * Version 7 / Indev 1.3.2
	 * Upgrade description: The relay state of w03_L01 and w03_L02 evaluate correctly (starting from left) with variable ordering of the level.
	 */
	private static SaveUpgradeResult Upgrade7(SaveChunk saveChunk, Dictionary<int, SaveChunk> idToChunk)
	{
		// The || short-circuits. When the W03_L01 fix reports a change, the W03_L02 fix is not
		// called on that chunk.
		return (SaveVersion6Utility.FixW03_L01Relays(saveChunk) || SaveVersion6Utility.FixW03_L02Relays(saveChunk)) ? SaveUpgradeResult.Upgraded : SaveUpgradeResult.None;
	}
	#endregion

	#region Stream Upgrades
	/*
	 * Version 1 / Chapter 02.1
	 * Upgrade description: Unused because each upgrade would be a primitive differencing update.
	 */
	private static SaveUpgradeResult Upgrade1(SaveDataHeader header, ref Stream stream)
	{
		return SaveUpgradeResult.None;
	}

	/*
	 * Version 2 / Indev 1.1.0 (I believe this is Chapter 02.3)
	 * Upgrade description: Save the StateLimits' lengths with UInt32 type instead of UInt16.
	 */
	private static SaveUpgradeResult Upgrade2(SaveDataHeader header, ref Stream stream)
	{
		// The rewritten data goes to a new MemoryStream. Disposing the reader also disposes the
		// original stream, so the ref stream is swapped for the new one.
		var upgraded = new MemoryStream();
		var output = new BinaryWriter(upgraded);
		SaveUpgradeResult conversionResult;
		using (var reader = new BinaryReader(stream))
		{
			// A Failed conversion is reported as Failed and the partial output is not used.
			conversionResult = UpgradeStateLimitCountFromUInt16toUIn32All(reader, output);
		}
		if (SaveUpgradeResult.Failed == conversionResult)
		{
			upgraded.Dispose();
			return SaveUpgradeResult.Failed;
		}
		upgraded.Position = 0;
		stream = upgraded;
		return SaveUpgradeResult.Upgraded;
	}
	
	/*
	 * Version 3 / Chapter 02.4
	 * Upgrade description: The format is discarded because the inventory doesn't accept dupes anymore
	 */
	private static SaveUpgradeResult Upgrade3(SaveDataHeader header, ref Stream stream)
	{
		return SaveUpgradeResult.Discarded;
	}
	
	/*
	 * Version 4 / Indev 1.0.0 (?)
	 * Upgrade description: (Unimplemented) Scene restart layouts changed a bit.
	 */
	private static SaveUpgradeResult Upgrade4(SaveDataHeader header, ref Stream stream)
	{
		return SaveUpgradeResult.None;
	}
	
	/*
	 * Version 5 / Indev 1.3.0
	 * Upgrade description: (Unimplemented)
	 */
	private static SaveUpgradeResult Upgrade5(SaveDataHeader header, ref Stream stream)
	{
		return SaveUpgradeResult.None;
	}
	
	/*
	 * Version 6 / Indev 1.3.1
	 * Upgrade description: (Unimplemented)
	 */
	private static SaveUpgradeResult Upgrade6(SaveDataHeader header, ref Stream stream)
	{
		return SaveUpgradeResult.None;
	}
	
	/*
	 * Version 7 / Indev 1.3.2
	 * Upgrade description: (Unimplemented)
	 */
	private static SaveUpgradeResult Upgrade7(SaveDataHeader header, ref Stream stream)
	{
		return SaveUpgradeResult.None;
	}
	#endregion

	private static SaveUpgradeResult UpgradeStateLimitCountFromUInt16toUIn32All(BinaryReader reader, BinaryWriter writer)
	{
		SaveUpgradeResult result = SaveUpgradeResult.None;
		try
		{
			int chunkCount = reader.ReadInt32();
			writer.Write(chunkCount);
			for (int i = 0; i < chunkCount; i++)
			{
				var chunkResult = UpgradeStateLimitCountFromUInt16toUIn32Chunk(reader, writer);
				result = (SaveUpgradeResult) Math.Max((int)result, (int) chunkResult);
			}
		}
		catch (Exception)
		{
			return SaveUpgradeResult.Failed;
		}
		return result;
	}

	/// <summary>
	/// Copies one chunk and widens each state length from 16 to 32 bits. Ids and indexes are copied
	/// unchanged.
	/// </summary>
	public static SaveUpgradeResult UpgradeStateLimitCountFromUInt16toUIn32Chunk(BinaryReader reader, BinaryWriter writer)
	{
		writer.Write(reader.ReadSByte()); // SaveChunk ID
		writer.Write(reader.ReadInt32()); // SaveChunk Version

		// The limit count itself stays 16 bits wide.
		int limitCount = reader.ReadUInt16(); // SaveChunk State Limit Count
		writer.WriteUInt16(limitCount);

		short id = short.MinValue;
		int i = 0;
		// State ids are read only while they are negative. From the first non-negative id onward,
		// entries carry no id field and are copied as index plus length pairs.
		while (id < 0 && i < limitCount)
		{
			id = reader.ReadInt16(); // State ID
			writer.Write(id);

			writer.Write(reader.ReadUInt32()); // State Index
			writer.Write((uint) reader.ReadUInt16()); // State Length
			i++;
		}

		while (i < limitCount)
		{
			id++;

			writer.Write(reader.ReadUInt32()); // State Index
			writer.Write((uint) reader.ReadUInt16()); // State Length
			i++;
		}

		// The payload length stays 16 bits, so a payload is at most 65535 bytes.
		ushort dataLength = reader.ReadUInt16();
		writer.Write(dataLength);
		writer.Write(reader.ReadBytes(dataLength));

		return SaveUpgradeResult.Upgraded;
	}

	#region Stream Upgrade Handlers
	private delegate SaveUpgradeResult StreamUpgradeHandler(SaveDataHeader header, ref Stream stream);
	#endregion

	#region Chunk Upgrade Handlers
	private static readonly Func<SaveChunk, Dictionary<int, SaveChunk>, SaveUpgradeResult>[] CHUNK_UPGRADE_HANDLERS;
	#endregion

	#region Stream Upgrade Handlers
	private static readonly StreamUpgradeHandler[] STREAM_UPGRADE_HANDLERS;
	#endregion
}
