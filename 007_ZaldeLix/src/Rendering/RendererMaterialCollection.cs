/*
 * Exposes a renderer's materials as a MaterialCollection, with one slot per entry in the
 * renderer's sharedMaterials array.
 */
using System;
using ZaldeLix.Rendering;
using UnityEngine;

using Object = UnityEngine.Object;
using Debug = UnityEngine.Debug;

namespace ZaldeLix.Rendering {
	public class RendererMaterialCollection : MaterialCollection {
		#region Variables
		private Renderer renderer;
		#endregion

		#region Initialization
		protected override int AllocationCount { get { return renderer.sharedMaterials.Length; } }
		public RendererMaterialCollection(Renderer renderer) {
			this.renderer = renderer;
		}
		#endregion

		protected override MaterialWrapper CreateMaterialWrapper(int index) {
			// Reading renderer.material or renderer.materials makes Unity give the renderer its
			// own material instances, so these wrappers edit per-renderer copies rather than the
			// shared assets.
			return index == 0 ? new MaterialWrapper(renderer.material) : new MaterialWrapper(renderer.materials[index]);
		}

		#region Initialization
		public override string GetName(int index) {
			// Names come from sharedMaterials, which does not create instances. A null renderer,
			// an out-of-range index or an empty slot gives null.
			if (renderer != null && index >= 0 && index < renderer.sharedMaterials.Length) {
				Material mat = renderer.sharedMaterials[index];
				if (mat != null) {
					return mat.name;
				}
			}
			return null;
		}
		#endregion
	}
}
