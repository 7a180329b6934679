namespace ValdeRix.ViewModels
{
    /// <summary>
    /// Where on the screen a message is shown.
    /// </summary>
    public enum MessagePositions
    {
        Center,
        TopLeft,
        TopRight,
        BottomLeft,
        BottomRight
    }
}
