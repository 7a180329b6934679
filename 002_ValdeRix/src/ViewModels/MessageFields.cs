namespace ValdeRix.ViewModels
{
    /// <summary>
    /// Column ordinals of "Select Data, Id, MessageListId, Type From Messages".
    /// </summary>
    public enum MessageFields
    {
        DataOrdinal = 0,
        Id = 1,
        MessageListId = 2,
        Type = 3
    }
}
