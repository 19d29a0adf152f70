/*
 * Holds game state as chunks of bytes keyed by id, copies them into binary chunks and writes those
 * to save data, or reads them back, on worker tasks. Three one-slot semaphores guard the chunk
 * map, the binary chunk map with the shared output stream, and the save data, and each phase sets
 * a matching state field. Save calls only queue a request. LateUpdate hands that request to a
 * worker, which has the main thread gather state during its late update, and then starts a disk
 * write once dirty data has waited long enough. Loading pushes chunk contents back into managers
 * and scene behaviours in a fixed order: global, player global, scene, then collectibles. Static
 * events let other code follow loads and memory and disk writes.
 */
#define LOGGING
using System;
using System.Diagnostics;
using System.IO;
using System.Collections.Generic;
using System.Threading;
using ZaldeLix.Async;
using ZaldeLix.Identifiable;
using ZaldeLix.LegacyManagers;
using ZaldeLix.Persistence;
using ZaldeLix.State;
using ZaldeLix.Utility;
using UnityEngine;
using ZaldeLix.Audio;

/// <summary>
/// Saves ChunkData (SaveChunks).
/// Memory have three phases:
/// - SAVE: states are saved to memory on the main thread
/// - LOAD: states are read from memory on the main thread
/// Disk have two phases:
/// - READ/WRITE: states are written/read to the disk together with the chunkdata on a seperate thread
/// </summary>
public sealed class SaveManager : MonoBehaviour
{
	/// <summary>
	/// Adding a handler goes through Instance, which creates and initializes the manager if none
	/// exists yet. Removing first checks HasInstance, so an unsubscribe during teardown never
	/// creates a new manager.
	/// </summary>
	public static event Action OnPreLoad
	{
		add
		{
			Instance.onPreLoad.Subscribe(value);
		}
		remove
		{
			if (HasInstance)
				Instance.onPreLoad.Unsubscribe(value);
		}
	}
	private SafeAction onPreLoad = new SafeAction();
	/// <summary>
	/// Raised at the end of LoadScene when it is not a preload, after ActivatableManager has
	/// propagated. It is not raised when no player exists, because LoadScene returns first.
	/// </summary>
	public static event Action OnPostLoad
	{
		add
		{
			Instance.onPostLoad.Subscribe(value);
		}
		remove
		{
			if (HasInstance)
				Instance.onPostLoad.Unsubscribe(value);
		}
	}
	private SafeAction onPostLoad = new SafeAction();
	
	/// <summary>
	/// Raised with IsWriting in UpdateDiskWrite just before a disk write starts. It is raised with
	/// WriteComplete on the first LateUpdate that finds the write finished, whether or not the
	/// write succeeded.
	/// </summary>
	public static event Action<WriteState> OnDiskWrite
	{
		add
		{
			Instance.onDiskWrite.Subscribe(value);
		}
		remove
		{
			if (HasInstance)
				Instance.onDiskWrite.Unsubscribe(value);
		}
	}
	private SafeAction<WriteState> onDiskWrite = new SafeAction<WriteState>();

	/// <summary>
	/// Raised with IsWriting or WriteStopped when a queued save runs on the main thread.
	/// SaveComplete raises WriteComplete after the requester's callback.
	/// </summary>
	public static event Action<WriteState> OnMemoryWrite
	{
		add
		{
			Instance.onMemoryWrite.Subscribe(value);
		}
		remove
		{
			if (HasInstance)
				Instance.onMemoryWrite.Unsubscribe(value);
		}
	}
	private SafeAction<WriteState> onMemoryWrite = new SafeAction<WriteState>();
	
	/// <summary>
	/// Raised at the end of LoadGlobal even when no global chunk exists, so listeners learn that
	/// global loading has finished either way.
	/// </summary>
	public static event Action OnGlobalLoad
	{
		add
		{
			Instance.onGlobalLoad.Subscribe(value);
		}
		remove
		{
			if (HasInstance)
				Instance.onGlobalLoad.Unsubscribe(value);
		}
	}
	private SafeAction onGlobalLoad = new SafeAction();

	/// <summary>
	/// A save queued by RequestSave and consumed by UpdateMemoryWrite. It carries the position and
	/// rotation to store as the player position record of the scene chunk.
	/// </summary>
	private struct SaveRequest
	{
		public Vector3 playerPosition;
		public Quaternion playerRotation;
		public bool force;
		public Action callback;
		public SaveRequest(Vector3 playerPosition, Quaternion playerRotation, bool force, Action callback)
		{
			this.playerPosition = playerPosition;
			this.playerRotation = playerRotation;
			this.force = force;
			this.callback = callback;
		}
		/// <summary>
		/// The struct is held in a nullable field, so saveRequest.Value is a copy. This returns the
		/// changed copy, and the caller must assign it back, as RequestSave does, or the added
		/// callback is lost.
		/// </summary>
		public SaveRequest AddCallback(Action callback)
		{
			if (callback != null)
			{
				if (this.callback == null)
					this.callback = callback;
				else
					this.callback += callback;
			}
			return this;
		}
		/// <summary>
		/// Run through ThreadManager.ExecuteInMainThreadHandle after the memory lock is released,
		/// so callbacks run on the main thread and can start another save without deadlocking.
		/// </summary>
		public void InvokeCallback()
		{
			if (callback != null)
				callback();
		}
	}

	public enum WriteState
	{
		None,
		IsWriting,
		WriteComplete,
		WriteStopped
	}

	/// <summary>
	/// Read marks chunks being copied out for a disk write and Write marks the maps being refilled
	/// from disk. IsMemoryReady accepts only Ready, so every other value holds back new saves and
	/// disk writes.
	/// </summary>
	public enum SaveManagerMemoryState
	{
		Initializing,
		Ready, 
		Save, // Saving states to memory.
		Load, // Loading states from memory (as well as file)
		Read, // Reading from memorystream to file.
		Write, // Writing from file to memorystream.
		Error
	}
	public enum SaveManagerBinaryMemoryState
	{
		Initializing,
		Ready,
		Write, // This thread is writing to file stream.
		Read, // This thread is writing to memory.
		Error
	}
	/// <summary>
	/// ReadInitial is not set anywhere in this class. Write and Read are the values set while save
	/// data is written or opened.
	/// </summary>
	public enum SaveManagerDiskState
	{
		Initializing,
		Ready,
		Write, // This thread is writing to file stream.
		ReadInitial, // This thread is reading data in the very beginning (synchronously) to read the version.
		Read, // This thread is reading from the file stream
		Error
	}

	public ZaldeLix.LogLevel printDebug;

	// ---------- Private Members ----------
	private SemaphoreSlim diskLock;
	/// <summary>
	/// Each semaphore allows one holder and is created with no free slot in Initialize. A lock
	/// request made before Initialize releases it blocks until then, and every Get must be matched
	/// by a Release on each exit path.
	/// </summary>
	private SemaphoreSlim memoryLock;
	private SemaphoreSlim binaryMemoryLock;
	/// <summary>
	/// Keys are chunk ids cast to sbyte and then widened to int. A negative key names a SaveChunkId
	/// and a non-negative key names a scene, as ChunkIDToString reads them.
	/// </summary>
	private Dictionary<int, SaveChunk> idToChunk;
	private Dictionary<int, BinaryDataSaveChunk> idToBinaryChunk;
	/// <summary>
	/// Set when UpdateMemoryWrite starts a memory save and cleared by the worker when it finishes,
	/// so only one memory save runs at a time.
	/// </summary>
	private bool isHandlingSaveRequest = false;
	/// <summary>
	/// Holds at most one pending save. A second request before it is consumed only adds its
	/// callback, so the first request's position, rotation and force flag win.
	/// </summary>
	private SaveRequest? saveRequest = null;
	/// <summary>
	/// Compared with the current scene in MaySaveToMemory, so a scene change allows a non-forced
	/// save before MINIMUM_SAVE_DELAY has passed.
	/// </summary>
	private SceneIdentifier latestSavedScene;

	/// <summary>
	/// Shared scratch list for PurgeBinaryChunks, emptied after each use so the next purge starts
	/// with no ids.
	/// </summary>
	private static readonly List<int> INT_BUFFER = new List<int>();
	/// <summary>
	/// Delays are seconds of Time.realtimeSinceStartup, except the frame delay, which counts
	/// Time.frameCount. MayWriteToDisk and MaySaveToMemory show them worked through.
	/// </summary>
	private const float MINIMUM_SAVE_DELAY = 10;
	private const float MINIMUM_DISK_WRITE_DELAY = 0.0f;
	private const int MINIMUM_DISK_WRITE_FROM_SAVE_FRAME_DELAY = 30;
	private const float RECOMMENDED_DISK_WRITE_DELAY = 180;
	private const float MINIMUM_COMBAT_DISK_WRITE_DELAY = 280;
	/// <summary>
	/// Timestamps of the last memory save and the last disk write. Initialize, ClearMemory and Load
	/// reset them to the current time and frame, so the save and write delays count from that
	/// point.
	/// </summary>
	private float latestMemorySaveTime = 0;
	private int latestMemorySaveFrame = 0;
	private float latestDiskWriteTime = 0;
	/// <summary>
	/// isDiskDirty is set by each memory save and cleared when a disk write starts. MayWriteToDisk
	/// never allows a write while it is false.
	/// </summary>
	private bool isDiskDirty = false;
	private bool isCollectibleDirty = false;
	/// <summary>
	/// Set by ForceFlushToDisk and by the first save in a scene. It lets the next ready frame write
	/// to disk without waiting for any delay, and UpdateDiskWrite clears it when that write starts.
	/// </summary>
	private bool willForceFlushToDisk = false;
	private SaveManagerDiskState diskState = SaveManagerDiskState.Initializing;
	private SaveManagerMemoryState memoryState = SaveManagerMemoryState.Initializing;
	private SaveManagerBinaryMemoryState binaryMemoryState = SaveManagerBinaryMemoryState.Initializing;
	/// <summary>
	/// A single reused buffer. It is truncated before each disk write and rewound before the save
	/// data reads it, so bytes from an earlier write never leak into the next one.
	/// </summary>
	private BinaryWriter dataStreamWriter;
	private MemoryStream dataStream;

