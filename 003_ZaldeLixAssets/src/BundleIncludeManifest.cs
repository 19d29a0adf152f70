/*
 * Decides which asset bundles belong in a build. It checks a mapping against a set built when the
 * asset is enabled, or checks a file path against the include and exclude lists.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace ZaldeLix.Assets
{
    [CreateAssetMenu(menuName = "ZaldeLix/Bundle Include Manifest")]
    public class BundleIncludeManifest : ScriptableObject
    {
        [field: SerializeField]
        public List<BundleMapping> IncludedInBuild { get; private set; }

        [field: SerializeField]
        public List<BundleMapping> ExcludedInBuild { get; private set; }

        private HashSet<BundleMapping> includedInBuildSet;

        private void OnEnable()
        {
            includedInBuildSet = new(IncludedInBuild);
        }

        public bool Includes(BundleMapping bundleMapping) => includedInBuildSet.Contains(bundleMapping);

        public bool Includes(string assetBundlePath)
        {
            var info = new FileInfo(assetBundlePath);
            // A non-empty exclude list takes precedence, and the include list is then ignored:
            // every path is kept unless it matches an excluded mapping. Paths are compared as full
            // paths ignoring case, so relative paths resolve against the current directory. With
            // both lists empty, everything is included.
            if (ExcludedInBuild.Any())
            {
                foreach (var mapping in ExcludedInBuild)
                {
                    var otherInfo = new FileInfo(mapping.Path);
                    if (info.FullName.Equals(otherInfo.FullName, System.StringComparison.OrdinalIgnoreCase))
                        return false;
                }

                return true;
            }
            else if (IncludedInBuild.Any())
            {
                foreach (var mapping in IncludedInBuild)
                {
                    var otherInfo = new FileInfo(mapping.Path);
                    if (info.FullName.Equals(otherInfo.FullName, System.StringComparison.OrdinalIgnoreCase))
                        return true;
                }

                return false;
            }

            return true;
        }
    }
}
