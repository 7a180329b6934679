/*
 * Polls SystemParametersInfo once a second on a System.Threading.Timer and compares the answer
 * with the last state it saw in m_Running, so the event fires only when that state changes.
 * StartMonitoring seeds the state with the current value, so a screen saver that is already
 * running at start raises nothing. A second StartMonitoring call does nothing. StopMonitoring
 * disposes the timer, and a later start seeds the state again.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace ValdeRix
{
    /// <summary>
    /// Watches the Windows screen saver and raises ScreenSaverActivated each time it starts or
    /// ends. The event comes on a timer thread; handlers pass it to their own thread.
    /// </summary>
    public static class ScreenSaverMonitor
    {
        /// <summary>
        /// The SystemParametersInfo action that asks whether a screen saver is running.
        /// </summary>
        private const uint SPI_GETSCREENSAVERRUNNING = 0x0072;

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool SystemParametersInfo(uint uiAction, uint uiParam, ref bool pvParam, uint fWinIni);

        private static Timer m_Timer;
        private static bool m_Running;

        public static event EventHandler<ScreenSaverActivatedEventArgs> ScreenSaverActivated;

        public static void StartMonitoring()
        {
            if (m_Timer == null)
            {
                m_Running = IsScreenSaverRunning();
                m_Timer = new Timer(Poll, null, 1000, 1000);
            }
        }

        public static void StopMonitoring()
        {
            if (m_Timer != null)
            {
                m_Timer.Dispose();
                m_Timer = null;
            }
        }

        private static bool IsScreenSaverRunning()
        {
            bool running = false;
            // The return value of the call is not checked; running starts as false.
            SystemParametersInfo(SPI_GETSCREENSAVERRUNNING, 0, ref running, 0);
            return running;
        }

        private static void Poll(object state)
        {
            bool running = IsScreenSaverRunning();
            if (running != m_Running)
            {
                m_Running = running;
                // The delegate is copied first, so a handler removed between the null check and
                // the call cannot cause a null reference. The sender is null because the class is
                // static.
                EventHandler<ScreenSaverActivatedEventArgs> handler = ScreenSaverActivated;
                if (handler != null)
                {
                    handler(null, new ScreenSaverActivatedEventArgs(running));
                }
            }
        }
    }
}
