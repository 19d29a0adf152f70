/*
 * Spawns the main menu background for the world of the queued entry point. It uses the first
 * matching entry in the background list, or the fallback reference when nothing is queued or
 * nothing matches.
 */
using ZaldeLix.Assets;
using System.Collections.Generic;
using UnityEngine;

public class MainMenuBackgroundController : MonoBehaviour {
    public Transform backgroundHolder;
    public bool useWorldBackgrounds;

    public List<WorldBackground> backgrounds = new List<WorldBackground>();

    public BundleReference fallback;

    public async System.Threading.Tasks.ValueTask SetBackground() {
        // With world backgrounds off, nothing is spawned, not even the fallback.
        if (!useWorldBackgrounds) return;

        if (SceneManager.QueuedEntryPoint.HasValue) {
            var world = SceneManager.GetWorld(SceneManager.QueuedEntryPoint.Value);

            foreach (WorldBackground background in backgrounds) {
                if (world == background.world) {
                    await SetBackground(background.reference);
                    return;
                }
            }
        }

        await SetBackground(fallback);
    }

    private async System.Threading.Tasks.ValueTask SetBackground(BundleReference reference) {
        var prefab = await reference.LoadMainAsset<GameObject>();
        // Each call adds a new instance under the holder and does not remove earlier ones.
        Instantiate(prefab, backgroundHolder, true).SetActive(true);
    }

    [System.Serializable]
    public struct WorldBackground {
        public World world;
        public BundleReference reference;
    }
}
