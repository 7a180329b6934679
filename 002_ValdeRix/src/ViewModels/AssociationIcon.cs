namespace ValdeRix.ViewModels
{
    /// <summary>
    /// The sign shown between the two images of a composite message.
    /// </summary>
    public enum AssociationIcon
    {
        None,
        Plus,
        Equal,
        Arrow
    }
}
