namespace Canon
{
    /// <summary>
    /// Something on the terrain the camera can follow: a fort, a crate or a missile.
    /// </summary>
    interface PlayingObject
    {
        float X { get; }
        float Y { get; }
        int Width { get; }
        int Height { get; }
    }
}
