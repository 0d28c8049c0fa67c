namespace Canon
{
    /// <summary>
    /// A short-lived effect in the game's list: handled and drawn each frame until Finished.
    /// </summary>
    interface GraphicalElement
    {
        void handle();
        void draw();
        bool Finished { get; }
    }
}
