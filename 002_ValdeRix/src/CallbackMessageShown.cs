using ValdeRix.ViewModels;

namespace ValdeRix
{
    /// <summary>
    /// Called by the Exhibitor once a message has been shown.
    /// </summary>
    public delegate void CallbackMessageShown(MessageShownEventArgs e);
}
