// Stand-in for the Windows Media Player interop library (WMPLib): drives the Windows Media Player
// COM object (ProgID "WMPlayer.OCX") late-bound, and raises PlayStateChange and MediaError from its
// play state, polled on the creating thread's dispatcher while a play is under way.
using System;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Windows.Threading;

namespace WMPLib
{
    public enum WMPPlayState
    {
        wmppsUndefined = 0,
        wmppsStopped = 1,
        wmppsPaused = 2,
        wmppsPlaying = 3,
        wmppsScanForward = 4,
        wmppsScanReverse = 5,
        wmppsBuffering = 6,
        wmppsWaiting = 7,
        wmppsMediaEnded = 8,
        wmppsTransitioning = 9,
        wmppsReady = 10,
        wmppsReconnecting = 11
    }

    public delegate void PlayStateChangeEventHandler(int NewState);

    public delegate void MediaErrorEventHandler(object pMediaObject);

    public interface IWMPControls
    {
        void play();
        void stop();
    }

    public interface WindowsMediaPlayer
    {
        string URL { get; set; }
        IWMPControls controls { get; }
        event PlayStateChangeEventHandler PlayStateChange;
        event MediaErrorEventHandler MediaError;
    }

    public class WindowsMediaPlayerClass : WindowsMediaPlayer, IWMPControls
    {
        private readonly object player;
        private readonly DispatcherTimer timer;
        private int lastState;
        private bool playing;

        public event PlayStateChangeEventHandler PlayStateChange;
        public event MediaErrorEventHandler MediaError;

        public WindowsMediaPlayerClass()
        {
            Type type = Type.GetTypeFromProgID("WMPlayer.OCX", true);
            player = Activator.CreateInstance(type);
            timer = new DispatcherTimer(DispatcherPriority.Background);
            timer.Interval = TimeSpan.FromMilliseconds(100);
            timer.Tick += Poll;
        }

        public string URL
        {
            get { return (string)Get(player, "URL"); }
            set { Set(player, "URL", value); }
        }

        public IWMPControls controls => this;

        /// <summary>
        /// Events here come only from a poll that play() starts, every 100 ms on the creating
        /// thread's dispatcher. A state lasting less than one tick is therefore never reported,
        /// unlike WMPLib, which raises PlayStateChange for each change the player signals.
        /// </summary>
        public void play()
        {
            Call(Get(player, "controls"), "play");
            playing = false;
            timer.Start();
        }

        /// <summary>
        /// The poll stops before the player does, so no PlayStateChange with wmppsStopped follows.
        /// In WMPLib, stop() raises one.
        /// </summary>
        public void stop()
        {
            timer.Stop();
            Call(Get(player, "controls"), "stop");
        }

        // A poll can miss the short media-ended and playing states, so a media seen busy (playing,
        // buffering, waiting or transitioning) that turns up stopped or ready without stop() having
        // been called is reported as ended.
        private void Poll(object sender, EventArgs e)
        {
            int state;
            object errorMedia = null;
            bool failed = false;
            try
            {
                object error = Get(player, "error");
                failed = (int)Get(error, "errorCount") > 0;
                if (failed)
                {
                    Call(error, "clearErrorList");
                    errorMedia = Get(player, "currentMedia");
                }
                state = (int)Get(player, "playState");
            }
            catch (Exception)
            {
                failed = true;
                state = lastState;
            }
            if (failed)
            {
                timer.Stop();
                MediaError?.Invoke(errorMedia);
                return;
            }
            if (state == lastState)
            {
                return;
            }
            playing |= state == (int)WMPPlayState.wmppsPlaying || state == (int)WMPPlayState.wmppsBuffering
                || state == (int)WMPPlayState.wmppsWaiting || state == (int)WMPPlayState.wmppsTransitioning;
            if (state == (int)WMPPlayState.wmppsMediaEnded
                || (playing && (state == (int)WMPPlayState.wmppsStopped || state == (int)WMPPlayState.wmppsReady)))
            {
                timer.Stop();
                state = (int)WMPPlayState.wmppsMediaEnded;
            }
            lastState = state;
            PlayStateChange?.Invoke(state);
        }

        private static object Get(object target, string name)
        {
            return Invoke(target, name, BindingFlags.GetProperty, null);
        }

        private static void Set(object target, string name, object value)
        {
            Invoke(target, name, BindingFlags.SetProperty, new object[] { value });
        }

        private static void Call(object target, string name)
        {
            Invoke(target, name, BindingFlags.InvokeMethod, null);
        }

        private static object Invoke(object target, string name, BindingFlags flags, object[] args)
        {
            try
            {
                return target.GetType().InvokeMember(name, flags, null, target, args);
            }
            catch (TargetInvocationException ex) when (ex.InnerException != null)
            {
                ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                throw;
            }
        }
    }
}
