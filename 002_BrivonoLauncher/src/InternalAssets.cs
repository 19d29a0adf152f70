/*
 * YAML-mapped description of the launcher assets: the path of the localization CSV and a map from
 * icon key to a server-relative icon path.
 */
using System;
using System.Collections.Generic;
using UnityEngine.Scripting;
using YamlDotNet.Serialization;

namespace Brivono.Launcher
{
    [Preserve]
    [Serializable]
    internal class InternalAssets
    {
        [YamlMember(typeof(string), Alias = "localizations-path")]
        public string localizationsPath;
        public Dictionary<string, string> icons;
    }
}
