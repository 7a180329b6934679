/*
 * Holds the arguments of a GenericInteractionRequestObj request. All four values are fixed in the
 * constructor and exposed only through getters, so a handler cannot change the request it
 * receives.
 */
using System;

namespace ValdeRix.Interactions
{
    public class GenericInteractionRequestEventArgs : EventArgs
    {
        private readonly object m_Content;
        private readonly ModalityType m_Modality;
        private readonly string m_Title;
        private readonly InteractionRequestType m_RequestType;

        /// <summary>
        /// content is the view model the dialog shows; title, when not empty, is the window title.
        /// </summary>
        public GenericInteractionRequestEventArgs(object content, ModalityType modality, string title, InteractionRequestType requestType)
        {
            m_Content = content;
            m_Modality = modality;
            m_Title = title;
            m_RequestType = requestType;
        }

        public object Content
        {
            get { return m_Content; }
        }

        public ModalityType Modality
        {
            get { return m_Modality; }
        }

        public string Title
        {
            get { return m_Title; }
        }

        /// <summary>
        /// Interactions uses RequestType to choose what to do. Content, Title and Modality are read
        /// only for Dialog requests, where Modality chooses between ShowDialog and Show.
        /// </summary>
        public InteractionRequestType RequestType
        {
            get { return m_RequestType; }
        }
    }
}
