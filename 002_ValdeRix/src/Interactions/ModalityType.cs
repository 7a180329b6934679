namespace ValdeRix.Interactions
{
    /// <summary>
    /// Global: the dialog is modal for the application; None: it is shown without blocking.
    /// </summary>
    public enum ModalityType
    {
        Global,
        None
    }
}
