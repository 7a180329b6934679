/*
 * Two orders, Ordered (0) and Ramdomly (1), numbered by declaration.
 */
namespace ValdeRix.ViewModels
{
    public enum MsgExibitionOrders
    {
        Ordered,
        Ramdomly
    }
}
