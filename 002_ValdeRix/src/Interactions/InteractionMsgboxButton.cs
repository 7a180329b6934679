using System;

namespace ValdeRix.Interactions
{
    /// <summary>
    /// The buttons of a message box, combined as flags; one of them is the answer.
    /// </summary>
    [Flags]
    public enum InteractionMsgboxButton
    {
        None = 0,
        OK = 1,
        Cancel = 2,
        Abort = 4,
        Retry = 8,
        Ignore = 16,
        Yes = 32,
        No = 64,
        YesNo = Yes | No
    }
}
