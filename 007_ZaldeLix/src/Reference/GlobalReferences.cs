/*
 * Maps Unity assets to small negative sbyte ids and back, using four separate tables: general
 * objects, prefabs, materials and textures. An asset's id comes only from its position in its
 * table, so TryGetId and TryGet round-trip only while each array keeps the same order.
 */
using ZaldeLix.Utility;
using UnityEngine;

namespace ZaldeLix.Reference
{
	public class GlobalReferences : ScriptableObject
	{
		/// <summary>
		/// Each array is its own id space: -1 means the first entry of whichever array is searched,
		/// and inserting or reordering entries shifts the ids of every entry after it.
		/// </summary>
		public Object[] objects = new Object[0];
		public GameObject[] prefabs = new GameObject[0];
		public Material[] materials = new Material[0];
		public Texture[] textures = new Texture[0];

		/// <summary>
		/// A negative result from IndexOf is treated as not found; Unity's null check also turns
		/// away destroyed objects.
		/// </summary>
		public bool TryGetId(Object obj, out sbyte id)
		{
			id = 0;
			if (objects is null) return false;
			if (obj == null) return false;

			var index = objects.IndexOf(obj);

			if (index < 0) return false;

			id = IndexToId(index);

			return true;
		}

		/// <summary>
		/// C# picks this overload over the Object one when the argument's static type is
		/// GameObject, so only prefabs is searched.
		/// </summary>
		public bool TryGetId(GameObject gameObject, out sbyte id)
		{
			id = 0;
			if (prefabs is null) return false;
			if (gameObject == null) return false;

			var index = prefabs.IndexOf(gameObject);

			if (index < 0) return false;

			id = IndexToId(index);

			return true;
		}

		public bool TryGetId(Material material, out sbyte id)
		{
			id = 0;
			if (materials is null) return false;
			if (material == null) return false;

			var index = materials.IndexOf(material);

			if (index < 0) return false;

			id = IndexToId(index);

			return true;
		}

		public bool TryGetId(Texture texture, out sbyte id)
		{
			id = 0;
			if (textures is null) return false;
			if (texture == null) return false;

			var index = textures.IndexOf(texture);

			if (index < 0) return false;

			id = IndexToId(index);

			return true;
		}

		/// <summary>
		/// Only negative ids are accepted; zero or a positive id returns false with a null result.
		/// An id past the end of the array also returns false.
		/// </summary>
		public bool TryGet(sbyte id, out Object obj)
		{
			obj = null;
			if (objects is null) return false;
			if (id >= 0) return false;

			var index = IdToIndex(id);

			if (index < 0 || index >= objects.Length)
				return false;

			obj = objects[index];

			return true;
		}

		public bool TryGet(sbyte id, out GameObject gameObject)
		{
			gameObject = null;
			if (prefabs is null) return false;
			if (id >= 0) return false;

			var index = IdToIndex(id);

			if (index < 0 || index >= prefabs.Length)
				return false;

			gameObject = prefabs[index];

			return true;
		}

		public bool TryGet(sbyte id, out Material material)
		{
			material = null;
			if (materials is null) return false;
			if (id >= 0) return false;

			var index = IdToIndex(id);

			if (index < 0 || index >= materials.Length)
				return false;

			material = materials[index];

			return true;
		}

		public bool TryGet(sbyte id, out Texture texture)
		{
			texture = null;
			if (textures is null) return false;
			if (id >= 0) return false;

			var index = IdToIndex(id);

			if (index < 0 || index >= textures.Length)
				return false;

			texture = textures[index];

			return true;
		}


		/// <summary>
		/// Index 0 gives -1 and index 127 gives -128; index 128 would give -129, so an error is
		/// logged and 0 is returned.
		/// </summary>
		private static sbyte IndexToId(int index)
		{
			var id = -index - 1;

			if (id < sbyte.MinValue || id > sbyte.MaxValue)
			{
				Debug.LogErrorFormat("Index {0} is not within id range", id);
				return 0;
			}

			return (sbyte)id;
		}

		/// <summary>
		/// Inverse of IndexToId: -1 gives 0 and -128 gives 127.
		/// </summary>
		private static int IdToIndex(int id)
		{
			return -id - 1;
		}
	}
}
