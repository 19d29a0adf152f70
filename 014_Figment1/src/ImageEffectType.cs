/// <summary>
/// Image effects by slot; CameraManager keeps one slot per value, so values run 0..n-1.
/// </summary>
public enum ImageEffectType
{
    Undefined,
    InventoryGreyscale,
    Vignette,
}
