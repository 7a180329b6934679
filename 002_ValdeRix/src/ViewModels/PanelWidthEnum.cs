namespace ValdeRix.ViewModels
{
    /// <summary>
    /// Width in pixels of the rapid reader panel.
    /// </summary>
    public enum PanelWidthEnum
    {
        Trezentos = 300,
        Quatrocentos = 400,
        Quinhentos = 500,
        Seiscentos = 600
    }
}
