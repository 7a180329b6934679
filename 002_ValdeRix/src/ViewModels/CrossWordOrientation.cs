namespace ValdeRix.ViewModels
{
    /// <summary>
    /// The direction of a crossword word: across (HORIZONTAL) or down (VERTICAL).
    /// </summary>
    public enum CrossWordOrientation
    {
        HORIZONTAL,
        VERTICAL
    }
}
