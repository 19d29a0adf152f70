/*
 * Reads and repairs version 3 save data. It finds a state inside a chunk's memory stream by its
 * short id, and from the global chunk it reads the current level and the inventory items. It can
 * also tell when a level-restart set is corrupted, pick a bundled legacy save game, and rewrite
 * trumpet receiver states. GetReader moves the chunk's shared MemoryStream position to the
 * requested state before wrapping it, so reads through one reader should finish before another
 * reader is taken on the same chunk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ZaldeLix.Async;
using ZaldeLix;
using ZaldeLix.LegacyManagers;
using ZaldeLix.State;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// A utility class for version 3 save data.
/// </summary>
public static class SaveVersion3Utility
{
	/// <summary>
	/// Order matters: GetMatchingSaveGame returns the first entry whose scene has a chunk, and
	/// falls back to the last entry.
	/// </summary>
	private static readonly SceneToSaveGame[] PRIORITIZED_SCENE_TO_SAVE_GAME;
	
	static SaveVersion3Utility()
	{
		/*
		 * The prioritied order determines which save test load is to be used in the testcase.
		 * This is for backwards-compatible saves.
		 */
		PRIORITIZED_SCENE_TO_SAVE_GAME = new[] {
			new SceneToSaveGame(SceneIdentifier.W03_L03, "SaveGames/Version3/15_W03_L03"),
			new SceneToSaveGame(SceneIdentifier.W03_L02, "SaveGames/Version3/14_W03_L02"),
			new SceneToSaveGame(SceneIdentifier.W03_L01, "SaveGames/Version3/13_W03_L01"),
			new SceneToSaveGame(SceneIdentifier.W02_L06, "SaveGames/Version3/12_W02_L06"),
			new SceneToSaveGame(SceneIdentifier.W02_L05, "SaveGames/Version3/11_W02_L05"),
			new SceneToSaveGame(SceneIdentifier.W02_L04, "SaveGames/Version3/10_W02_L04"),
			new SceneToSaveGame(SceneIdentifier.W02_L03, "SaveGames/Version3/09_W02_L03"),
			new SceneToSaveGame(SceneIdentifier.W02_L02, "SaveGames/Version3/08_W02_L02"),
			new SceneToSaveGame(SceneIdentifier.W02_L01, "SaveGames/Version3/07_W02_L01"),
			new SceneToSaveGame(SceneIdentifier.W01_L06, "SaveGames/Version3/06_W01_L06"),
			new SceneToSaveGame(SceneIdentifier.W01_L05, "SaveGames/Version3/05_W01_L05"),
			new SceneToSaveGame(SceneIdentifier.W01_L02, "SaveGames/Version3/04_W01_L02"),
			new SceneToSaveGame(SceneIdentifier.W01_L01, "SaveGames/Version3/03_W01_L01"),
			new SceneToSaveGame(SceneIdentifier.W00_L00, "SaveGames/Version3/02_W00_L00"),
			new SceneToSaveGame(SceneIdentifier.W00_L01, "SaveGames/Version3/01_W00_L01")
		};
	}

	public static MemoryStream GetMatchingSaveGame(Dictionary<int, SaveChunk> idToChunk)
	{
        // Resources.Load is a Unity API that Unity restricts to the main thread, so other threads
        // re-run this method there and block until the stream is returned.
        if (!ThreadManager.IsMainThread)
        {
            return SemaphoreAsyncResult<MemoryStream>
                .RunMainThread(() => GetMatchingSaveGame(idToChunk))
                .WaitResult();
        }

		foreach (var sceneToSaveGame in PRIORITIZED_SCENE_TO_SAVE_GAME)
		{
			// Chunk keys are scene identifiers cast to int, so when chunks for both W01_L05 and
			// W03_L01 exist, W03_L01 wins because it is listed earlier.
			if (idToChunk.ContainsKey((int) sceneToSaveGame.Scene))
			{
				return sceneToSaveGame.LoadSaveGame();
			}
		}

		// With no scene chunk present, the W00_L01 save game is used.
		return PRIORITIZED_SCENE_TO_SAVE_GAME[PRIORITIZED_SCENE_TO_SAVE_GAME.Length - 1].LoadSaveGame();
	}

	/// <summary>
	/// Returns null when the chunk is null or lacks the id. GetCurrentLevel, GetInventoryItems and
	/// FixTrumpetState pass the result on without a null check, so for them the id must be present.
	/// </summary>
	public static SingleReadLimitedMemoryStreamReader GetReader(SaveChunk saveChunk, short id)
	{
		if (saveChunk != null && saveChunk.TryGetValue(id, out StateLimit stateLimit))
		{
			var reference = new ReferenceStateLimit();
			reference.Read(stateLimit);
			// Reading starts at the state's byte offset, and the reference limit bounds how far
			// the reader may go.
			saveChunk.MemoryStream.Position = stateLimit.index;
			return new SingleReadLimitedMemoryStreamReader(
                new LimitedMemoryStreamReader(saveChunk.MemoryStream, reference)
			);
		}

		return null;
	}

	public static SingleWriteMemoryStreamWriter GetWriter(SaveChunk saveChunk, short id)
	{
		return new SingleWriteMemoryStreamWriter(saveChunk, id, false);
	}

	public static SceneEntryPoint GetCurrentLevel(SaveChunk globalSaveChunk)
	{
		// State -23 of the global chunk holds the current level as an Int32.
		return (SceneEntryPoint) GetReader(globalSaveChunk, -23).ReadInt32();
	}

	/// <summary>
	/// True only when all three hold: chunk -1 exists, some chunk has a positive id, and chunk -1's
	/// inventory (state -21) has no DUSTYSPICTURE item.
	/// </summary>
	public static bool IsLevelRestartCorrupted(Dictionary<int, SaveChunk> idToChunk)
	{
		// Check if scrapbook chunk's present in what otherwise would be a corrupted chunk:
		// Vanilla save data would either have the scrapbook chunk or not have any restation chunks on W00_L01. If
		// this isn't the case, the save data was corrupted.
		return idToChunk.TryGetValue( /* Scrapbook ID */ -1, out SaveChunk scrapbookSaveChunk)
		       && ContainsLevelData(idToChunk)
		       && !HasScrapBookPicture(scrapbookSaveChunk);
	}

	public static bool ContainsLevelData(Dictionary<int, SaveChunk> idToChunk)
	{
		foreach (int id in idToChunk.Keys)
		{
			// Only the low 16 bits count, so key 5 is level data while -1, -2 and -3 are not.
			if ((short) id > 0)
			{
				return true;
			}
		}
		return false;
	}

	public static bool HasScrapBookPicture(SaveChunk globalSaveChunk)
	{
		var items = GetInventoryItems(globalSaveChunk);
		for (int i = 0; i < items.Length; i++)
		{
			if (items[i].type == InventoryItemType.DUSTYSPICTURE)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// This method exists to fix the "trumpet duplication exploit" (can be done in Version 4 and Version 5 of save data).
	/// </summary>
	/// <param name="w01_l05"></param>
	public static void FixTrumpetState(SaveChunk w01_l05)
	{
		var c1State = ItemReceiverPingableState.Read(GetReader(w01_l05, 607));
		var c2State = ItemReceiverPingableState.Read(GetReader(w01_l05, 608));
		var c3State = ItemReceiverPingableState.Read(GetReader(w01_l05, 611));
		
		// Look for the lowest counting trumpet which can receive items
		var states = new ItemReceiverPingableState[]{ c1State, c2State, c3State };
		// Despite its name, this ends as the highest index that can receive. For example, with
		// states [true, false, true] it ends at 2 and count is 2.
		int lowestCanReceive = -1;
		int count = 0;
		for (int i = 0; i < states.Length; i++)
		{
			if (states[i].CanReceiveItem)
			{
				lowestCanReceive = i;
				count++;
			}
		}
		// With fewer than two receivers able to receive, nothing is changed or written.
		if (count < 2)
		{
			return;
		}

		// Apply changes, replace the lower-counting triggers with emptied ones
		for (int i = 0; i < lowestCanReceive; i++)
		{
			states[i].CanReceiveItem = false;
		}

		// Write changes to the state limits
		using (SingleWriteMemoryStreamWriter stateLimitWriter = GetWriter(w01_l05, 607))
		{
			states[0].Write(stateLimitWriter);
		}
		using (SingleWriteMemoryStreamWriter stateLimitWriter = GetWriter(w01_l05, 608))
		{
			states[1].Write(stateLimitWriter);
		}
		using (SingleWriteMemoryStreamWriter stateLimitWriter = GetWriter(w01_l05, 611))
		{
			states[2].Write(stateLimitWriter);
		}
	}

	public static InventoryItem[] GetInventoryItems(SaveChunk globalSaveChunk)
	{
		return GetInventoryItems(GetReader(globalSaveChunk, -21));
	}

	public static InventoryItem[] GetInventoryItems(IReader reader)
	{
		// The layout is an Int32 count followed by that many items, each made of two Int32 values
		// (type, then origin world).
		var items = new InventoryItem[reader.ReadInt32()];
		for (int i = 0; i < items.Length; i++)
		{
			items[i] = InventoryItem.Read(reader);
		}
		return items;
	}

	public struct InventoryItem
	{
		public InventoryItemType type;
		public World originWorld;

		public InventoryItem(InventoryItemType type, World originWorld)
		{
			this.type = type;
			this.originWorld = originWorld;
		}

		public static InventoryItem Read(IReader reader)
		{
			return new InventoryItem(
				(InventoryItemType) reader.ReadInt32(),
				(World) reader.ReadInt32()
			);
		}
	}
	
	public struct ItemReceiverPingableState
	{
		public bool CanReceiveItem { get; set; }
		public InventoryItemType? Item { get; set; }
		
		private ItemReceiverPingableState(bool canReceiveItem, InventoryItemType? item)
		{
			CanReceiveItem = canReceiveItem;
			Item = item;
		}

		public static ItemReceiverPingableState Read(IReader reader)
		{
			// The two packed bits come first (has-item, then can-receive), followed by an item
			// byte only when has-item is set. Write mirrors this order and closes the bit writer
			// before the byte, so the byte follows the bits.
			var bits = new BooleanReader(reader);
			bool hasItem = bits.Read();
			bool canReceiveItem = bits.Read();
			InventoryItemType? item = null;
			if (hasItem)
			{
				item = (InventoryItemType) reader.ReadByte();
			}
			return new ItemReceiverPingableState(canReceiveItem, item);
		}

		public void Write(IWriter writer)
		{
			var bits = new BooleanWriter(writer);
			bits.Write(Item.HasValue);
			bits.Write(CanReceiveItem);
			bits.Close();
			if (Item.HasValue)
			{
				writer.WriteByte((int) Item.Value);
			}
		}
	}

	private struct SceneToSaveGame
	{
		public SceneIdentifier Scene { get; set; }
		public string SaveGame { get; set; }

		public SceneToSaveGame(SceneIdentifier scene, string saveGame)
		{
			Scene = scene;
			SaveGame = saveGame;
		}

		public MemoryStream LoadSaveGame()
		{
			// The path is a Resources-relative asset name without extension, and its TextAsset
			// bytes become the stream's contents.
			return new MemoryStream(Resources.Load<TextAsset>(SaveGame).bytes);
		}
	}
}
