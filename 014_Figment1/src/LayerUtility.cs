/*
 * Builds and tests layer masks, including a mask of the layers that physics lets a given layer
 * collide with.
 */
using UnityEngine;

/// <summary>
/// Utility related to layers and layer masks.
/// </summary>
public static class LayerUtility
{
	public const int LAYER_COUNT = 32;

	public static int LayerToMask (this int layer)
	{
		// Starts with all 32 bits set, and each ignored layer pair clears its bit.
		int searchMask = -1;
		for(int i = 0; i < LAYER_COUNT; i++)
		{
			if(Physics.GetIgnoreLayerCollision (layer, i))
			{
				searchMask &= ~(1 << i);
			}
		}
		return searchMask;
	}

	public static int CreateMask (params int[] layers)
	{
		int bitmask = 0;
		for (int i = 0; i < layers.Length; i++)
		{
			bitmask |= 1 << layers[i];
		}
		return bitmask;
	}

	public static bool Test (int layer, int mask)
	{
		return (((1 << layer) & mask) != 0);
	}
}
