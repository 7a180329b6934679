/*
 * Two display modes: flashing is 0 and txt_full is 1, by declaration order.
 */
namespace ValdeRix.ViewModels
{
    public enum DisplayModeEnum
    {
        flashing,
        txt_full
    }
}
