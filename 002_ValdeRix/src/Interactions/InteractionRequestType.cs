/*
 * The kinds of request that Interactions.Request_Raised carries out for a view.
 */
namespace ValdeRix.Interactions
{
    public enum InteractionRequestType
    {
        Dialog,
        ShowMainTabControl,
        HideMainWindow
    }
}
