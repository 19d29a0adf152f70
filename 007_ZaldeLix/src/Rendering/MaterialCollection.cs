using System;
using ZaldeLix.State;

using Object = UnityEngine.Object;
using Debug = UnityEngine.Debug;
using UnityEngine;

namespace ZaldeLix.Rendering {

    /// <summary>
    /// Lazily built wrappers per material slot, with state saved as (index byte, wrapper state)
    /// pairs ended by a 255 byte.
    /// </summary>
    public abstract class MaterialCollection : IMaterialCollection, IState
	{
		protected MaterialWrapper[] materials;

		#region Initialization
		public bool Initialized { get { return materials != null; } }
		protected abstract int AllocationCount { get; }

		protected MaterialCollection() {
			materials = null;
		}
		#endregion

		protected abstract MaterialWrapper CreateMaterialWrapper(int index);

		#region Properties
		/// <summary>
		/// Gets the number of materials
		/// </summary>
		public int Count { get { return Materials.Length; } }
		public IMaterial this[int index] {
			get {
				// Wrappers are created on first access only, so slots that were never touched are
				// left out of saved state.
				if (Materials[index] == null) {
					Materials[index] = CreateMaterialWrapper(index);
				}
				return Materials[index];
			}
		}
		/// <summary>
		/// Gets the list of materials
		/// </summary>
		protected MaterialWrapper[] Materials {
			get {
				if (materials == null) {
					materials = new MaterialWrapper[AllocationCount];
				}
				return materials;
			}
		}
		#endregion

		#region Initialization
		public abstract string GetName(int index);
		#endregion
		public void SetDefaultState() {
			if (materials != null) {
				for (int i = 0; i < materials.Length; i++) {
					if (materials[i] != null) {
						materials[i].SetDefaultState();
					}
				}
			}
		}

		public void SetState(IReader reader) {
			// Return if there is nothing to load
			if (Count < 1) { return; }
			// Declare iterator variable
			int materialIndex = 0;
			int count = 0;
			// Loop through each material in the allocation
			while (materialIndex < Materials.Length) {
				// Read the index of the next wrapper with a saved state
				count = reader.ReadByte();
				// Reset every wrapper before that index to default
				for (; materialIndex < count && materialIndex < Materials.Length; materialIndex++) {
					if (materials[materialIndex] != null) {
						materials[materialIndex].SetDefaultState();
					}
				}
				// Load the state of the current wrapper
				if (materialIndex < Materials.Length) {
					this[materialIndex].SetState(reader);
					materialIndex += 1;
				}
			}
			// If the loop ended before the stop byte was read
			// then this will read the index again to skip past the stop byte
			if (count != 255) {
				count = reader.ReadByte();
				if (count != 255) {
					Debug.LogErrorFormat("Unexpected value for index.");
				}
			}
		}

		public void GetState(IWriter writer) {
			// Return if there is nothing to save
			if (Count < 1) { return; }
			// Write the state of each material wrapper
			for (int index = 0; index < materials.Length; index++) {
				if (materials[index] != null) {
					// Write the index to set the state for
					writer.WriteByte(index);
					// Write the state of the material
					materials[index].GetState(writer);
				}
			}
			// Write a stop byte to make sure the reader knows it is done loading
			writer.Write((byte)0xff);
		}
	}
}
