namespace ValdeRix
{
    /// <summary>
    /// What the Exhibitor is showing now: a message on screen, a sound, or both.
    /// </summary>
    public enum ExhibitionType
    {
        None,
        CommonExhibition,
        SoundExhibition,
        SoundAndCommonExhibition
    }
}
