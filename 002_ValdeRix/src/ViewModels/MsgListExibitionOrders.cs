/*
 * Same members as MsgExibitionOrders but a distinct type, so values need a cast to pass between
 * them.
 */
namespace ValdeRix.ViewModels
{
    public enum MsgListExibitionOrders
    {
        Ordered,
        Ramdomly
    }
}