	/// <summary>
	/// Obtained from PersistenceManager and cleared by ClearMemory. The SaveData property fetches
	/// it again on demand.
	/// </summary>
	private AsyncResult<SaveData> saveDataResult;

	private FigmentConfiguration configuration;

	// -------------------------------------

	private static bool IsEditor
	{
		get { return false; }
	}

	/// <summary>
	/// Set by LoadGlobal on both its paths, including when no global chunk exists.
	/// </summary>
	public bool HasLoadedGlobal { get; private set; }

	/// <summary>
	/// While true, UpdateMemoryWrite forces a save each ready frame, and Save copies the global and
	/// scene chunks into the restart chunks before clearing it.
	/// </summary>
	public bool IsRestartCacheDirty
	{
		get;
		set;
	}

	/// <summary>
	/// True only when both restart chunks exist. They are first made by SaveToRestartCache on the
	/// first save in a scene or while IsRestartCacheDirty is set.
	/// </summary>
	public static bool CanRestart
	{
		get
		{
            return Instance.GetSaveChunk(SaveChunkId.RestartGlobal) != null && Instance.GetSaveChunk(SaveChunkId.RestartScene) != null;
		}
	}

	public static SaveManagerDiskState DiskState
	{
		get { return Instance.diskState; }
	}

	public static SaveManagerMemoryState MemoryState
	{
		get { return Instance.memoryState; }
	}

	public static SaveManagerBinaryMemoryState BinaryMemoryState
	{
		get { return Instance.binaryMemoryState; }
	}

	/// <summary>
	/// Requires all three phases to be Ready. The update loops check this so a save or disk write
	/// never starts while a worker is in any phase.
	/// </summary>
	private static bool IsReady
	{
		get { return IsMemoryReady && IsBinaryMemoryReady && IsDiskReady; }
	}

	private static bool IsMemoryReady
	{
		get { return MemoryState == SaveManagerMemoryState.Ready; }
	}

	private static bool IsBinaryMemoryReady
	{
		get { return BinaryMemoryState == SaveManagerBinaryMemoryState.Ready; }
	}

	private static bool IsDiskReady
	{
		get { return DiskState == SaveManagerDiskState.Ready; }
	}

	/// <summary>
	/// Memory saves wait for this: a live, non-dying player, loaded and propagated activatables, a
	/// loaded time manager, and any scene except the main menu.
	/// </summary>
	public static bool IsGameInitializedAndRunning
	{
		get
		{
			return PlayerManager.IsManagerLoaded && PlayerManager.PlayerExists && !PlayerManager.InState(PlayerState.Dying) && ActivatableManager.IsManagerLoaded && ActivatableManager.HasPropagated && TimeManager.IsManagerLoaded && SceneManager.Scene != SceneIdentifier.MainMenu;
		}
	}

	/// <summary>
	/// Created lazily on first access and kept on the instance.
	/// </summary>
	public static FigmentConfiguration Configuration
	{
		get
		{
			if (Instance.configuration == null)
				Instance.configuration = new FigmentConfiguration();
			return Instance.configuration;
		}
	}

	/// <summary>
	/// Never returns null, because EnsureExistence finds or creates the component before returning
	/// it.
	/// </summary>
	public static SaveManager Instance
	{
		get
		{
			EnsureExistence();
			return instance;
		}
	}

	public static bool HasInstance
    {
        get { return instance != null; }
    }

    /// <summary>
    /// Uses an existing SaveManager in the scene if one is found, otherwise creates a GameObject
    /// with the component. Setting instance before Initialize makes the new object's Start skip
    /// initializing again.
    /// </summary>
    public static void EnsureExistence()
    {
        if (instance != null)
            return;

		var existingInstance = FindObjectOfType<SaveManager>();
		if (existingInstance == null)
		{
			var go = new GameObject("SaveManager", typeof(SaveManager));
			existingInstance = go.GetComponent<SaveManager>();
        }

		instance = existingInstance;
		existingInstance.Initialize();
	}

	private static SaveManager instance;

    /// <summary>
    /// Blocks the calling thread until PersistenceManager's asynchronous result completes. Workers
    /// call it while holding locks, so a main-thread caller would stall the frame for as long as
    /// that takes.
    /// </summary>
    private SaveData SaveData
    {
        get
        {
            if (saveDataResult == null)
                saveDataResult = PersistenceManager.SaveData;
            if (!saveDataResult.IsCompleted)
                saveDataResult.WaitOne();
            return saveDataResult.Result;
        }
    }

	/// <summary>
	/// The disk write in flight. UpdateDiskWrite polls it each frame and clears it once completed,
	/// so WriteComplete is raised once per write.
	/// </summary>
	private AsyncResult<bool> writeDiscAsyncResult;

	private void GetBinaryMemoryLock()
	{
        // Wait blocks until the single slot is free. A main-thread request gets its own log line
        // because it stalls the frame while a worker holds the lock.
        if (ThreadManager.IsMainThread)
			LogInternal("Getting binary memory lock from main thread.");
#pragma warning disable CS0618 // Type or member is obsolete
        LogInternal("Getting binary memory lock..");
#pragma warning restore CS0618 // Type or member is obsolete
        binaryMemoryLock.Wait();
        LogInternal("Got binary memory lock.");
	}
	private void ReleaseBinaryMemoryLock()
	{
		binaryMemoryLock.Release();
        LogInternal("Released binary memory lock.");
	}

	private void GetMemoryLock()
	{
        if (ThreadManager.IsMainThread)
			LogInternal("Getting memory lock from main thread.");
#pragma warning disable CS0618 // Type or member is obsolete
        LogInternal("Getting memory lock..");
#pragma warning restore CS0618 // Type or member is obsolete
        memoryLock.Wait();
        LogInternal("Got memory lock.");
	}
	private void ReleaseMemoryLock()
	{
		memoryLock.Release();
        LogInternal("Released memory lock.");
	}

	private void GetDiskLock()
	{
        if (ThreadManager.IsMainThread)
			LogInternal("Getting disk lock from main thread.");
#pragma warning disable CS0618 // Type or member is obsolete
        LogInternal("Getting disk lock..");
#pragma warning restore CS0618 // Type or member is obsolete
        diskLock.Wait();
        LogInternal("Got disk lock.");
	}
	private void ReleaseDiskLock()
	{
		diskLock.Release();
        LogInternal("Released disk lock.");
	}

	// Clears the internal state of the save manager.
	public void ClearMemory()
	{
		// Takes the memory, binary memory and disk locks in that order and releases them in
		// reverse. It therefore waits for any worker holding one of them, and no phase can observe
		// the half-cleared maps.
		GetMemoryLock();

		memoryState = SaveManagerMemoryState.Initializing;

		if (idToChunk != null)
		{
			foreach(SaveChunk saveChunk in idToChunk.Values)
			{
				// Each chunk is disposed before the map is cleared, so its buffers are freed
				// rather than left to the collector.
				saveChunk.Dispose();
			}
			idToChunk.Clear();
		}

		GetBinaryMemoryLock();

		binaryMemoryState = SaveManagerBinaryMemoryState.Initializing;

		if (idToBinaryChunk != null)
		{
			foreach(BinaryDataSaveChunk binaryChunk in idToBinaryChunk.Values)
			{
				binaryChunk.Dispose();
			}
			idToBinaryChunk.Clear();
		}

		GetDiskLock();

		diskState = SaveManagerDiskState.Initializing;

		saveDataResult = null;
		PersistenceManager.UnloadSaveData();
		latestSavedScene = SceneManager.Scene;
		latestMemorySaveTime = Time.realtimeSinceStartup;
		latestMemorySaveFrame = Time.frameCount;
		latestDiskWriteTime = Time.realtimeSinceStartup;
		// Drops any bytes left from an earlier disk write. The capacity stays allocated, so
		// GetMemoryUse may still count it.
		dataStream.SetLength(0);
		isDiskDirty = false;
		isCollectibleDirty = false;

		// Resets each manager's state. The player parts are reset only when a player exists,
		// because PlayerManager's appearance and health are reached through the player.
		ClearGlobalState();

		diskState = SaveManagerDiskState.Ready;
		ReleaseDiskLock();

		binaryMemoryState = SaveManagerBinaryMemoryState.Ready;
		ReleaseBinaryMemoryLock();

		memoryState = SaveManagerMemoryState.Ready;
		ReleaseMemoryLock();
	}

	/// <summary>
	/// The managers reset here are the ones SaveGlobal and SaveCollectibleSet write, so after
	/// ClearMemory the next save stores default values for them.
	/// </summary>
	private void ClearGlobalState()
	{
		InventoryManager.Instance.ClearState();
		AchievementManager.Instance.ClearState();
		VariableManager.Instance.ClearState();
		SceneManager.Instance.ClearState();
		CollectibleManager.Instance.ClearState();
		ObjectiveManager.Instance.ClearState();
		
		if (PlayerManager.PlayerExists)
		{
			PlayerManager.PlayerAppearance.ClearState();
			PlayerManager.Health.ClearState();
		}
	}

