/*
 * Exposes one public method that asks PersistenceManager to delete all saved data.
 */
using UnityEngine;
using UnityEngine.UI;
using ZaldeLix;
using ZaldeLix.Persistence;
using UnityEngine.Rendering;

public sealed class RemoveSaveData : MonoBehaviour
{
	public void DeleteAllSaveData()
	{
		PersistenceManager.DeleteAllSaveData();
	}
}
