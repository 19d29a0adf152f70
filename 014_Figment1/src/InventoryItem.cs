/*
 * Unity component holding an inventory item's type, localized name fields and optional sprite.
 */
using UnityEngine;
using Figment;

#nullable enable

public sealed class InventoryItem : MonoBehaviour
{
	public InventoryItemType itemType;

	[LocalizationMigration("inventoryName")]
	public Localization? LOCALIZATION_inventoryName;

	[HideInInspector]
	public LocalizationID inventoryName;

	public Sprite? sprite;
}