	// Initiializes lits, locks, lastSavedScene ect.
	// States that are present in the scene are not added or read.
	private void Initialize()
	{
        LogInternal("Initializing..");
        ThreadManager.EnsureExistence();

		memoryState = SaveManagerMemoryState.Initializing;
		binaryMemoryState = SaveManagerBinaryMemoryState.Initializing;
		diskState = SaveManagerDiskState.Initializing;

		// The semaphores start with no free slot, so any lock request made during initialization
		// waits until the three Release calls at the end.
		memoryLock = new SemaphoreSlim(0, 1);
		binaryMemoryLock = new SemaphoreSlim(0, 1);
		diskLock = new SemaphoreSlim(0, 1);
		
		// Requested early so the asynchronous save data load can run while initialization
		// continues. The SaveData property waits on it when first needed.
		saveDataResult = PersistenceManager.SaveData;

		idToChunk = new Dictionary<int, SaveChunk>();
		idToBinaryChunk = new Dictionary<int, BinaryDataSaveChunk>();

		latestSavedScene = SceneManager.Scene;
		latestMemorySaveTime = Time.realtimeSinceStartup;
		latestMemorySaveFrame = Time.frameCount;
		latestDiskWriteTime = Time.realtimeSinceStartup;

		dataStream = new MemoryStream();

		dataStreamWriter = new BinaryWriter(dataStream);
		isDiskDirty = false;
		isCollectibleDirty = false;

		// Set parent.
		transform.parent = ManagerRoot.PersistentRoot;

		// The phases open in memory, binary memory, disk order, and each state becomes Ready
		// before its lock is released, so a waiter never sees Initializing.
		memoryState = SaveManagerMemoryState.Ready;
		ReleaseMemoryLock();

		binaryMemoryState = SaveManagerBinaryMemoryState.Ready;
		ReleaseBinaryMemoryLock();

		diskState = SaveManagerDiskState.Ready;
		ReleaseDiskLock();

        LogInternal("Initialized.");
	}

	/// <summary>
	/// Covers a SaveManager already placed in a scene. One made or found by EnsureExistence already
	/// equals instance here and is left alone.
	/// </summary>
	private void Start()
	{
		if (instance == null)
		{
			instance = this;
			Initialize();
		}
		else
		{
			if (instance != this)
			{
				this.Warning($"Multiple Save Managers in scene.");
				// Destroys only this component, not its GameObject.
				Destroy(this);
			}
		}
	}

    /**** WRITE *****/

	// This will write all chunks and binarychunks to disk.

	public AsyncResult<bool> WriteToDiskAsync()
	{
		// The flags and timestamp are reset on the calling thread before the work is queued. The
		// next MayWriteToDisk already sees a clean state and does not start a second write, and a
		// memory save during the write sets isDiskDirty again.
		isDiskDirty = false;
		isCollectibleDirty = false;
		latestDiskWriteTime = Time.realtimeSinceStartup;
		return SemaphoreAsyncResult<bool>.Run(WriteToDiskAsyncWork);
	}

	/// <summary>
	/// Holds the memory lock only while chunks are copied into binary chunks, then releases it so
	/// main-thread saves can go on during serialization and disk I/O. The binary lock stays held
	/// until the save data has the stream, so the binary chunks and dataStream cannot change
	/// mid-write.
	/// </summary>
	private bool WriteToDiskAsyncWork()
	{
        LogInternal("Writing to disk..");

		GetMemoryLock();
		memoryState = SaveManagerMemoryState.Read;
		GetBinaryMemoryLock();
		binaryMemoryState = SaveManagerBinaryMemoryState.Write;

		WriteChunksToBinaryChunks();

		// From here on, chunks may change again. A change made now leaves its chunk dirty and is
		// picked up by the next disk write.
		memoryState = SaveManagerMemoryState.Ready;
		ReleaseMemoryLock();
		binaryMemoryState = SaveManagerBinaryMemoryState.Read;
		dataStream.SetLength(0);

		WriteBinaryChunksToWriter(dataStreamWriter);

		// The disk lock is taken after serialization, so a disk read is held back only for the
		// overwrite itself.
		GetDiskLock();
		diskState = SaveManagerDiskState.Write;

		// The writer leaves the position at the end. Without this rewind the save data would read
		// nothing.
		dataStream.Position = 0;
		// WaitResult blocks this worker, not the main thread, until the overwrite reports success
		// or failure.
		bool result = SaveData.SaveOverwriteAsync(dataStream).WaitResult();

		binaryMemoryState = SaveManagerBinaryMemoryState.Ready;
		ReleaseBinaryMemoryLock();
		diskState = SaveManagerDiskState.Ready;
		ReleaseDiskLock();
		
		if (result)
			LogInternal("Wrote data to disk.");
		else
			this.Error("Failed writing data to disk.");

		return result;
	}

	// Writes all chunk data to binary chunks.
	private void WriteChunksToBinaryChunks(bool force = false)
	{
		// Callers must hold both memory locks. With force every chunk is rewritten; otherwise only
		// chunks that report themselves dirty are. A chunk without a binary counterpart gets one
		// made from it.
		LogInternal("Writing {0} chunks to binary chunks..", idToChunk.Count);
		foreach(SaveChunk chunk in idToChunk.Values)
		{
			BinaryDataSaveChunk binaryChunk = GetCreateBinarySaveChunk(chunk.Id);
			if (force)
			{
				binaryChunk.WriteChunkToBinaryChunk(chunk);
				LogInternal("Wrote {0} ({1}) chunk to binary chunk", ChunkIDToString((sbyte)chunk.Id), (sbyte)chunk.Id);
			}
			else
			{
				if (binaryChunk.WriteChunkToBinaryChunkIfDirty(chunk))
				{
					LogInternal("Wrote {0} ({1}) chunk to binary chunk", ChunkIDToString((sbyte)chunk.Id), (sbyte)chunk.Id);
				}
			}
		}
		LogInternal("Wrote chunks to binary chunks.");
	}

	private void PurgeBinaryChunks()
	{
		// Removes binary chunks whose id no longer exists in the chunk map, so chunks an upgrade
		// dropped are not written back. Ids are gathered first because a Dictionary cannot be
		// changed while its keys are enumerated.
		LogInternal("Purging binary chunks..");
		// Add binary chunks with id's that are not present in the chunk dictionary to the deletion/purge list.
		foreach(int binIdentifier in idToBinaryChunk.Keys)
			if (!idToChunk.ContainsKey(binIdentifier))
				INT_BUFFER.Add(binIdentifier);

		// Remove all binary chunks that were put into the list.
		if (INT_BUFFER.Count > 0)
		{
			foreach(int id in INT_BUFFER)
			{
				idToBinaryChunk.Remove(id);
				LogInternal("Purged binary chunk {0} ({1})", ChunkIDToString(id), id);
			}
			INT_BUFFER.Clear();
		}
		LogInternal("Done purging binary chunks");
	}

	// Write binarychunks to memoryStream.
	private void WriteBinaryChunksToWriter(BinaryWriter writer)
	{
		// Writes an Int32 chunk count and then each binary chunk's own encoding, the layout
		// ReadChunksToMaps expects. With 3 binary chunks the stream starts with 3, then 3 encoded
		// chunks.
		LogInternal("Writing binary chunks to memorystream..");

		writer.Write(idToBinaryChunk.Count);
		foreach(BinaryDataSaveChunk binaryChunk in idToBinaryChunk.Values)
		{
			binaryChunk.WriteBinaryChunkToStream(writer.BaseStream);
		}

		LogInternal("Wrote binary chunks to memorystream..");
	}

    /**** READ *****/

	public AsyncResult<bool> ReadFromDisk(SaveDataHeader header)
	{
		// Reads the save named by the header's identifier.
		return ReadFromDisk(header.Identifier);
	}

	public AsyncResult<bool> ReadFromDisk(string identifier = null)
	{
		// The whole read runs on a worker through SemaphoreAsyncResult. The returned result is
		// false when the header or stream could not be obtained.
		return SemaphoreAsyncResult<bool>.Run(() =>
		{
			return ReadFromDiskAsyncWork(identifier);
		});
	}

