namespace ValdeRix.ViewModels
{
    /// <summary>
    /// Kind of a message; stored in the Type column of Messages.
    /// </summary>
    public enum MsgType
    {
        Text,
        Image,
        Sound,
        Composite
    }
}
