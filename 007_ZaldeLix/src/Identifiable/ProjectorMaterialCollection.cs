using ZaldeLix.Rendering;
using UnityEngine;

namespace ZaldeLix.Identifiable
{
    /// <summary>
    /// Material collection for a Projector, which has a single material, so only index 0 is valid.
    /// </summary>
    public class ProjectorMaterialCollection : MaterialCollection
    {
        private Projector projector;
        /// <summary>
        /// One slot matches the projector's single material.
        /// </summary>
        protected override int AllocationCount { get { return 1; } }

        public ProjectorMaterialCollection(Projector projector)
        {
            this.projector = projector;
        }

        /// <summary>
        /// Any index other than 0 yields null.
        /// </summary>
        protected override Rendering.MaterialWrapper CreateMaterialWrapper(int index)
        {
            if (index == 0)
            {
                return new Rendering.MaterialWrapper(projector.material);
            }
            return null;
        }

        /// <summary>
        /// Gets the name of the controlled material at the given index
        /// </summary>
        /// <param name="index">The index of the controled material to get</param>
        /// <returns>Null if the index is invalid, otherwise the name of the controlled material</returns>
        public override string GetName(int index)
        {
            // Null for a missing material as well as for an index other than 0.
            if (index == 0 && projector.material != null)
            {
                return projector.material.name;
            }
            return null;
        }
    }
}
