/*
 * Tracks the player's inventory in two lists: an internal list of item types tagged with the world
 * each was obtained in, and a public list of types usable in the current world. Adding an item
 * writes to both lists, while SetState and GetState read and write only the internal list;
 * HandlePostLoad rebuilds the public list from it after a save loads. A static prefab table, keyed
 * by upper-cased object name, is filled by InitializeAssets and read by GetInventoryItemPrefab.
 * Initialize must run before any list operation, since both lists start null.
 */
using UnityEngine;
using System.Collections.Generic;
using ZaldeLix.Assets;
using ZaldeLix.State;
using ZaldeLix.Utility;
using System;
using System.Threading.Tasks;
using ZaldeLix.LegacyManagers;

public sealed class InventoryManager : MonoBehaviour, IStateClearable
{
	/// <summary>
	/// Equality compares both fields, so the same item type from two different worlds counts as two
	/// distinct entries.
	/// </summary>
	public struct InventoryItemWrapper : IEquatable<InventoryItemWrapper>
	{
		public InventoryItemType type;
		public World originWorld;

		public InventoryItemWrapper(InventoryItemType type, World originWorld)
		{
			this.type = type;
			this.originWorld = originWorld;
		}

		/// <summary>
		/// A cheat is stored by casting its ID to an item type.
		/// </summary>
		public InventoryItemWrapper(DeveloperCheats.CheatInfo type, World originWorld)
		{
			this.type = (InventoryItemType)type.ID;
			this.originWorld = originWorld;
		}

		public bool Equals(InventoryItemWrapper other)
		{
			return type == other.type && originWorld == other.originWorld;
		}
	}

	/// <summary>
	/// Types listed here pass CanUseInCurrentWorld whatever their origin world.
	/// </summary>
	public List<InventoryItemType> globalItems = new List<InventoryItemType>();
	private SafeAction inventoryItemAdded = new SafeAction();
	public BundleMapping[] inventoryPrefabsBundle;
	const string ITEM_NAME_FORMAT = "ITEM_{0}";
	[InitializeAssets]
	public static async ValueTask InitializeAssets()
	{
		if (inventoryItemPrefabs != null)
			return;
		InventoryManager mgr = await ManagerManager.CreateManager<InventoryManager>("", false);
		inventoryItemPrefabs = new Dictionary<string, InventoryItem>();
		{
			foreach (BundleMapping bundle in mgr.inventoryPrefabsBundle)
			{
				foreach (GameObject prefab in await bundle.LoadAllAssets<GameObject>())
				{
					if (prefab == null)
						continue;
					InventoryItem inventoryItem = prefab.GetComponent<InventoryItem>();
					if (inventoryItem != null)
						inventoryItemPrefabs[inventoryItem.gameObject.name.ToUpperInvariant()] = inventoryItem;
				}
			}
		}
	}
	public event Action InventoryItemAdded
	{
		add
		{
			inventoryItemAdded.Subscribe(value);
		}
		remove
		{
			inventoryItemAdded.Unsubscribe(value);
		}
	}

	private static InventoryManager instance;
	/// <summary>
	/// Set while an async creation is pending, so overlapping EnsureExistence calls return instead
	/// of creating a second manager.
	/// </summary>
	private static bool isCreating;
	public static InventoryManager Instance
	{
		get
		{
			EnsureExistence();
			return instance;
		}
	}
	/// <summary>
	/// Callers cannot await this async void method, so Instance can return null while the awaited
	/// creation is still pending.
	/// </summary>
	public static async void EnsureExistence()
	{
		if (instance != null || isCreating)
			return;
		InventoryManager manager = FindObjectOfType<InventoryManager>();
		if (manager == null)
		{
			isCreating = true;
			try
			{
				manager = await ManagerManager.CreateManager<InventoryManager>();
			}
			finally
			{
				isCreating = false;
			}
			manager.name = "InventoryManager";
		}
		instance = manager;
		manager.Initialize();
	}

	/// <summary>
	/// The first manager to start claims the instance. A later duplicate removes only its own
	/// component and does not subscribe to post-load.
	/// </summary>
	void Start()
	{
		if (instance == null)
		{
			instance = this;
			Initialize();
		}
		else if (instance != this)
		{
			this.Warning("Multiple Inventory Managers in scene.");
			Destroy(this);
			return;
		}
		SaveManager.OnPostLoad += HandlePostLoad;
	}

	void Initialize()
	{
		transform.parent = ManagerRoot.SceneRoot;
		// Replaces both lists with empty ones, discarding anything held before.
		internalInventoryItems = new List<InventoryItemWrapper>();
		publicInventoryItems = new List<InventoryItemType>();
	}

	void HandlePostLoad()
	{
		ResetPublicInventory();
	}

	void ResetPublicInventory()
	{
		publicInventoryItems.Clear();
		// The public list keeps the internal list's order.
		foreach (InventoryItemWrapper wrapper in internalInventoryItems)
		{
			if (CanUseInCurrentWorld(wrapper))
				publicInventoryItems.Add(wrapper.type);
		}
	}

	bool CanUseInCurrentWorld(InventoryItemWrapper wrapper)
	{
		World currentWorld = SceneManager.World;
		World originWorld = wrapper.originWorld;
		// A None origin makes an item usable everywhere, as does any type listed in
		// globalItems.
		return originWorld == World.None || originWorld == currentWorld || ListExtensions.AOTContains(globalItems, wrapper.type);
	}

	// List public for faster iteration
	public List<InventoryItemType> Items { get { return publicInventoryItems; } }

