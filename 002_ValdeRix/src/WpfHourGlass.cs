/*
 * Sets the wait cursor over the application on construction and puts back the previous override
 * cursor on Dispose.
 */
using System;
using System.Windows.Input;

namespace ValdeRix
{
    /// <summary>
    /// Shows the wait cursor while it lives: using (new WpfHourGlass()) { ... }.
    /// </summary>
    public class WpfHourGlass : IDisposable
    {
        private Cursor m_Previous;

        public WpfHourGlass()
        {
            Show(true);
        }

        public void Show(bool show)
        {
            if (show)
            {
                // The previous cursor is saved so that a nested hourglass restores the outer one's
                // wait cursor, not the default.
                m_Previous = Mouse.OverrideCursor;
                Mouse.OverrideCursor = Cursors.Wait;
            }
            else
            {
                Mouse.OverrideCursor = m_Previous;
            }
        }

        public void Dispose()
        {
            Show(false);
        }
    }
}