	/// <summary>
	/// Takes all three locks. The disk lock is released as soon as the stream is open, while the
	/// memory and binary locks stay held through parsing so no save sees half-filled maps. Every
	/// exit path releases what it holds, including the rethrow.
	/// </summary>
	private bool ReadFromDiskAsyncWork(string identifier)
	{
		LogInternal("Reading data from disk.. [Identifier: " + identifier + "]");

		// Needs to lock memory.
		GetMemoryLock();
		GetBinaryMemoryLock();
		GetDiskLock();

		memoryState = SaveManagerMemoryState.Write;
		diskState = SaveManagerDiskState.Read;
		// A missing header ends the read before any stream is opened, leaving the current maps
		// untouched.
		var header = SaveData.GetHeaderAsync(identifier).WaitResult();
		if (header == null)
		{
			LogInternal("Unable to get header with name: {0}", identifier);
			memoryState = SaveManagerMemoryState.Ready;
			ReleaseMemoryLock();
			binaryMemoryState = SaveManagerBinaryMemoryState.Ready;
			ReleaseBinaryMemoryLock();
			diskState = SaveManagerDiskState.Ready;
			ReleaseDiskLock();

			return false;
		}

		// The using block disposes the loaded stream after parsing, on success and on exception
		// alike.
		using(var stream = SaveData.LoadAsync(identifier).WaitResult())
		{
			// Released before parsing, since parsing works only on the loaded stream and the chunk
			// maps.
			diskState = SaveManagerDiskState.Ready;
			ReleaseDiskLock();

			if (stream == null)
			{
				LogInternal("Unable to get stream with name: {0}", identifier);
				binaryMemoryState = SaveManagerBinaryMemoryState.Ready;
				ReleaseBinaryMemoryLock();
				memoryState = SaveManagerMemoryState.Ready;
				ReleaseMemoryLock();
				return false;
			}

			LogInternal("Got stream with name: {0}", identifier);

			try
			{
				ReadDataFromStream(header, stream);
			}
			catch
			{
				// A save that can't be parsed leaves no chunks, as a failed upgrade does, and
				// both locks are released before the error is passed on.
				idToChunk.Clear();
				idToBinaryChunk.Clear();
				binaryMemoryState = SaveManagerBinaryMemoryState.Ready;
				ReleaseBinaryMemoryLock();
				memoryState = SaveManagerMemoryState.Ready;
				ReleaseMemoryLock();
				throw;
			}
		}

		binaryMemoryState = SaveManagerBinaryMemoryState.Ready;
		ReleaseBinaryMemoryLock();
		memoryState = SaveManagerMemoryState.Ready;
		ReleaseMemoryLock();

		LogInternal("Read data from disk.");

		return true;
	}

	// Read data from a stream and feed the maps.
	// This is done separately so it can be used by the editor aswell.
	private void ReadDataFromStream(SaveDataHeader header, Stream stream)
	{
		// The stream upgrade may swap the stream through ref. Both maps are then cleared whatever
		// the result, so a Discarded or Failed upgrade leaves no chunks, and nothing is read.
		LogInternal((ZaldeLix.LogLevel)LogLevel.Warning, "Running stream upgrading..");
        var saveUpgradeResult = SaveUpgrader.Upgrade(header, ref stream);
		if (saveUpgradeResult == SaveUpgrader.SaveUpgradeResult.Upgraded || saveUpgradeResult == SaveUpgrader.SaveUpgradeResult.Discarded || saveUpgradeResult == SaveUpgrader.SaveUpgradeResult.Failed)
			LogInternal((ZaldeLix.LogLevel)LogLevel.Warning, "Stream upgrade result: {0}", saveUpgradeResult);

		idToChunk.Clear();
		idToBinaryChunk.Clear();
		if (saveUpgradeResult == SaveUpgrader.SaveUpgradeResult.Discarded || saveUpgradeResult == SaveUpgrader.SaveUpgradeResult.Failed)
		{
			LogInternal((ZaldeLix.LogLevel)LogLevel.Warning, "Data will not be read");
			return;
		}
			
		LogInternal((ZaldeLix.LogLevel)LogLevel.Warning, "Reading data from stream..");
		// Chunk upgrading runs after the maps are filled, because it works on the parsed chunks
		// rather than the raw stream.
		ReadChunksToMaps(stream, idToChunk, idToBinaryChunk);
		LogInternal((ZaldeLix.LogLevel)LogLevel.Warning, "Running chunk upgrading..");
		var chunkUpgradeResult = SaveUpgrader.Upgrade(idToChunk);
		if (chunkUpgradeResult == SaveUpgrader.SaveUpgradeResult.Upgraded || chunkUpgradeResult == SaveUpgrader.SaveUpgradeResult.Discarded || chunkUpgradeResult == SaveUpgrader.SaveUpgradeResult.UpgradedAll || chunkUpgradeResult == SaveUpgrader.SaveUpgradeResult.Failed)
			LogInternal((ZaldeLix.LogLevel)LogLevel.Warning, "LogLevel.Release, Chunk upgrade result: {0}", chunkUpgradeResult);
		// Upgraded chunks must be re-serialised into their binary chunks, or the next disk write
		// would store the old bytes. Unchanged results fall through with no rewrite.
		switch(chunkUpgradeResult)
		{
			case SaveUpgrader.SaveUpgradeResult.Upgraded:
				WriteChunksToBinaryChunks(true);
				break;
			// These results may have removed chunks, so all remaining chunks are rewritten and
			// binary chunks without a matching chunk are purged.
			case SaveUpgrader.SaveUpgradeResult.Discarded:
			case SaveUpgrader.SaveUpgradeResult.UpgradedAll:
				WriteChunksToBinaryChunks(true);
				PurgeBinaryChunks();
				break;
			// A failed chunk upgrade leaves both maps empty, the same as an unreadable stream.
			case SaveUpgrader.SaveUpgradeResult.Failed:
				idToChunk.Clear();
				idToBinaryChunk.Clear();
				break;
		}

		LogInternal("Read data from stream.");
	}

	// Reads a savechunk and an associated binary chunk from an open stream.
	public static void ReadChunksToMaps(Stream stream, Dictionary<int, SaveChunk> idToChunk, Dictionary<int, BinaryDataSaveChunk> idToBinaryChunk)
	{
		// The BinaryReader is not disposed here, so the stream stays open for the caller to close.
		ReadChunksToMaps(new BinaryReader(stream), idToChunk, idToBinaryChunk);
	}

	// Reads a savechunk and an associated binary chunk from an open stream.
	public static void ReadChunksToMaps(BinaryReader reader, Dictionary<int, SaveChunk> idToChunk, Dictionary<int, BinaryDataSaveChunk> idToBinaryChunk)
	{
		// Reads an Int32 count, then one chunk and its binary chunk per entry, both keyed by the
		// sbyte-cast id. Dictionary.Add throws on a key already present, so the maps should be
		// empty on entry, and a repeated id in the stream throws.
		int chunkCount = reader.ReadInt32();
		for (int i = 0; i < chunkCount; i++)
		{
            SaveChunk saveChunk;
            BinaryDataSaveChunk binaryChunk;
			BinaryDataSaveChunk.ReadChunksFromReader(reader, out saveChunk, out binaryChunk);
			int identifier = (sbyte)saveChunk.Id;
			idToChunk.Add(identifier, saveChunk);
			idToBinaryChunk.Add(identifier, binaryChunk);
		}
	}

	/**** LOAD /SAVE ****/
	public void Save(bool force = false, Action callback = null)
	{
		// Does not save at once. It queues a request that the next LateUpdate starts, once the
		// manager is ready and the game is running, using the player's current position.
		RequestSave(PlayerManager.Position, PlayerManager.Rotation, force, callback);
	}

	public void Save(CheckPoint checkpoint, bool force = false, Action callback = null)
	{
		// Stores the checkpoint's spawn point as the player position record instead of where the
		// player stands now.
		RequestSave(checkpoint.SpawnPosition, checkpoint.SpawnRotation, force, callback);
	}

	/// <summary>
	/// Requests merge until UpdateMemoryWrite consumes them, so two calls in one frame run as one
	/// save with both callbacks.
	/// </summary>
	private void RequestSave(Vector3 playerPosition, Quaternion playerRotation, bool force, Action callback)
	{
		if (saveRequest != null)
		{
			// Should not happen from client code.
			saveRequest = saveRequest.Value.AddCallback(callback);
			this.Error("Already received save request this frame.");
		}
		else
		{
			// NOTE! This is a step in the process of resolving the savings being executed in the early process of a checkpoint respawn or a restart 
			saveRequest = new SaveRequest(playerPosition, playerRotation, force, callback + SaveComplete);
		}
	}

	/// <summary>
	/// Raised even when the save was skipped and WriteStopped was already raised, since the
	/// callback runs either way.
	/// </summary>
	private void SaveComplete()
	{
		onMemoryWrite.Invoke(WriteState.WriteComplete);
	}

	/// <summary>
	/// Returns whether unsaved data exists. Only in that case does it mark the next ready frame to
	/// write to disk with no delay.
	/// </summary>
	public bool ForceFlushToDisk()
	{
		if (isDiskDirty)
		{
			willForceFlushToDisk = true;
		}

		return isDiskDirty;
	}

	/// <summary>
	/// Runs on a worker and rewrites only the collectibles chunk. It marks the disk dirty, so the
	/// next disk write picks it up.
	/// </summary>
	public AsyncResult<bool> SaveCollectibles()
	{
		return Instance.SaveCollectiblesToMemoryAsync();
	}

	private AsyncResult<bool> SaveCollectiblesToMemoryAsync()
	{
		return SemaphoreAsyncResult<bool>.Run(() =>
		{
			SaveCollectiblesToMemoryAsyncWork();
			return true;
		});
	}

	/// <summary>
	/// The worker holds the memory lock while the main thread writes the chunk during its late
	/// update, so a disk write cannot copy the chunk while it changes.
	/// </summary>
	private void SaveCollectiblesToMemoryAsyncWork()
	{
		LogInternal("Saving collectibles to memory..");

		GetMemoryLock();

		ThreadManager.ExecuteInMainThreadLateUpdateHandle(SaveCollectiblesToMemoryAsyncWorkMainThread).WaitOne();

		ReleaseMemoryLock();
	}

	private void SaveCollectiblesToMemoryAsyncWorkMainThread()
	{
		LogInternal("Saving collectibles..");

		// Save this chunk
		memoryState = SaveManagerMemoryState.Save;

		SaveCollectibleSet();

		// Marking the disk dirty makes the collectibles part of the next disk write that
		// MayWriteToDisk allows.
		isDiskDirty = true;

		memoryState = SaveManagerMemoryState.Ready;

		LogInternal("Saved collectibles.");
	}

