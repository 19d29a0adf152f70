/*
 * Serializable init payload holding a list of game strings plus internal assets.
 */
using System.Collections.Generic;
using UnityEngine.Scripting;

namespace Brivono.Launcher
{
    [System.Serializable, Preserve]
    struct InitData
    {
        public List<string> games;
        public InternalAssets assets;
    }
}