	List<InventoryItemWrapper> internalInventoryItems = null;
	List<InventoryItemType> publicInventoryItems = null;

	public void AddInventoryItem(InventoryItemType item, bool silent = false)
	{
		InventoryItemWrapper wrapper = new InventoryItemWrapper(item, SceneManager.World);
		AddInventoryItem(wrapper, silent: silent);
		return;
	}

	/// <summary>
	/// The new type goes into the middle of the public list and becomes the active item. With 5
	/// items, 5 / 2 = 2, so it lands at index 2; with an empty list it lands at index 0.
	/// </summary>
	public void AddInventoryItem(InventoryItemWrapper item, bool silent = false)
	{
		int halfwayIndex = publicInventoryItems.Count / 2;
		internalInventoryItems.Add(item);
		publicInventoryItems.Insert(halfwayIndex, item.type);
		PlayerManager.Inventory.ActiveItemIndex = halfwayIndex;
		if (!silent)
			inventoryItemAdded.Invoke();
	}

	/// <summary>
	/// Returns the first internal entry of this type that is usable in the current world, or null
	/// if there is none.
	/// </summary>
	public InventoryItemWrapper? TryGetInventoryItemInWorld(InventoryItemType itemType)
	{
		foreach (InventoryItemWrapper wrapper in internalInventoryItems)
		{
			if (CanUseInCurrentWorld(wrapper) && wrapper.type == itemType)
			{
				return wrapper;
			}
		}
		return null;
	}

	/// <summary>
	/// Only an item usable in the current world can be removed this way.
	/// </summary>
	public bool RemoveInventoryItem(InventoryItemType item)
	{
		InventoryItemWrapper? wrapper = TryGetInventoryItemInWorld(item);
		if(wrapper.HasValue)
		{
			RemoveInventoryItem(wrapper.Value);
			return true;
		}
		return false;
	}

	public bool RemoveInventoryItem(InventoryItemWrapper wrapper)
	{
		// Each list drops only its first match: the public list by type, the internal list by type
		// and world. The method returns true even when neither list held the item.
		publicInventoryItems.Remove(wrapper.type);
		internalInventoryItems.Remove(wrapper);
		return true;
	}



	public bool ContainsInventoryItem(InventoryItemType item)
	{
		// Checks only the public list, so items usable only in other worlds count as absent.
		return ListExtensions.AOTContains(publicInventoryItems, item);
	}

	public void RemoveEntireInventory()
	{
		publicInventoryItems.Clear();
		internalInventoryItems.Clear();
	}

	public void LoadInventoryItemPrefabs()
	{
		List<InventoryItemType> itemsToPrecache = new List<InventoryItemType>();

		WorldItem[] worldItems = FindObjectsOfType<WorldItem>();
		if (worldItems != null)
		{
			foreach (WorldItem item in worldItems)
			{
				itemsToPrecache.Add(item.itemType);
			}
		}
		
		foreach (InventoryItemType item in publicInventoryItems)
		{
			itemsToPrecache.Add(item);
		}
	}
	
	static Dictionary<string, InventoryItem> inventoryItemPrefabs;

	// use cache
	public InventoryItem GetInventoryItemPrefab(InventoryItemType item)
	{
		string itemName = GetItemName(item);

		InventoryItem prefab;

		// first, try to find item with World suffix
		if(!inventoryItemPrefabs.TryGetValue(GetItemWithWorldSuffix(item), out prefab))
			// fall back to item with no suffix (WorldItem in another region)
			inventoryItemPrefabs.TryGetValue(itemName, out prefab);
		
		if (null != prefab)
			return prefab;

		return null;
	}
	
	static string GetItemName(InventoryItemType item)
	{
		// All cheat items share the single prefab name ITEM_CHEAT.
		if (DeveloperCheats.IsCheatItem(item))
			return string.Format(ITEM_NAME_FORMAT, "CHEAT");
		return string.Format(ITEM_NAME_FORMAT, item);
	}
	static string GetItemWithWorldSuffix(InventoryItemType item)
	{
		string itemName = GetItemName(item);
		string world = SceneManager.World.ToString().ToUpperInvariant();
		return string.Format("{0}_{1}", itemName, world);
	}

	/// <summary>
	/// Reads a count followed by an (item type, origin world) pair of Int32 values per item,
	/// matching GetState. Cheat items are dropped while cheats are inactive. The public list is
	/// left as it is here.
	/// </summary>
	public void SetState(IReader reader)
	{
		internalInventoryItems.Clear();
		int inventoryCount = reader.ReadInt32();
		for (int i = 0; i < inventoryCount; i++)
		{
			var itemType = (InventoryItemType)reader.ReadInt32();
			var itemOrigin = (World)reader.ReadInt32();

			if (DeveloperCheats.IsCheatItem(itemType) && !SaveManager.Configuration.CheatItemsActive.Value)
				continue;

			var wrapper = new InventoryItemWrapper(itemType, itemOrigin);
			internalInventoryItems.Add(wrapper);
		}
	}
	
	/// <summary>
	/// Writes the count first so SetState knows how many pairs follow.
	/// </summary>
	public void GetState(IWriter writer)
	{
		writer.Write(internalInventoryItems.Count);
		for (int i = 0; i < internalInventoryItems.Count; i++)
		{
			var wrapper = internalInventoryItems[i];
			writer.Write((int)wrapper.type);
			writer.Write((int)wrapper.originWorld);
		}
	}

	public void ClearState()
	{
		RemoveEntireInventory();
	}
}