	public AsyncResult<bool> LoadRestartDataAsync()
	{
		return SemaphoreAsyncResult<bool>.Run(() =>
		{
			LoadRestartWork();
			return true;
		});
	}

	/// <summary>
	/// Holds the memory lock on the worker while the main thread swaps the restart chunks in, so no
	/// save or disk write copies a half-replaced chunk.
	/// </summary>
	private void LoadRestartWork()
	{
		LogInternal("Loading restart async..");
		
		// Lock the memory.
		GetMemoryLock();
		ThreadManager.ExecuteInMainThreadHandle(SetRestartData).WaitOne();

		// Done loading restart data
		ReleaseMemoryLock();

		LogInternal("Loaded restart async.");
	}

	/// <summary>
	/// Only chunk data is replaced. No manager state changes until Load reads the restored global
	/// and scene chunks. A missing restart chunk leaves its target chunk as it was.
	/// </summary>
	private void SetRestartData()
	{
		LogInternal("Getting restart data..");
		memoryState = SaveManagerMemoryState.Load;

		SaveChunk globalChunk = GetSaveChunk(SaveChunkId.RestartGlobal);
		SaveChunk sceneChunk = GetSaveChunk(SaveChunkId.RestartScene);

		if (globalChunk != null)
		{
			GetCreateSaveChunk(SaveChunkId.Global).SetChunkData(globalChunk);
			LogInternal("GlobalChunk was reset.");
		}

		if (sceneChunk != null)
		{
			// The scene is cast straight to SaveChunkId here, but GetCreateSaveChunk keys the map
			// through an sbyte cast, so this reaches the same chunk as GetSceneSaveChunk.
			GetCreateSaveChunk((SaveChunkId)SceneManager.Scene).SetChunkData(sceneChunk);
			LogInternal((ZaldeLix.LogLevel)LogLevel.Warning, "SceneChunk was reset for {0}", SceneManager.Scene);
		}

		memoryState = SaveManagerMemoryState.Ready;

		LogInternal((ZaldeLix.LogLevel)LogLevel.Warning, "Restart data loaded.");
	}

    // Not yet async, but runs via semaphore with the initial LoadInit.
    public AsyncResult<bool> LoadAsync()
    {
        // Runs on a worker through SemaphoreAsyncResult and then blocks that worker until the main
        // thread finishes the load.
        return SemaphoreAsyncResult<bool>.Run(() =>
        {
            LoadAsyncWork();
            return true;
        });
    }

    /// <summary>
    /// The main thread runs Load while the worker holds the memory lock, so no save starts or disk
    /// write copies chunks mid-load.
    /// </summary>
    private void LoadAsyncWork()
    {
        LogInternal("Loading async..");

        // Lock the memory.
        GetMemoryLock();

        ThreadManager.ExecuteInMainThreadHandle(LoadWithoutPreload).WaitOne();

        // Done loading states (will still need to read initial data.)
        ReleaseMemoryLock();

        LogInternal("Loaded async.");
    }

    /// <summary>
    /// A parameterless wrapper so Load can be passed as an Action, with preload left false.
    /// </summary>
    private void LoadWithoutPreload()
    {
        Load();
    }

    /// <summary>
    /// The order matters: global state first, then player appearance and health, then the scene,
    /// which places the player and restores behaviours, and then collectibles.
    /// </summary>
    private void Load(bool preload = false)
    {
        LogInternal("Loading..");

        memoryState = SaveManagerMemoryState.Load;

        // Any save queued before the load is dropped along with its callback, so it cannot write
        // pre-load state over the loaded state.
        saveRequest = null;

        // Load Global ChunkData
        LoadGlobal();

        // Load player states here. (Player position, player inventory, player health, player appearance etc..)
        LoadPlayerGlobal();

        // Load SceneChunk if it exists.
        LoadScene(preload);

        // Load collectibles.
        LoadCollectibles();

        // Update lastMemorySaveTime to have a timestamp of the load, otherwise it won't save frequently enough.
        latestMemorySaveTime = Time.realtimeSinceStartup;
        // Resetting the save timestamps makes MaySaveToMemory skip non-forced saves for
        // MINIMUM_SAVE_DELAY seconds after a load unless the scene changes.
        latestMemorySaveFrame = Time.frameCount;
        
        //Check GC.
        ThreadManager.ExecuteInMainThread(GarbageCollect);

        memoryState = SaveManagerMemoryState.Ready;

        LogInternal((ZaldeLix.LogLevel)LogLevel.Warning, "Loaded.");
    }

    public void GarbageCollect()
    {
        GC.Collect();
    }

    /// <summary>
    /// True when the chunk map has an entry for the current scene. UpdateMemoryWrite forces a save
    /// when it does not.
    /// </summary>
    private bool HasLevelData
    {
        get { return idToChunk.ContainsKey((int)(sbyte)SceneManager.Scene); }
    }

    /// <summary>
    /// Example: the last save was at 100 s in the same scene. At 105 s this is false, and at 111 s
    /// it passes 100 + 10. After a scene change it is true at once, provided memory is Ready and
    /// the player is not dying.
    /// </summary>
    private bool MaySaveToMemory
    {
        get { return MemoryState == SaveManagerMemoryState.Ready && !PlayerManager.InState(PlayerState.Dying) && (Time.realtimeSinceStartup > latestMemorySaveTime + MINIMUM_SAVE_DELAY || latestSavedScene != SceneManager.Scene); }
    }

    /// <summary>
    /// Example: dirty data, all phases ready, no forced flush, 31 frames since the last memory
    /// save, and 200 s since the last disk write. That passes 180, but in combat 200 is under 280,
    /// so it waits until past 280. Out of combat it writes at 181 s. A forced flush skips every
    /// delay.
    /// </summary>
    private bool MayWriteToDisk
    {
        get 
        {
            var sinceLastSave = Time.frameCount - latestMemorySaveFrame;
            var timeSinceLastWrite = Time.realtimeSinceStartup - latestDiskWriteTime;

            if (isDiskDirty) 
            { 
                if (IsReady && willForceFlushToDisk)
                    return true; //Save before loading scene.

                // Are we ready for writing to disk?
                if (IsReady && timeSinceLastWrite > MINIMUM_DISK_WRITE_DELAY && sinceLastSave > MINIMUM_DISK_WRITE_FROM_SAVE_FRAME_DELAY && ( isCollectibleDirty || timeSinceLastWrite > RECOMMENDED_DISK_WRITE_DELAY )) //Save to disk is right after save to memory
                    return isCollectibleDirty || !CombatManager.InCombat || timeSinceLastWrite > MINIMUM_COMBAT_DISK_WRITE_DELAY;
            }
            
            return false; 
        }
    }

	/**** UPDATE ****/

	private void LateUpdate()
	{
		// Handle memory saves
		UpdateMemoryWrite();
		// Handle disk writes
		UpdateDiskWrite();
	}

	// These two methods can be optimized, e.g. by making this update called based on an event (e.g. OnMemoryWrite and OnDiskWrite)
	// However, it is better to keep things simple.
	private void UpdateMemoryWrite()
	{
		// The request is cleared as soon as its worker starts, and isHandlingSaveRequest blocks
		// new ones until that worker ends.
		if (IsReady && IsGameInitializedAndRunning && !isHandlingSaveRequest)
		{
			if(saveRequest != null)
			{
				isHandlingSaveRequest = true;
				SaveToMemoryAsync(saveRequest.Value);
				saveRequest = null;
			}
			else
			{
				// With no chunk for the current scene or a dirty restart cache, a forced save is
				// queued. It is consumed on a later LateUpdate, so entering a new scene saves it
				// even without a request.
				if (!HasLevelData || IsRestartCacheDirty)
					Save(true);
			}
		}
	}

	/// <summary>
	/// Only one disk write is started per call, because WriteToDiskAsync clears isDiskDirty before
	/// MayWriteToDisk is checked again.
	/// </summary>
	private void UpdateDiskWrite()
	{
		if (MayWriteToDisk)
		{
			// Reset this flag before starting write action.
			willForceFlushToDisk = false;
			onDiskWrite.Invoke(WriteState.IsWriting);
			writeDiscAsyncResult = WriteToDiskAsync();
		}

		// Completion is polled every frame, so WriteComplete arrives on the main thread one or
		// more frames after the worker ends.
		if (writeDiscAsyncResult != null && writeDiscAsyncResult.IsCompleted)
		{
			writeDiscAsyncResult = null;
			onDiskWrite.Invoke(WriteState.WriteComplete);
		}
	}

	/// <summary>
	/// The scene value is narrowed to sbyte so scene chunks share the key space of SaveChunkId.
	/// </summary>
	private SaveChunk GetCreateSceneSaveChunk()
	{
		int sceneId = (int)SceneManager.Scene;
		return GetCreateSaveChunk((SaveChunkId)(sbyte)sceneId);
	}

	private SaveChunk GetSceneSaveChunk()
	{
		SceneIdentifier scene = SceneManager.Scene;
		return GetSaveChunk((SaveChunkId)(sbyte)scene);
	}

