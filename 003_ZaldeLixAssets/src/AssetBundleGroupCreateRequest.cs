/*
 * Starts loading every given bundle mapping when constructed, then reports completion and progress
 * by polling each mapping's IsLoaded flag, so the request finishes when the mappings themselves
 * do. The WaitOne overloads all return true at once without blocking, so a caller that needs the
 * bundles has to poll IsCompleted or Progress.
 */
using ZaldeLix.Async;
using System;
using UnityEngine;

namespace ZaldeLix.Assets
{
    public class AssetBundleGroupCreateRequest : AsyncResult
    {
        BundleMapping[] result;

        public override bool IsCompleted
        {
            get
            {
                // A null or empty array counts as finished, as does one where every mapping
                // reports IsLoaded.
                if (result != null)
                    foreach (var b in result)
                        if (!b.IsLoaded)
                            return false;
                return true;
            }
        }
        public float Progress
        {
            get
            {
                if (result != null)
                {
                    var incomplete = 0;
                    foreach (var b in result)
                        if (!b.IsLoaded)
                            incomplete++;
                    // The fraction loaded, so with 1 of 4 loaded it returns 0.25.
                    return 1f - (float)incomplete / result.Length;
                }
                return 1;
            }
        }

        /// <summary>
        /// LoadAll is called on each mapping right away, so loading begins as soon as the request
        /// exists.
        /// </summary>
        public AssetBundleGroupCreateRequest(params BundleMapping[] result)
        {
            this.result = result;

            foreach (var bundleMapping in result)
                bundleMapping.LoadAll();
        }

        public override bool WaitOne() => true;

        public override bool WaitOne(int timeout) => true;

        public override bool WaitOne(int millisecondsTimeout, bool exitContext) => true;

        public override bool WaitOne(TimeSpan timeout) => true;

        public override bool WaitOne(TimeSpan timeout, bool exitContext) => true;
    }
}
