namespace ValdeRix.ViewModels
{
    /// <summary>
    /// Kind of a stock resource; stored in the Type column of Resources.
    /// </summary>
    public enum ResourceType
    {
        Text,
        Sound,
        Image,
        Composition,
        MessageList,
        IdiomListItem
    }
}