	/// <summary>
	/// The chunk's position is reset on every call, for new and existing chunks alike, so callers
	/// always write or read from its start.
	/// </summary>
	private SaveChunk GetCreateSaveChunk(SaveChunkId identifier)
	{
		SaveChunk chunk = GetSaveChunk(identifier);
		if (chunk == null)
		{
			// New chunks are stamped with the current upgrade version, so chunks made this session
			// are not upgraded on the next load.
			chunk = new SaveChunk(identifier, SaveUpgrader.CURRENT_VERSION);
			idToChunk.Add((int)(sbyte)identifier, chunk);
		}
		chunk.ResetPosition();
		return chunk;
	}

	/// <summary>
	/// Asking for the binary chunk of an unknown id also creates an empty save chunk for that id,
	/// and the binary chunk is built from it.
	/// </summary>
	private BinaryDataSaveChunk GetCreateBinarySaveChunk(SaveChunkId identifier)
	{
		BinaryDataSaveChunk chunk = GetBinarySaveChunk(identifier);
		if (chunk == null)
		{
			SaveChunk saveChunk = GetCreateSaveChunk(identifier);
			chunk = BinaryDataSaveChunk.ReadBinaryChunkFromChunk(saveChunk);
			idToBinaryChunk.Add((int)(sbyte)identifier, chunk);
		}
		return chunk;
	}

	/// <summary>
	/// Returns null for an id that is not in the map. It is public, so outside code can see the
	/// live chunk objects.
	/// </summary>
	public SaveChunk GetSaveChunk(SaveChunkId identifier)
	{
		SaveChunk chunk;
		if (!idToChunk.TryGetValue((int)(sbyte)identifier, out chunk))
			return null;
		return chunk;
	}

	public BinaryDataSaveChunk GetBinarySaveChunk(SaveChunkId identifier)
	{
		BinaryDataSaveChunk chunk;
		if (!idToBinaryChunk.TryGetValue((int)(sbyte)identifier, out chunk))
			return null;
		return chunk;
	}

	/// <summary>
	/// The request is passed by value, so it is the copy taken when UpdateMemoryWrite consumed
	/// saveRequest, unaffected by later requests.
	/// </summary>
	private AsyncResult<bool> SaveToMemoryAsync(SaveRequest saveRequest)
	{
		return SemaphoreAsyncResult<bool>.Run(() =>
		{
			SaveToMemoryAsyncWork(saveRequest);
			isHandlingSaveRequest = false;
			return true;
		});
	}

	/// <summary>
	/// The memory lock is held only while the main thread gathers state during LateUpdate. The
	/// callback runs after release, on the main thread, so a callback that saves again cannot
	/// deadlock.
	/// </summary>
	private void SaveToMemoryAsyncWork(SaveRequest saveRequest)
	{
		LogInternal("Saving to memory..");

		// Lock the memory.
		GetMemoryLock();

		// WaitOne blocks this worker until the main thread has run the lambda, so the lock stays
		// held for exactly that work.
		ThreadManager.ExecuteInMainThreadLateUpdateHandle(() => { SaveToMemoryAsyncWorkMainThread(saveRequest.playerPosition, saveRequest.playerRotation, saveRequest.force); }).WaitOne();

		// Done saving states.
		ReleaseMemoryLock();

		ThreadManager.ExecuteInMainThreadHandle(saveRequest.InvokeCallback).WaitOne();
	}

	/// <summary>
	/// force bypasses MaySaveToMemory, so a forced save runs even inside MINIMUM_SAVE_DELAY or
	/// while memory is not Ready.
	/// </summary>
	private void SaveToMemoryAsyncWorkMainThread(Vector3 playerPosition, Quaternion playerRotation, bool force)
	{
		if (force || MaySaveToMemory)
		{
			onMemoryWrite.Invoke(WriteState.IsWriting);
			// Save states to memory.
			Save(playerPosition, playerRotation);
		}
		else
		{
			onMemoryWrite.Invoke(WriteState.WriteStopped);
			LogInternal("Chose not to save to memory.");
		}
	}

	// Save states to memory.
	private void Save(Vector3 playerPosition, Quaternion playerRotation)
	{
		// Captured before SaveScene creates the scene chunk. Checked afterwards, HasLevelData
		// would always be true.
		bool didNotHaveData = IsRestartCacheDirty || !HasLevelData;
		LogInternal("Saving..");

		memoryState = SaveManagerMemoryState.Save;

		SaveGlobal();

		// Save Level data. (chunk)
		SaveScene(playerPosition, playerRotation);

		// Save collectibles.
		SaveCollectibleSet();

		// Save timestamps and the saved scene feed MaySaveToMemory and the frame delay in
		// MayWriteToDisk.
		latestSavedScene = SceneManager.Scene;
		latestMemorySaveTime = Time.realtimeSinceStartup;
		latestMemorySaveFrame = Time.frameCount;

		// On the first save in a scene, or when the restart cache is dirty, the freshly saved
		// global and scene chunks become the restart point and are flushed to disk without delay.
		if(didNotHaveData)
        {
			SaveToRestartCache();
            willForceFlushToDisk = true;
		}

		IsRestartCacheDirty = false;

		// Every completed memory save leaves the disk dirty until a disk write starts.
		isDiskDirty = true;
		
		memoryState = SaveManagerMemoryState.Ready;

		LogInternal((ZaldeLix.LogLevel)LogLevel.Warning, "Saved.");
	}

	/// <summary>
	/// Runs after SaveGlobal and SaveScene, so the restart chunks copy the state just saved for the
	/// current scene.
	/// </summary>
	private void SaveToRestartCache()
	{
		SceneIdentifier scene = SceneManager.Scene;

		GetCreateSaveChunk(SaveChunkId.RestartGlobal).SetChunkData(GetSaveChunk(SaveChunkId.Global));
		GetCreateSaveChunk(SaveChunkId.RestartScene).SetChunkData(GetSceneSaveChunk());
        
		LogInternal((ZaldeLix.LogLevel)LogLevel.Warning, "Copied restart data for {0}", scene);
	}

	/// <summary>
	/// Each record is written at the stream's current position and registered with SetLimit as
	/// start and length. Writing 12 bytes from position 40 registers (id, 40, 12). A failing
	/// GetState is logged and the next record follows.
	/// </summary>
	private void SaveScene(Vector3 playerPosition, Quaternion playerRotation)
	{
		long position;
		SaveChunk chunk = GetCreateSceneSaveChunk();
		MemoryStream stream = chunk.GetWriteMemoryStream();
		IWriter writer = new MemoryStreamStateWriter(stream);
		
		// Only non-null behaviours that keep their identifier and are of Normal type are saved.
		// LoadScene uses the same test when reading.
		List<StateBehaviour> statefuls = IdentifiableManager.StateBehaviours;

		for (int i = 0; i < statefuls.Count; i++)
		{
			StateBehaviour behaviour = statefuls[i];
			if (behaviour != null && !behaviour.IgnoreIdentifier() && behaviour.StateBehaviourType == IIdentifiableStateType.Normal)
			{
				try
				{
					position = stream.Position;
					behaviour.GetState(writer);
					chunk.SetLimit(behaviour.Identifier, position, stream.Position - position);
				}
				catch (Exception e)
				{
					LogException(e, behaviour);
				}
			}
		}

		// Trigger manager.
		try
		{
			position = stream.Position;
			TriggerManager.Instance.GetState(writer);
			chunk.SetLimit(Identifier.SceneTriggerManager, position, stream.Position - position);
		}
		catch (Exception e)
		{
			LogException(e, TriggerManager.Instance);
		}

		// Player position.
		try
		{
			// The position is written before the rotation, the order LoadScene reads them back in.
			position = stream.Position;
			writer.Write(playerPosition);
			writer.Write(playerRotation);
			chunk.SetLimit(Identifier.ScenePlayerPosition, position, stream.Position - position);
		}
		catch (Exception e)
		{
			LogException(e, PlayerManager.Instance);
		}

		// Player State. (e.g. states active in-scene)
		try
		{
			position = stream.Position;
			PlayerManager.GetState(writer);
			chunk.SetLimit(Identifier.ScenePlayerManager, position, stream.Position - position);
		}
		catch (Exception e)
		{
			LogException(e, InventoryManager.Instance);
		}

		// Audio Manager.
		try
		{
			position = stream.Position;
			DeprecatedAudioManager.Instance.GetState(writer);
			chunk.SetLimit(Identifier.SceneAudioManager, position, stream.Position - position);
		}
		catch (Exception e)
		{
			LogException(e, DeprecatedAudioManager.Instance);
		}

		// Dialogue Manager.
		try
		{
			position = stream.Position;
			DialogueManager.Instance.GetState(writer);
			chunk.SetLimit(Identifier.SceneDialogueManager, position, stream.Position - position);
		}
		catch (Exception e)
		{
			LogException(e, DialogueManager.Instance);
		}
	}

