/*
 * Base for data parsed from JSON text assets. Subclasses can override OnLoad and OnSave to react
 * to a path.
 */
using UnityEngine;

#nullable enable

[System.Serializable]
public abstract class JSONResource
{
	public TextAsset? AssetRef { get; set; }

	public virtual void OnLoad(string path)
	{
	}

	public virtual void OnSave(string path)
	{
	}

	public static T? LoadAsResource<T>(string resourcePath) where T : JSONResource
	{
		if (Resources.Load(resourcePath) is TextAsset textAsset)
		{
			T resource = JsonUtility.FromJson<T>(textAsset.text);
			resource.AssetRef = textAsset;
			resource.OnLoad(resourcePath);
			return resource;
		}
		// Null is returned when nothing loads at the path or the loaded asset is not a TextAsset.
		return null;
	}
}
