/*
 * Either of two actions, start or stop, named in lowercase.
 */
namespace ValdeRix.ViewModels
{
    public enum StartStopAction
    {
        start,
        stop
    }
}
