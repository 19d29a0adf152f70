namespace cs
{
    /// <summary>
    /// The edge of the camera frustum a parallax object re-enters from.
    /// </summary>
    public enum FrumstrumEdge
    {
        Top,
        Right,
        Bottom,
        Left,
    }
}
