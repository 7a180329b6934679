using System;

namespace ValdeRix
{
    /// <summary>
    /// activated is true when the screen saver has started, false when it has ended.
    /// </summary>
    public class ScreenSaverActivatedEventArgs : EventArgs
    {
        public bool activated;

        public ScreenSaverActivatedEventArgs(bool activated)
        {
            this.activated = activated;
        }
    }
}
