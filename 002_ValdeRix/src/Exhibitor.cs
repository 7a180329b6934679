/*
 * Shows one message at a time (text, image, sound, or a composite of images with optional sound)
 * and reports when it ends through the callback given to Show. Show classifies the message. It
 * then opens a MessageDisplay window timed by a DispatcherTimer, or starts sound, or both. MP3
 * data plays through Windows Media Player, and wave data plays through a WaveOutPlayer that pulls
 * bytes from Filler. The same timer covers the display time and the silences before and after each
 * sound, so what a tick means depends on the Exhibition state and the end flags. Player events are
 * queued back to the dispatcher of the thread that built the object, where
 * PlayerFinishedPlayingAsync and dt_Tick decide whether to replay, wait or report. StopShowing
 * ends whatever is running early and reports with the abnormal flag set.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using System.IO;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Threading;
using WMPLib;
using WaveLib;
using ValdeRix.ViewModels;
using ValdeRix.Views;

namespace ValdeRix
{
    /// <summary>
    /// Create it on a thread that has a WPF dispatcher: the timer ticks on that thread and the
    /// player callbacks are marshalled back to it, so dt_Tick and PlayerFinishedPlayingAsync run on
    /// the same thread.
    /// </summary>
    public class Exhibitor
    {
        /// <summary>
        /// Thread that ran the constructor. Its dispatcher receives the player callbacks, so finish
        /// handling runs alongside the timer ticks instead of on the player's own thread.
        /// </summary>
        private Thread m_MyThread;
        /// <summary>
        /// Set by StopShowing and by the error paths. A tick that fires afterwards returns without
        /// acting, and Show clears the flag for the next message.
        /// </summary>
        private bool AbnormalExhibitionEnd;
        /// <summary>
        /// Counts plays of the current sound message. SoundExhibitionMonitor compares it with
        /// TimesToReplay, and Show resets it to 0.
        /// </summary>
        private int SoundReplayCounter;

        /// <summary>
        /// Single timer shared by every phase: display time for text and images, and the
        /// BeforeDelay and AfterDelay silences for sounds. Every tick stops it first, so each phase
        /// must start it again.
        /// </summary>
        private DispatcherTimer dt;

        /// <summary>
        /// A zero ErrorMsgDurationTimeSpan means no duration was passed to Show, so the configured
        /// MsgDuration applies.
        /// </summary>
        private static TimeSpan ZeroTimeSpan = TimeSpan.FromSeconds(0);

        private WaveStream m_AudioStream;
        private WaveFormat m_Format;

        // Held by Filler on the player's buffer thread while it reads the stream, and by
        // StopPlayingSound while it closes it.
        private object m_SoundLock = new object();

        /// <summary>
        /// Raised when the MsgDuration setting changes, so the cached display time is recomputed
        /// lazily at the next display rather than inside the settings event.
        /// </summary>
        private bool NeedsUpdateMsgDuration;
        private TimeSpan MsgDurationTimeSpan;
        /// <summary>
        /// Duration passed to Show. When it is non-zero, it replaces the configured display time
        /// for that text, image or composite message.
        /// </summary>
        private TimeSpan ErrorMsgDurationTimeSpan;

        /// <summary>
        /// Current phase, chosen when a message is assigned and reset to None when it ends.
        /// StopShowing and dt_Tick branch on it, and PlayerFinishedPlayingAsync treats anything
        /// other than SoundExhibition as the composite case.
        /// </summary>
        private ExhibitionType Exhibition;

        //Indica se o som já terminou (esse indicador e usado para ver se o fim da exibição
        //pode ser comunicado, sendo que a mensagem pode ter som e imagem)
        private bool EndSoundExhibition;

        //Indica se a exibição de texto/imagem já acabou (esse indicador e usado para ver se o fim da exibição
        //pode ser comunicado, sendo que a mensagem pode ter som e imagem)
        private bool EndCommonExhibition;

        //Indica se o som acabou de tocar antes do delay de término obervado (sound.BeforeDelay)
        private bool EndBeforeDelay = false;

        /// <summary>
        /// Callback for the current message. Its third argument is false on every normal end, and
        /// true on every error path and on StopShowing.
        /// </summary>
        private CallbackMessageShown MessageShown;

        /// <summary>
        /// Backing field, read directly where a null check must not create a window.
        /// </summary>
        private MessageDisplay m_frmInvis;

        private WindowsMediaPlayer m_WMPlayer;
        /// <summary>
        /// Lazily creates a new window whenever the field is null. Reading it after a
        /// close-and-null, including inside an IsLoaded check, therefore yields a fresh window that
        /// has not been shown, never null.
        /// </summary>
        public MessageDisplay FrmInvis 
        { 
            get 
            {
                if (m_frmInvis == null)
                {
                    m_frmInvis = new MessageDisplay();
                }
                return m_frmInvis; 
            }
            set 
            {
                if (m_frmInvis != value)
                {
                    m_frmInvis = value;
                }
            }
        }
        public WindowsMediaPlayer WMPlayer
        {
            get { return m_WMPlayer; }
        }

        private MessageList m_MessageListInUse;
        public MessageList MessageListInUse
        {
            get { return m_MessageListInUse; }
            set
            {
                if (m_MessageListInUse != value)
                {
                    m_MessageListInUse = value;
                }
            }
        }

        private Message m_Message;
        /// <summary>
        /// Assigning a different message also chooses the Exhibition phase. Assigning the same
        /// reference again changes nothing, and null sets None.
        /// </summary>
        public Message Message
        {
            get { return m_Message; }
            set
            {
                if (m_Message != value)
                {
                    if (value != null)
                    {
                        if (value.Type == MsgType.Text
                         || value.Type == MsgType.Image)
                        {
                            Exhibition = ExhibitionType.CommonExhibition;
                        }
                        else if (value.Type == MsgType.Sound)
                        {
                            Exhibition = ExhibitionType.SoundExhibition;
                        }
                        else
                        {
                            // Every type other than Text, Image and Sound is cast to
                            // CompositeMessage. With sound data, both the sound and the timed
                            // display must finish before the message ends.
                            if (((CompositeMessage)value).SoundBytes != null)
                            {
                                Exhibition = ExhibitionType.SoundAndCommonExhibition;
                            }
                            else
                            {
                                Exhibition = ExhibitionType.CommonExhibition;
                            }
                        }
                    }
                    else
                    {
                        Exhibition = ExhibitionType.None;
                    }

                    m_Message = value;
                }
            }
        }
        
        /// <summary>
        /// Captures the calling thread, subscribes to settings changes and computes the first
        /// display time, all before the timer is created.
        /// </summary>
        public Exhibitor()
        {
            m_MyThread = Thread.CurrentThread;
            Settings.Instance.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(Settings_Changed_Handler);
            NeedsUpdateMsgDuration = true;
            CalcMsgDurationTimeSpan();

            // This constructor overload starts the timer at once, hence the disable on the next
            // line, and the two-day interval is replaced right after. Passing CurrentDispatcher
            // makes Tick run on this thread.
            dt = new DispatcherTimer(new TimeSpan(2, 0, 0, 0, 0), DispatcherPriority.Normal, new EventHandler(dt_Tick), System.Windows.Threading.Dispatcher.CurrentDispatcher);
            dt.IsEnabled = false;
            dt.Interval = MsgDurationTimeSpan;
        }

        /// <summary>
        /// For sound messages nothing here stops the previous timer or window; only the common
        /// display path closes the old window and stops the timer. Each call replaces the callback
        /// used for reporting.
        /// </summary>
        public void Show(Message msg, CallbackMessageShown callback, double durationInSecs = 0)
        {
            MessageShown = null;
            MessageShown = callback;

            AbnormalExhibitionEnd = false;

            ErrorMsgDurationTimeSpan = TimeSpan.FromSeconds(durationInSecs);

            // The setter picks Exhibition, and the branches below set it again explicitly.
            Message = msg;

            MessageListInUse = msg.Parent;

            Message.Playing = true;

            // A pure sound skips the duration logic, because its timing comes from BeforeDelay,
            // AfterDelay and TimesToReplay.
            if (Message.Type == MsgType.Sound)
            {
                SoundReplayCounter = 0;
                EndBeforeDelay = false;
                EndSoundExhibition = false;
                Exhibition = ExhibitionType.SoundExhibition;
                SoundExhibitionMonitor();
                return;
            }

            // Recomputed only when no duration was passed; ShowCommonMessage checks the flag again
            // anyway.
            if (NeedsUpdateMsgDuration && (ErrorMsgDurationTimeSpan == ZeroTimeSpan))
            {
                CalcMsgDurationTimeSpan();
            }
            
            if ((Message.Type == MsgType.Text)
             || (Message.Type == MsgType.Image))
            {
                Exhibition = ExhibitionType.CommonExhibition;
                ShowCommonMessage();
                return;
            }

            if (Message.Type == MsgType.Composite)
            {
                if (((CompositeMessage)Message as CompositeMessage).SoundBytes == null)
                {
                    Exhibition = ExhibitionType.CommonExhibition;
                    ShowCommonMessage();
                    return;
                }
                else
                {
                    // Both end flags are cleared, so whichever comes last, the sound end or the
                    // display tick, reports completion. The sound starts before the window opens.
                    EndSoundExhibition = false;
                    EndCommonExhibition = false;
                    Exhibition = ExhibitionType.SoundAndCommonExhibition;
                    Message.PlayingStartTime = DateTime.Now;
                    PlaySound();
                    ShowCommonMessage();
                }
            }
            
        }

        /// <summary>
        /// Opens a window for Text, Image or Composite content and arms the timer for its display
        /// time. A closed WPF window cannot be shown again, so any previous window is closed and
        /// the reference cleared, and FrmInvis then builds a new one.
        /// </summary>
        private void ShowCommonMessage()
        {
            if (NeedsUpdateMsgDuration)
            {
                CalcMsgDurationTimeSpan();
            }
            if (m_frmInvis != null)
            {
                m_frmInvis.Close();
            }
            FrmInvis = null;
            dt.Stop();
            // Images are decoded at 200 scaled by ExtraZoomFactor; a factor of 1.5 gives 300.
            // ZoomFactorApplied records this, so a repeat show skips decoding until the
            // end-of-display code resets it to null.
            if (Message.Type == MsgType.Image)
            {
                if (!((Image)Message as Image).ZoomFactorApplied.HasValue)
                {
                    Image image = (Image)Message as Image;
                    image.Source = Util.GetBitmapImageFromBytes(image.SourceBytes, (int)(200 * Settings.Instance.ExtraZoomFactor.Value));
                    image.ZoomFactorApplied = Settings.Instance.ExtraZoomFactor;
                }
            }
            else if (Message.Type == MsgType.Composite)
            {
                if (!((CompositeMessage)Message as CompositeMessage).ZoomFactorApplied.HasValue)
                {
                    CompositeMessage compMsg = (CompositeMessage)Message as CompositeMessage;
                    if (compMsg.Image1Bytes != null)
                    {
                        compMsg.Image1 = Util.GetBitmapImageFromBytes(compMsg.Image1Bytes, (int)(200 * Settings.Instance.ExtraZoomFactor.Value));
                    }
                    if (compMsg.Image2Bytes != null)
                    {
                        compMsg.Image2 = Util.GetBitmapImageFromBytes(compMsg.Image2Bytes, (int)(200 * Settings.Instance.ExtraZoomFactor.Value));
                    }
                    compMsg.ZoomFactorApplied = Settings.Instance.ExtraZoomFactor;
                }
            }
            FrmInvis.Content = Message;
            FrmInvis.Show();
            FrmInvis.ShowMessage();

            // Example: with MsgDuration 2.5 and durationInSecs 0 the window stays 2.5 s; with
            // durationInSecs 10 it stays 10 s.
            if (ErrorMsgDurationTimeSpan == ZeroTimeSpan)
            {
                dt.Interval = MsgDurationTimeSpan;
            }
            else
            {
                dt.Interval = ErrorMsgDurationTimeSpan;
            }
            dt.Start();
        }

        /// <summary>
        /// Splits the setting, given in seconds as a float, into whole seconds and milliseconds.
        /// For example, 2.75 gives 2 s and 750 ms, and the millisecond part is truncated, not
        /// rounded. Does nothing while the flag is clear.
        /// </summary>
        private void CalcMsgDurationTimeSpan()
        {
            if (NeedsUpdateMsgDuration == false) { return; }

            int seconds = 0;
            int mseconds = 0;

            float msgDuration = Settings.Instance.MsgDuration;
            seconds = (int)msgDuration;

            mseconds = (int)(((float)(msgDuration - seconds)) * (float)1000);

            MsgDurationTimeSpan = new TimeSpan(0, 0, 0, seconds, mseconds);
            NeedsUpdateMsgDuration = false;
        }

        /// <summary>
        /// Ends the current message early. It stops the timer, undoes image scaling or stops sound
        /// depending on the phase, and sets None. It then reports with the abnormal flag and drops
        /// the callback. Exceptions are passed to Util.ThrowProcError.
        /// </summary>
        public void StopShowing()
        {
            try
            {
                if (Exhibition == ExhibitionType.None)
                {
                    //se nada está sendo exibido não executa nada
                    return;
                }

                // Set first, so a tick the dispatcher has already queued returns without acting.
                AbnormalExhibitionEnd = true;
                dt.Stop();

                switch (Exhibition)
                {
                    case ExhibitionType.CommonExhibition:
                        //limpa recurso para fechar a imagem, pois se forçar a exibição da próxima imagem durante esse processo o ValdeRix pode sumir 
                        if (Message.Type == MsgType.Image)
                        {
                            Image image = (Image)Message as Image;
                            image.Source = Util.GetBitmapImageFromBytes(image.SourceBytes, 200);
                            image.ZoomFactorApplied = null;
                        }
                        else if (Message.Type == MsgType.Composite)
                        {
                            CompositeMessage msg = (CompositeMessage)Message as CompositeMessage;
                            if (msg.Image1Bytes != null)
                            {
                                msg.Image1 = Util.GetBitmapImageFromBytes(msg.Image1Bytes, 200);
                            }
                            if (msg.Image2Bytes != null)
                            {
                                msg.Image2 = Util.GetBitmapImageFromBytes(msg.Image2Bytes, 200);
                            }
                            msg.ZoomFactorApplied = null;
                        }
                        // A loaded window is only hidden here, not closed; ShowCommonMessage
                        // closes it at the next display.
                        if (FrmInvis.IsLoaded)
                        {
                            FrmInvis.Visibility = Visibility.Hidden;
                        }
                        break;
                    case ExhibitionType.SoundAndCommonExhibition:
                        //Para o som e fecha a janela da mensagem
                        if (FrmInvis.IsLoaded)
                        {
                            FrmInvis.Visibility = Visibility.Hidden;
                        }
                        StopPlayingSound();
                        break;
                    case ExhibitionType.SoundExhibition:
                        StopPlayingSound();
                        break;
                }

                Exhibition = ExhibitionType.None;

                if (MessageShown != null)
                {
                    MessageShown(new MessageShownEventArgs(Message, "", true));
                    MessageShown = null;
                }
            }
            catch (Exception ex)
            {
                Util.ThrowProcError(ex, MethodBase.GetCurrentMethod());
            }
        }

        #region Eventos e delegates

        /// <summary>
        /// Only MsgDuration matters; the new value is read later by CalcMsgDurationTimeSpan.
        /// </summary>
        private void Settings_Changed_Handler(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "MsgDuration":
                    NeedsUpdateMsgDuration = true;
                    break;
            }
        }

        /// <summary>
        /// Handles every timer phase, so the outcome depends on Exhibition, the end flags and
        /// BeforeDelay. Exceptions set None and report the error text with the abnormal flag.
        /// </summary>
        private void dt_Tick(object sender, EventArgs e)
        {
            try
            {
                dt.Stop();

                if (AbnormalExhibitionEnd)
                {
                    return;
                }

                // When neither the message lists nor a test are playing, the tick ends here
                // without any report.
                if (!App.MainModel.MessageListsExhibitor.PlayingMessageList && !App.MainModel.MessageListsExhibitor.PlayingMessageInTest)
                {
                    return;
                }

                // Display time has elapsed for a text, image or soundless composite message: the
                // window closes, images return to base size, and a normal end is reported.
                if (Exhibition == ExhibitionType.CommonExhibition)
                {
                    Exhibition = ExhibitionType.None;

                    if (FrmInvis.IsLoaded)
                    {
                        FrmInvis.Close();
                        FrmInvis = null;
                    }

                    if (Message.Type == MsgType.Image)
                    {
                        Image image = (Message as Image);
                        image.Source = Util.GetBitmapImageFromBytes(image.SourceBytes, 200);
                        image.ZoomFactorApplied = null;
                    }
                    else if (Message.Type == MsgType.Composite)
                    {
                        CompositeMessage msg = (Message as CompositeMessage);
                        if (msg.Image1Bytes != null)
                        {
                            msg.Image1 = Util.GetBitmapImageFromBytes(msg.Image1Bytes, 200);
                        }
                        if (msg.Image2Bytes != null)
                        {
                            msg.Image2 = Util.GetBitmapImageFromBytes(msg.Image2Bytes, 200);
                        }
                        msg.ZoomFactorApplied = null;
                    }

                    MessageShown(new MessageShownEventArgs(Message, "", false));

                    return;
                }

                // Composite with sound: if the sound has already ended, this tick reports.
                // Otherwise it closes the window and records EndCommonExhibition, so
                // PlayerFinishedPlayingAsync reports when the sound finishes.
                if (Exhibition == ExhibitionType.SoundAndCommonExhibition)
                {
                    if (EndSoundExhibition)
                    {
                        Exhibition = ExhibitionType.None;

                        if (FrmInvis.IsLoaded)
                        {
                            FrmInvis.Close();
                            FrmInvis = null;
                        }

                        MessageShown(new MessageShownEventArgs(Message, "", false));

                        return;
                    }
                    else
                    {
                        if (FrmInvis.IsLoaded)
                        {
                            FrmInvis.Close();
                            FrmInvis = null;
                        }

                        EndCommonExhibition = true;
                        return;
                    }
                }

                if (Exhibition == ExhibitionType.SoundExhibition)
                {
                    // A sound tick ends either the BeforeDelay silence or the AfterDelay silence.
                    // SoundExhibition clears EndBeforeDelay when it arms the first, and that tick
                    // sets the flag and starts playback. A later tick that finds the flag set is
                    // the AfterDelay end, and it moves on to the next play.
                    if ((Message as Sound).BeforeDelay > 0)
                    {
                        if (EndBeforeDelay)
                        {
                            SoundExhibitionMonitor();
                        }
                        else
                        {
                            //Este caso só acontece quando o somTerminou de tocar antes do delay de término observado (sound.BeforeDelay)
                            EndBeforeDelay = true;
                            PlaySound();
                            return;
                        }
                    }
                    else
                    {
                        // Without BeforeDelay, every sound tick is the end of the AfterDelay
                        // silence.
                        SoundExhibitionMonitor();
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                Exhibition = ExhibitionType.None;
                MessageShown(new MessageShownEventArgs(Message, ex.Message, true));
            }
        }

        /// <summary>
        /// Decides whether to play the sound again or report its end. With TimesToReplay 2, the
        /// counter goes 0 to 1, 1 to 2 and 2 to 3 over three calls, each starting a play; the
        /// fourth call sees 3 &gt; 2 and ends, so the sound plays three times. With TimesToReplay 0
        /// it plays once.
        /// </summary>
        private void SoundExhibitionMonitor()
        {
            Sound msg = (Message as Sound);
            if (msg.TimesToReplay > 0)
            {
                //Roda o som a quantidade prevista
                if (SoundReplayCounter > msg.TimesToReplay)
                {
                    Exhibition = ExhibitionType.None;
                    MessageShown(new MessageShownEventArgs(Message, "", false));
                    return;
                }
                else
                {
                    SoundReplayCounter += 1;
                    SoundExhibition();
                }
            }
            else
            {
                if (SoundReplayCounter > 0)
                {
                    Exhibition = ExhibitionType.None;
                    MessageShown(new MessageShownEventArgs(Message, "", false));
                    return;
                }
                else
                {
                    SoundReplayCounter = 1;
                    SoundExhibition();
                }
            }

        }

        /// <summary>
        /// Starts one play. With BeforeDelay the timer is armed for that silence and dt_Tick later
        /// starts the sound; otherwise the sound starts at once. A BeforeDelay of 1.25 gives an
        /// interval of 1 s 250 ms. The finally block clears Playing and resets PlayingStartTime
        /// when this method returns, whichever path ran.
        /// </summary>
        private void SoundExhibition()
        {
            try
            {
                Sound msg = (Message as Sound);
                EndBeforeDelay = false;
                if (msg.BeforeDelay > 0)
                {
                    //Aguarda o sileciozinho inical de acordo com o "BeforeDelay"
                    //Se durante esse periodo de silencio a messagelist for parada, o Stop do Player vai ser disparado
                    //mas como esta parada é para evitar qualquer erro o evento PlayerFinishedPlaying
                    //não vai disparar o Tick do Timer 
                    int seconds = (int)msg.BeforeDelay;
                    int mseconds = (int)((msg.BeforeDelay - seconds) * 1000);
                    dt.Interval = new TimeSpan(0, 0, 0, seconds, mseconds);
                    msg.PlayingStartTime = DateTime.Now;
                    dt.Start();
                }
                else
                {
                    msg.PlayingStartTime = DateTime.Now;
                    PlaySound();
                }
            }
            catch (Exception ex)
            {
                Util.ThrowProcError(ex, MethodBase.GetCurrentMethod());
            }
            finally
            {
                Message.Playing = false;
                Message.PlayingStartTime = new DateTime();
            }
        }

        /// <summary>
        /// Windows Media Player callback, acting only on the media-ended state. It is queued to the
        /// constructing thread's dispatcher with empty message text, which
        /// PlayerFinishedPlayingAsync treats as a normal end.
        /// </summary>
        public void Player_PlayStateChange(int NewState)
        {
            if (NewState == (int)WMPPlayState.wmppsMediaEnded)
            {
                try
                {
                    FinishedEventArgs args = new FinishedEventArgs("");
                    Dispatcher.FromThread(m_MyThread).BeginInvoke(
                        new Action<object>(o => PlayerFinishedPlayingAsync(o))
                        , new object[] { args });
                }
                catch (Exception ex)
                {
                    Util.ShowEventHandlerError(ex, MethodBase.GetCurrentMethod());
                }
            }
        }

        /// <summary>
        /// Queues a finish with non-empty text, so PlayerFinishedPlayingAsync takes its error path.
        /// </summary>
        public void Player_MediaError(object pMediaObject)
        {
            try
            {
                FinishedEventArgs args = new FinishedEventArgs("Erro ao tocar som.");
                Dispatcher.FromThread(m_MyThread).BeginInvoke(
                    new Action<object>(o => PlayerFinishedPlayingAsync(o))
                    , new object[] { args });
            }
            catch (Exception ex)
            {
                Util.ShowEventHandlerError(ex, MethodBase.GetCurrentMethod());
            }
        }

        /// <summary>
        /// Same marshalling for a finish event that already carries FinishedEventArgs; empty
        /// Message text means success.
        /// </summary>
        public void PlayerFinishedPlaying(object sender, FinishedEventArgs e)
        {
            try
            {
                Dispatcher.FromThread(m_MyThread).BeginInvoke(
                    new Action<object>(o => PlayerFinishedPlayingAsync(o))
                    , new object[] { e });
            }
            catch (Exception ex)
            {
                Util.ShowEventHandlerError(ex, MethodBase.GetCurrentMethod());
            }
        }

        /// <summary>
        /// Runs on the constructing thread. Non-empty message text means an error: the player is
        /// stopped, the timer halted, AbnormalExhibitionEnd keeps a queued tick from acting, and
        /// the error is reported. Otherwise a pure sound either waits AfterDelay or goes straight
        /// to SoundExhibitionMonitor. A composite records the sound end and reports only if its
        /// display has already ended.
        /// </summary>
        private void PlayerFinishedPlayingAsync(object o)
        {
            try
            {
                FinishedEventArgs e = o as FinishedEventArgs;
                if (e.Message != null && e.Message.Length > 0)
                {
                    //Se etava sendo executado um som de mensagem (ISoundPlayer) e houve erro, finaliza o som
                    if (Message is ISoundPlayer)
                    {
                        StopPlayingSound();
                    }
                    dt.Stop();
                    AbnormalExhibitionEnd = true;
                    Exhibition = ExhibitionType.None;
                    MessageShown(new MessageShownEventArgs(Message, e.Message, true));
                    return;
                }

                if (Exhibition == ExhibitionType.SoundExhibition)
                {
                    Sound msg = (Message as Sound);
                    if (msg.AfterDelay > 0)
                    {
                        //Aguarda o sileciozinho final de acordo com o "AfterDelay"
                        if (dt != null)
                        {
                            dt.Stop();
                        }
                        // An AfterDelay of 0.5 gives an interval of 0 s 500 ms.
                        int seconds = (int)msg.AfterDelay;
                        int mseconds = (int)((msg.AfterDelay - seconds) * 1000);
                        dt.Interval = new TimeSpan(0, 0, 0, seconds, mseconds);
                        dt.Start();
                    }
                    else
                    {
                        SoundExhibitionMonitor();
                    }
                }
                else
                {
                    //esse método é chamado quando o fim desse som é sinalizado por isso a marcação do indicador;
                    //pois a sinalização pode ter ocorrido depois das imagens já terem sido mostradas.
                    EndSoundExhibition = true;
                    if (EndCommonExhibition)
                    {
                        Exhibition = ExhibitionType.None;
                        MessageShown(new MessageShownEventArgs(Message, "", false));
                    }
                }
            }
            catch (Exception ex)
            {
                AbnormalExhibitionEnd = true;
                MessageShown(new MessageShownEventArgs(Message, ex.Message, true));
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Releases whichever player the message holds. When the sound is not MP3 and a wave player
        /// exists, that player is disposed and its stream closed. Otherwise Windows Media Player is
        /// stopped, any error from stop is ignored, and the reference dropped. AudioStream is set
        /// to null afterwards in both cases.
        /// </summary>
        private void StopPlayingSound(bool dispose = true)
        {
            ISoundPlayer msg = (Message as ISoundPlayer);
            if (msg != null)
            {
                if (msg.SoundPlayer != null || msg.WMPlayer != null)
                {
                    try
                    {
                        if (msg.SoundIsMp3 == false && msg.SoundPlayer != null)
                        {
                            // The player is detached from the message and disposed before its
                            // stream is closed. The player does not wait for its buffer thread, so
                            // the stream is closed under the lock Filler reads it under.
                            WaveOutPlayer player = msg.SoundPlayer;
                            msg.SoundPlayer = null;
                            if (player != null)
                            {
                                player.Dispose();
                            }
                            lock (m_SoundLock)
                            {
                                if (msg.AudioStream != null)
                                {
                                    try
                                    {
                                        msg.AudioStream.Close();
                                    }
                                    finally
                                    {
                                        msg.AudioStream = null;
                                    }
                                }
                            }
                        }
                        else if (msg.WMPlayer != null)
                        {
                            try
                            {
                                msg.WMPlayer.controls.stop();
                            }
                            catch
                            {
                            }
                            msg.WMPlayer = null;
                        }
                    }
                    catch (Exception ex)
                    {
                        Util.ShowEventHandlerError(ex, MethodBase.GetCurrentMethod());
                    }
                    msg.AudioStream = null;
                }
            }
        }

        /// <summary>
        /// Starts or resumes the message's sound. MP3 data goes through Windows Media Player, which
        /// plays a temporary file written from SoundBytes; a newly created player is first
        /// subscribed to the end and error callbacks. Wave data goes to a new WaveOutPlayer that
        /// pulls bytes from Filler, or an existing one is restarted. Any failure stops the sound
        /// and goes to Util.ThrowProcError.
        /// </summary>
        private void PlaySound()
        {
            try
            {
                ISoundPlayer msg3 = (Message as ISoundPlayer);

                if (msg3.SoundIsMp3 == true)
                {
                    if (msg3.WMPlayer == null)
                    {
                        msg3.WMPlayer = new WMPLib.WindowsMediaPlayerClass();
                        msg3.WMPlayer.PlayStateChange += Player_PlayStateChange;
                        msg3.WMPlayer.MediaError += Player_MediaError;

                        // A file is written when the name is blank or the file no longer exists.
                        // When a usable file exists, a null SoundBytes still raises the error.
                        if ((msg3.TempSoundFilename.Trim().Length == 0) || (File.Exists(msg3.TempSoundFilename) == false))
                        {
                            if (msg3.SoundBytes != null)
                            {
                                msg3.TempSoundFilename = Util.SaveDataInTempFile(msg3.SoundBytes, "mp3");
                            }
                            else
                            {
                                throw new LocalHandledException("Erro: dados do arquivo de som ausentes.");
                            }
                        }
                        else if (msg3.SoundBytes == null)
                        {
                            throw new LocalHandledException("Erro: dados do arquivo de som ausentes.");
                        }

                        msg3.WMPlayer.URL = msg3.TempSoundFilename;
                        msg3.WMPlayer.controls.play();
                    }
                    else
                    {
                        // With an existing player, a file is written only when the name is blank;
                        // the file's existence is not checked and no extension is passed.
                        if ((msg3.TempSoundFilename.Trim().Length == 0) && (msg3.SoundBytes != null))
                        {
                            msg3.TempSoundFilename = Util.SaveDataInTempFile(msg3.SoundBytes);
                        }
                        else if (msg3.SoundBytes == null)
                        {
                            throw new LocalHandledException("Erro: dados do arquivo de som ausentes.");
                        }
                        msg3.WMPlayer.URL = msg3.TempSoundFilename;
                        msg3.WMPlayer.controls.play();
                    }
                }
                else
                {
                    // The size argument is a third of the stream length in bytes; a 300000-byte
                    // stream gives 100000.
                    int samples = (int)(msg3.AudioStream.Length / 3);
                    if (msg3.SoundPlayer == null)
                    {
                        msg3.SoundPlayer = new WaveOutPlayer(-1, msg3.Format, samples, 4, false, new BufferFillEventHandler(Filler));
                    }
                    else
                    {
                        msg3.SoundPlayer.Restart();
                    }
                }
            }
            catch (Exception ex)
            {
                StopPlayingSound();
                Util.ThrowProcError(ex, MethodBase.GetCurrentMethod());
            }
        }

        /// <summary>
        /// Fills one native buffer of size bytes for the wave player. Under m_SoundLock it reads
        /// until the buffer is full, and any read returning fewer bytes than asked counts as the
        /// end: finished is set and the stream rewound to 0 for the next play. Unread bytes stay
        /// zero, because a new array starts zeroed, so the tail is silence. Example: size 4096 with
        /// 1000 bytes left reads 1000, leaves 3096 zero bytes and sets finished. A null stream,
        /// once StopPlayingSound has closed it, yields a silent buffer.
        /// </summary>
        private void Filler(IntPtr data, int size, ref bool finished)
        {
            byte[] buff = new byte[size];
            ISoundPlayer msg = (Message as ISoundPlayer);

            lock (m_SoundLock)
            {
                if (msg.AudioStream != null)
                {
                    int readed = 0;
                    while (readed < size)
                    {
                        int goal = size - readed;
                        int rd = msg.AudioStream.Read(buff, readed, goal);
                        if (rd < goal)
                        {
                            finished = true;
                            msg.AudioStream.Position = 0;
                            break;
                        }
                        readed += rd;
                    }
                }
                else
                {
                    for (int i = 0; i < buff.Length; i++)
                    {
                        buff[i] = 0;
                    }
                }
            }
            // The copy happens outside the lock, since it touches only the managed buffer and the
            // native pointer.
            Marshal.Copy(buff, 0, data, size);
        }

        #endregion
    }

    /// <summary>
    /// Attribute that carries a display name for a class, property or field. The name is fixed at
    /// construction and read through Name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field)]
    public class FriendlyNameAttribute : Attribute
    {
        private readonly string _name;

        public FriendlyNameAttribute(string name)
        {
            _name = name;
        }

        public string Name
        {
            get { return _name; }
        }
    }
}
