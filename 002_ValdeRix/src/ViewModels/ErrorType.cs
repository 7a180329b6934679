namespace ValdeRix.ViewModels
{
    /// <summary>
    /// The exercise whose recorded errors are meant: idiom tests and the sentence-completion tests
    /// keep theirs in ET, crosswords in EC.
    /// </summary>
    public enum ErrorType
    {
        IdiomTests,
        Crosswords,
        CompleteTheSentences
    }
}
