namespace ValdeRix.ViewModels
{
    /// <summary>
    /// The vocabulary a crossword is drawn from: a pair of languages, or a theme with its
    /// language.
    /// </summary>
    public enum CrowssWordType
    {
        Languages,
        Themas
    }
}