	// Save global (persistent and shared outside of any single scene e.g. inventory)
	private void SaveGlobal()
	{
		// Records in the global chunk are found by id when loading, so their order in the stream
		// does not matter. LoadGlobal reads the manager records, and LoadPlayerGlobal reads
		// appearance and health once a player exists.
		long position;
		SaveChunk chunk = GetCreateSaveChunk(SaveChunkId.Global);
		MemoryStream stream = chunk.GetWriteMemoryStream();
		IWriter writer = new MemoryStreamStateWriter(stream);
		
		// Save Inventory. Protected by memoryLock.
		try
		{
			position = stream.Position;
			InventoryManager.Instance.GetState(writer);
			chunk.SetLimit(Identifier.GlobalInventory, position, stream.Position - position);
		}
		catch (Exception e)
		{
			LogException(e, InventoryManager.Instance);
		}

		// Save Achievement Manager. Protected by memoryLock.
		try
		{
			position = stream.Position;
			AchievementManager.Instance.GetState(writer);
			chunk.SetLimit(Identifier.GlobalAchievements, position, stream.Position - position);
		}
		catch (Exception e)
		{
			LogException(e, AchievementManager.Instance);
		}

		// Save Variable Manager. Protected by memoryLock.
		try
		{
			position = stream.Position;
			VariableManager.GetState(writer);
			chunk.SetLimit(Identifier.GlobalVariableManager, position, stream.Position - position);
		}
		catch (Exception e)
		{
			LogException(e, VariableManager.Instance);
		}

		// Save Scene Manager. Protected by memoryLock.
		try
		{
			position = stream.Position;
			SceneManager.GetState(writer);
			chunk.SetLimit(Identifier.GlobalSceneManager, position, stream.Position - position);
		}
		catch (Exception e)
		{
			LogException(e, SceneManager.Instance);
		}

		// Save Objective Manager. Protected by memoryLock.
		try
		{
			position = stream.Position;
			ObjectiveManager.Instance.GetState(writer);
			chunk.SetLimit(Identifier.GlobalObjectives, position, stream.Position - position);
		}
		catch (Exception e)
		{
			LogException(e, ObjectiveManager.Instance);
		}

		// Save player appearance. Protected by memoryLock.
		try
		{
			position = stream.Position;
			PlayerManager.PlayerAppearance.GetState(writer);
			chunk.SetLimit(Identifier.GlobalPlayerAppearance, position, stream.Position - position);
		}
		catch (Exception e)
		{
			LogException(e, PlayerManager.PlayerAppearance);
		}

		// Save player health. Protected by memoryLock.
		try
		{
			position = stream.Position;
			PlayerManager.Health.GetState(writer);
			chunk.SetLimit(Identifier.GlobalHealth, position, stream.Position - position);
		}
		catch (Exception e)
		{
			LogException(e, PlayerManager.Health);
		}

	}

	/// <summary>
	/// Sums reported capacities, which can exceed the bytes written, including the disk buffer kept
	/// after a truncate. A null map or stream counts as zero.
	/// </summary>
	public int GetMemoryUse()
	{
		int size = 0;
		
		if (idToChunk != null)
		foreach (var chunk in idToChunk.Values) 
		{
			size += chunk.Capacity;
		}

		if (idToBinaryChunk != null)
			foreach (var chunk in idToBinaryChunk.Values) 
			{
				size += chunk.Capacity;
			}

		if(dataStream != null) 
		{
			size += dataStream.Capacity;
		}

		return size;
	}

	// Saves collectible ids.. This is kept separately from other saving functions, because CollectibleManager cannot keep track of its time on its own. Butn it can keep track of objects.
	private void SaveCollectibleSet()
	{
		// Collectibles have their own chunk so SaveCollectibles can rewrite them without touching
		// the global or scene chunks.
		long position;
		SaveChunk chunk = GetCreateSaveChunk(SaveChunkId.Collectibles);
		MemoryStream stream = chunk.GetWriteMemoryStream();
		IWriter writer = new MemoryStreamStateWriter(stream);

		// Save Collectible Manager. Protected by memoryLock.
		try
		{
			position = stream.Position;
			CollectibleManager.GetState(writer);
			chunk.SetLimit(Identifier.CollectiblesCollected, position, stream.Position - position);
		}
		catch (Exception e)
		{
			LogException(e, CollectibleManager.Instance);
		}
	}

	// Load statefuls persistent4
	private void LoadScene(bool preload = false)
	{
		// With no player nothing is loaded: not the scene chunk, the warmer, propagation, nor the
		// post-load event.
		if (!PlayerManager.PlayerExists) 
			return;

		SaveChunk chunk = GetSceneSaveChunk();
		if (chunk != null)
		{
			LogInternal((ZaldeLix.LogLevel)LogLevel.Warning, "Loading savechunk for scene {0}", (SceneIdentifier)chunk.Id);

			StateLimit limit;
			// The reader holds currentLimit, so each Read(limit) call sets the bounds it reads
			// within for the next record.
			ReferenceStateLimit currentLimit = new ReferenceStateLimit();
			Reader reader = new LimitedMemoryStreamReader(chunk.MemoryStream, currentLimit);
		
			// PreLoad event
			onPreLoad.Invoke();

			// Remove current player states
			PlayerManager.RemoveAllStates();

			// Ensure that the trigger manager exists before reading from the state file.
			TriggerManager.EnsureExistence();

			// Load Player position
			var behaviours = IdentifiableManager.StateBehaviours;
			// The player records come before the behaviours, so behaviours set their state with
			// the player already placed.
			if (PlayerManager.PlayerExists)
			{
				if (chunk.TryGetValue(Identifier.ScenePlayerPosition, out limit))
				{
					currentLimit.Read(limit);
					chunk.MemoryStream.Position = currentLimit.Index;
                    Vector3 playerPosition = reader.ReadVector3();
                    LogInternal("Loading Player Position {0}", playerPosition);
					// The collider is turned off for the teleport and then set back to its earlier
					// value, so a collider that was disabled stays disabled.
					bool collider = PlayerManager.Collider.enabled;
					PlayerManager.Collider.enabled = false;
					PlayerManager.Transform.position = playerPosition;
					PlayerManager.Transform.rotation = reader.ReadQuaternion();
					CompanionManager.Warp();
					PlayerManager.Collider.enabled = collider;
                    
					CameraManager.CameraController.Warp();

					// A record that starts at 40 with a length of 28 must leave the stream at 68.
					// Any other position means the reader read too little or too much.
					if (chunk.MemoryStream.Position != currentLimit.Index + currentLimit.Count)
					{
						this.Error("{0} did not read the entire state.", "Player Position");
					}
				}
				else
				{
					PlayerManager.Instance.Error("Id {0} ({1}) was not present in savechunk.", Identifier.ScenePlayerPosition, PlayerManager.Instance);
				}

				if (chunk.TryGetValue(Identifier.ScenePlayerManager, out limit))
				{
					currentLimit.Read(limit);
					chunk.MemoryStream.Position = currentLimit.Index;
					PlayerManager.SetState(reader);
					if (chunk.MemoryStream.Position != currentLimit.Index + currentLimit.Count)
					{
						this.Error("{0} did not read the entire state.", PlayerManager.Instance);
					}
				}
				else
				{
					PlayerManager.Instance.Error("Id {0} ({1}) was not present in savechunk.", Identifier.ScenePlayerManager, PlayerManager.Instance);
				}
			}

			// Load states.
			for (int i = 0; i < behaviours.Count; i++)
			{
				// A behaviour with no record in the chunk only gets a warning and keeps its
				// current state.
				StateBehaviour behaviour = behaviours[i];
				if (behaviour != null && !behaviour.IgnoreIdentifier() && behaviour.StateBehaviourType == IIdentifiableStateType.Normal)
				{
					if (chunk.TryGetValue(behaviour.Identifier, out limit))
					{
						currentLimit.Read(limit);
						chunk.MemoryStream.Position = currentLimit.Index;
						// Exceptions are caught per behaviour, so one bad record does not stop the
						// rest of the scene from loading.
						try { behaviour.SetState(reader); } catch (Exception e) { this.Error("Exception while loading id {0}: {1}", behaviour.Identifier, e); }
						if (chunk.MemoryStream.Position != currentLimit.Index + currentLimit.Count)
						{
							this.Error("{0} did not read the entire state.", behaviour);
						}
					}
					else
					{
						behaviour.Warning($"Id {behaviour.Identifier} ({behaviour.name}) was not present in savechunk.");
					}
				}
			}

			// Load Trigger Manager
			if (chunk.TryGetValue(Identifier.SceneTriggerManager, out limit))
			{
				currentLimit.Read(limit);
				chunk.MemoryStream.Position = currentLimit.Index;
				TriggerManager.Instance.SetState(reader);
				if (chunk.MemoryStream.Position != currentLimit.Index + currentLimit.Count)
				{
					this.Error("{0} did not read the entire state.", TriggerManager.Instance);
				}
			}

			// Load Audio Manager
			if (chunk.TryGetValue(Identifier.SceneAudioManager, out limit))
			{
				currentLimit.Read(limit);
				chunk.MemoryStream.Position = currentLimit.Index;
				DeprecatedAudioManager.Instance.SetState(reader);
				if (chunk.MemoryStream.Position != currentLimit.Index + currentLimit.Count)
				{
					this.Error("{0} did not read the entire state.", DeprecatedAudioManager.Instance);
				}
			}
			else
			{
				DeprecatedAudioManager.Instance.Error("Id {0} ({1}) was not present in savechunk.", Identifier.SceneAudioManager, DeprecatedAudioManager.Instance);
			}

			// Load Dialogue Manager
			if (chunk.TryGetValue(Identifier.SceneDialogueManager, out limit))
			{
				currentLimit.Read(limit);
				chunk.MemoryStream.Position = currentLimit.Index;
				DialogueManager.Instance.SetState(reader);
				if (chunk.MemoryStream.Position != currentLimit.Index + currentLimit.Count)
				{
					this.Error("{0} did not read the entire state.", DialogueManager.Instance);
				}
			}
			else
			{
				DialogueManager.Instance.Error("Id {0} ({1}) was not present in savechunk.", Identifier.SceneDialogueManager, DialogueManager.Instance);
			}
		}

		// Warmer runs whether or not the scene had a chunk.
		Warmer.WarmScene();
        
        // A preload restores state but leaves propagation and the post-load event to a later call.
        if (!preload)
        {
		    ActivatableManager.Instance.Propagate();
		    onPostLoad.Invoke();
        }
	}

