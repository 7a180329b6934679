namespace ValdeRix.ViewModels
{
    /// <summary>
    /// The stock lists that must be read again from the database.
    /// </summary>
    [System.Flags]
    public enum UpdateStockLists
    {
        None = 0,
        TextResources = 1,
        ImageResources = 2,
        SoundResources = 4,
        CompositeResources = 8,
        Categories = 16,
        DicLanguages = 32,
        IdiomLanguages = 64,
        Subjects = 128
    }
}
