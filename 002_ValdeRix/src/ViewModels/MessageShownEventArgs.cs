/*
 * Packages a Message with optional error text and an abnormal-end flag as event data for
 * subscribers.
 */
using System;


namespace ValdeRix.ViewModels
{

    public class MessageShownEventArgs : EventArgs
    {

        public Message Message;
        public string ErrorMessage = "";
        public bool AbnormalEnd;

        /// <summary>
        /// Omitted arguments leave ErrorMessage empty and AbnormalEnd false, so a normal case needs
        /// only the Message.
        /// </summary>
        public MessageShownEventArgs(Message m, string _ErrorMessage = "", bool _AbnormalEnd = false)
        {
            Message = m;
            ErrorMessage = _ErrorMessage;
            AbnormalEnd = _AbnormalEnd;
        }
    }
}
