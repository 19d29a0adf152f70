/*
 * Anything that can enumerate the IReference entries it holds.
 */
using System.Collections.Generic;

namespace ZaldeLix.Reference
{
    public interface IReferenceContainer
    {
        IEnumerable<IReference> References { get; }
    }
}
