namespace ValdeRix.ViewModels
{
    /// <summary>
    /// Words shown at a time by the rapid reader; the value is the count.
    /// </summary>
    public enum WordsPerChunkEnum
    {
        Um = 1,
        Dois = 2,
        Tres = 3,
        Quatro = 4,
        Cinco = 5
    }
}
