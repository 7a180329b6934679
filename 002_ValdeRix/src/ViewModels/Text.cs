/*
 * Defines the text message type. The text is stored trimmed. The message type is set to Text at
 * construction and again after deserialization. Validation adds a rule requiring non-empty text to
 * the rules inherited from Message.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace ValdeRix.ViewModels
{
    /// <summary>
    /// A text message: the text is flashed on screen with the default message font.
    /// </summary>
    [Serializable()]
    public class Text : Message
    {
        private string messageText = "";

        public Text()
        {
            this.MyInitializeThis();
        }

        public string MessageText
        {
            get
            {
                return this.messageText;
            }
            set
            {
                // The trimmed value is compared, so setting "  hi " while the text is "hi" raises
                // no change notification.
                if (Util.TrimTxt(value) != this.messageText)
                {
                    this.messageText = Util.TrimTxt(value);
                    OnPropertyChanged("MessageText");
                }
            }
        }

        #region Serialization Housekeeping

        public override void ClearValues()
        {
            MessageText = "";
        }

        /// <summary>
        /// BinaryFormatter runs no constructor, so the Text type is set again here.
        /// </summary>
        [OnDeserialized]
        void OnDesserialized(StreamingContext context)
        {
            MyInitializeThis();
        }

        private void MyInitializeThis()
        {
            this.Type = MsgType.Text;
        }

        #endregion

        #region Rules

        /// <summary>
        /// The new rule is appended after the base rules, so it is checked last.
        /// </summary>
        protected override List<Rule> CreateRules()
        {
            List<Rule> OriginalRules = base.CreateRules();
            OriginalRules.Add(new SimpleRule("MessageText", "Faltando informar o texto da mensagem.",
                delegate()
                {
                    return (MessageText != null && MessageText.Length > 0);
                }));
            return OriginalRules;
        }

        #endregion
    }
}
