/*
 * Creates manager components from asset bundles listed on a ScriptableObject that is loaded from
 * Resources, and falls back to a bare GameObject when no bundle supplies one. CreateManager builds
 * a lookup key from the type name and an optional variant. It first tries the bundle whose mapping
 * name equals that key, then searches every bundle for "key.prefab", and finally adds the
 * component to a new object. Failures in each bundle attempt are caught, so the next step runs.
 * Both the asset and the name-to-bundle dictionary are built lazily on first access and cached.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ZaldeLix;
using ZaldeLix.Assets;
using UnityEngine;

public class ManagerManager : ScriptableObject
{
	public const string AndroidVariantName = "android";

	public const string MobileVariantName = "mobile";

	public const string IOSVariantNAme = "ios";

	private static ManagerManager instance;

	[SerializeField]
	private BundleMapping[] managerAssetBundles;

	private Dictionary<string, BundleMapping> managerBundles;

	private static ManagerManager Instance
	{
		get
		{
			if (instance == null)
			{
				instance = Resources.Load<ManagerManager>("Managers/ManagerManager");
			}
			return instance;
		}
	}

	public static Dictionary<string, BundleMapping> ManagerAssetBundles
	{
		get
		{
			if (Instance.managerBundles == null)
			{
				// Lookups ignore case, and when two mappings share a name the later entry replaces
				// the earlier one.
				Instance.managerBundles = new Dictionary<string, BundleMapping>(StringComparer.OrdinalIgnoreCase);
				foreach (BundleMapping bundleMapping in Instance.managerAssetBundles)
				{
					Instance.managerBundles[bundleMapping.name] = bundleMapping;
				}
			}
			return Instance.managerBundles;
		}
	}

	public static async ValueTask<T> CreateManager<T>(string variant, bool instantiate) where T : MonoBehaviour
	{
		return await CreateManager<T>(typeof(T), variant, instantiate);
	}

	public static async ValueTask<T> CreateManager<T>(Type type, string variant, bool instantiate) where T : MonoBehaviour
	{
		// For example, type NavMeshManager with variant "mobile" gives "NavMeshManager+mobile",
		// and an empty variant gives just "NavMeshManager".
		string key = ((variant != "") ? (type.Name + "+" + variant) : type.Name);
		BundleMapping bundleMapping;
		if (ManagerAssetBundles.TryGetValue(key, out bundleMapping))
		{
			try
			{
				// The matching bundle is asked for a GameObject at the bare key, with no ".prefab"
				// suffix, and the component is read from it by runtime type.
				T component = (await bundleMapping.LoadAssetByPath<GameObject>(key)).GetComponent(type) as T;
				return (instantiate ? UnityEngine.Object.Instantiate(component) : component);
			}
			catch (Exception)
			{
			}
		}
		// The second pass tries every bundle, including the one already tried, with the ".prefab"
		// path.
		foreach (BundleMapping bundle in ManagerAssetBundles.Values)
		{
			try
			{
				T asset = await bundle.LoadAssetByPath<T>(key + ".prefab");
				if (asset != null)
				{
					BedLog.Log("Starting manager " + type.Name + " from AssetBundle " + bundle.Name);
					return (instantiate ? UnityEngine.Object.Instantiate(asset) : asset);
				}
			}
			catch (Exception)
			{
			}
		}
		BedLog.Log("Starting manager " + type.Name + " without an AssetBundle");
		// The instantiate flag has no effect here, because a new object is always created and
		// named after the type.
		GameObject gameObject = new GameObject(type.Name, type);
		return gameObject.GetComponent<T>();
	}

	public static async ValueTask<T> CreateManager<T>(string variant) where T : MonoBehaviour
	{
		return await CreateManager<T>(variant, instantiate: true);
	}

	public static async ValueTask<T> CreateManager<T>() where T : MonoBehaviour
	{
		return await CreateManager<T>("", instantiate: true);
	}
}
