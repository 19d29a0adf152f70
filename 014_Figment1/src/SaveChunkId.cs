/// <summary>
/// Backed by sbyte, so every id must lie in -128..127; the fixed ids are negative.
/// </summary>
public enum SaveChunkId : sbyte
{
    Global = -1,
    Collectibles = -2,
    RestartGlobal = -3,
    RestartScene = -4,
    // Scene chunks are keyed by the scene's SceneIdentifier (SaveManager.GetCreateSceneSaveChunk).
    SCENE_5 = 5,
    SCENE_15 = 15,
    W01_L05 = (sbyte)SceneIdentifier.W01_L05,
    Level1 = (sbyte)SceneIdentifier.W03_L01,
    Level2 = (sbyte)SceneIdentifier.W03_L02,
}