	// Load global (persistent and shared outside of any single scene e.g. inventory)
	public void LoadGlobal()
	{
		// Public, so it can run on its own outside Load. With no global chunk, managers keep their
		// state but HasLoadedGlobal and the global load event are still set and raised.
		SaveChunk chunk = GetSaveChunk(SaveChunkId.Global);
		if (chunk == null)
		{
			HasLoadedGlobal = true;
            onGlobalLoad.Invoke();
			return;
		}
			
		StateLimit limit;
		ReferenceStateLimit currentLimit = new ReferenceStateLimit();
		IReader reader = new LimitedMemoryStreamReader(chunk.MemoryStream, currentLimit);

		// Load Inventory
		if (chunk.TryGetValue(Identifier.GlobalInventory, out limit))
		{
			currentLimit.Read(limit);
			chunk.MemoryStream.Position = currentLimit.Index;
			// Each SetState is wrapped, so one manager's failure is logged and the following
			// managers still load.
			try { InventoryManager.Instance.SetState(reader); } catch (Exception e) { this.Error("Exception while loading InventoryManager: {0}", e); }
			if (chunk.MemoryStream.Position != currentLimit.Index + currentLimit.Count)
			{
				this.Error("{0} did not read the entire state.", InventoryManager.Instance);
			}
		}
		else
		{
			InventoryManager.Instance.Error("Id {0} ({1}) was not present in savechunk.", Identifier.GlobalInventory, InventoryManager.Instance);
		}

		if (chunk.TryGetValue(Identifier.GlobalAchievements, out limit))
		{
			currentLimit.Read(limit);
			chunk.MemoryStream.Position = currentLimit.Index;
			try { AchievementManager.Instance.SetState(reader); } catch (Exception e) { this.Error("Exception while loading AchievementManager: {0}", e); }
			if (chunk.MemoryStream.Position != currentLimit.Index + currentLimit.Count)
			{
				this.Error("{0} did not read the entire state.", AchievementManager.Instance);
			}
		}
		else
		{
			AchievementManager.Instance.Error("Id {0} ({1}) was not present in savechunk.", Identifier.GlobalAchievements, AchievementManager.Instance);
		}

		// Load Variable Manager
		if (chunk.TryGetValue(Identifier.GlobalVariableManager, out limit))
		{
			currentLimit.Read(limit);
			chunk.MemoryStream.Position = currentLimit.Index;
			try { VariableManager.SetState(reader); } catch (Exception e) { this.Error("Exception while loading VariableManager: {0}", e); }
			if (chunk.MemoryStream.Position != currentLimit.Index + currentLimit.Count)
			{
				this.Error("{0} did not read the entire state.", VariableManager.Instance);
			}
		}
		else
		{
			VariableManager.Instance.Error("Id {0} ({1}) was not present in savechunk.", Identifier.GlobalVariableManager, VariableManager.Instance);
		}

		// Load Scene Manager
		if (chunk.TryGetValue(Identifier.GlobalSceneManager, out limit))
		{
			currentLimit.Read(limit);
			chunk.MemoryStream.Position = currentLimit.Index;
			try { SceneManager.SetState(reader); } catch (Exception e) { this.Error("Exception while loading SceneManager: {0}", e); }
			if (chunk.MemoryStream.Position != currentLimit.Index + currentLimit.Count)
			{
				this.Error("{0} did not read the entire state.", SceneManager.Instance);
			}
		}
		else
		{
			SceneManager.Instance.Error("Id {0} ({1}) was not present in savechunk.", Identifier.GlobalSceneManager, SceneManager.Instance);
		}

		// Load Objective Manager
		if (chunk.TryGetValue(Identifier.GlobalObjectives, out limit))
		{
			currentLimit.Read(limit);
			chunk.MemoryStream.Position = currentLimit.Index;
			try { ObjectiveManager.Instance.SetState(reader); } catch (Exception e) { this.Error("Exception while loading ObjectiveManager: {0}", e); }
			if (chunk.MemoryStream.Position != currentLimit.Index + currentLimit.Count)
			{
				this.Error("{0} did not read the entire state.", ObjectiveManager.Instance);
			}
		}
		else
		{
			ObjectiveManager.Instance.Error("Id {0} ({1}) was not present in savechunk.", Identifier.GlobalObjectives, ObjectiveManager.Instance);
		}

		HasLoadedGlobal = true;
        onGlobalLoad.Invoke();
	}

	// Load player varliables, such as inventory that persists.
	private void LoadPlayerGlobal()
	{
		// Kept apart from LoadGlobal because appearance and health belong to the player and can
		// only be set once one exists.
		if (!PlayerManager.PlayerExists) 
			return;

		SaveChunk chunk = GetSaveChunk(SaveChunkId.Global);
		if (chunk == null)
			return;

		StateLimit limit;
		ReferenceStateLimit currentLimit = new ReferenceStateLimit();
		IReader reader = new LimitedMemoryStreamReader(chunk.MemoryStream, currentLimit);

		// Load player appearance
		if (chunk.TryGetValue(Identifier.GlobalPlayerAppearance, out limit))
		{
			currentLimit.Read(limit);
			chunk.MemoryStream.Position = currentLimit.Index;
			PlayerManager.PlayerAppearance.SetState(reader);
			if (chunk.MemoryStream.Position != currentLimit.Index + currentLimit.Count)
			{
				this.Error("{0} did not read the entire state.", PlayerManager.Instance);
			}
		}
		else
		{
			PlayerManager.Instance.Error("Id {0} ({1}) was not present in savechunk.", Identifier.GlobalPlayerAppearance, PlayerManager.PlayerAppearance);
		}

		// Load player health
		if (chunk.TryGetValue(Identifier.GlobalHealth, out limit))
		{
			currentLimit.Read(limit);
			chunk.MemoryStream.Position = currentLimit.Index;
			PlayerManager.Health.SetState(reader);
			if (chunk.MemoryStream.Position != currentLimit.Index + currentLimit.Count)
			{
				this.Error("{0} did not read the entire state.", PlayerManager.Instance);
			}
		}
		else
		{
			PlayerManager.Instance.Error("Id {0} ({1}) was not present in savechunk.", Identifier.GlobalHealth, PlayerManager.Health);
		}
	}

	private void LoadCollectibles()
	{
		// With no collectibles chunk, CollectibleManager keeps its current state.
		SaveChunk chunk = GetSaveChunk(SaveChunkId.Collectibles);
		if (chunk == null)
			return;
		
		StateLimit limit;
		ReferenceStateLimit currentLimit = new ReferenceStateLimit();
		IReader reader = new LimitedMemoryStreamReader(chunk.MemoryStream, currentLimit);

		// Load collectible manager
		if (chunk.TryGetValue(Identifier.CollectiblesCollected, out limit))
		{
			currentLimit.Read(limit);
			chunk.MemoryStream.Position = currentLimit.Index;
			CollectibleManager.SetState(reader);
			if (chunk.MemoryStream.Position != currentLimit.Index + currentLimit.Count)
			{
				this.Error("{0} did not read the entire state.", CollectibleManager.Instance);
				return;
			}
		}
		else
		{
			DialogueManager.Instance.Error("Id {0} ({1}) was not present in savechunk.", Identifier.CollectiblesCollected, CollectibleManager.Instance);
		}
	}

    /**** UTILITY ****/
    [Conditional("LOGGING")]
    private void LogException(Exception exception, MonoBehaviour behaviour)
    {
        behaviour.Error("Encountered error {0} for object {1}", exception, behaviour.name);
    }

    /// <summary>
    /// Calls to these methods are compiled only where LOGGING is defined. The define at the top of
    /// this file keeps them here.
    /// </summary>
    [Conditional("LOGGING")]
    private void LogInternal(string format, params object[] args)
    {
        // Info-level shorthand for the method below.
        LogInternal((ZaldeLix.LogLevel)LogLevel.Info, format, args);
    }

    [Conditional("LOGGING")]
    private void LogInternal(ZaldeLix.LogLevel logLevel, string format, params object[] args)
    {
        // Off the main thread, the log is queued, and its timestamp is taken when the main thread
        // runs it. The format is built in two passes: "Wrote {0}" at 12.5 s becomes "[00012.50]
        // Wrote {0}", and the args then fill {0}.
        if (ThreadManager.IsMainThread)
            ZaldeLix.BedLog.Log(this, string.Format(string.Format("[{0:00000.00}] {1}", Time.realtimeSinceStartup, format), args), logLevel);
        else
            ThreadManager.ExecuteInMainThread(() => { ZaldeLix.BedLog.Log(this, string.Format(string.Format("[{0:00000.00}] {1}", Time.realtimeSinceStartup, format), args), logLevel); });
    }

    public override string ToString()
    {
        // A fixed name in place of the default, which would include the GameObject name.
        return "SaveManager";
    }

    // Converts an id such as -160, or 3 to a chunk name.
    private string ChunkIDToString(int chunk)
    {
        // Negative ids name SaveChunkId members and others name scenes, so an id of 3 prints the
        // name of scene 3.
        if (chunk < 0)
            return ((SaveChunkId)(sbyte)chunk).ToString();
        else
            return ((SceneIdentifier)(chunk)).ToString();
    }
}
