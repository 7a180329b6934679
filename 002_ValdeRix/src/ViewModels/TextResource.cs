/*
 * Defines a text resource of the stock. Setting Message also sets Title to the same text. The
 * resource type is set to Text at construction and after deserialization. Validation adds a rule
 * that Message holds more than whitespace.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace ValdeRix.ViewModels
{
    /// <summary>
    /// A text of the stock; its Title is the text itself, so a category lists its texts in order.
    /// </summary>
    [Serializable]
    public class TextResource : ResourceBase
    {
        private string message;

        public TextResource(ResourceBase _parent, bool lazyLoadChildren)
            : base(_parent, lazyLoadChildren)
        {
            MyInitializeThis();
        }

        public string Message
        {
            get { return message; }
            set
            {
                // Unlike Text, the value is stored untrimmed, but the rule below still rejects a
                // message of only spaces, such as "   ".
                if (message != value)
                {
                    message = value;
                    Title = value;
                    OnPropertyChanged("Message");
                }
            }
        }

        [OnDeserialized]
        private void OnDesserialized(StreamingContext context)
        {
            MyInitializeThis();
        }

        private void MyInitializeThis()
        {
            Type = ResourceType.Text;
        }

        protected override List<Rule> CreateRules()
        {
            List<Rule> rules = base.CreateRules();
            rules.Add(new SimpleRule("Message", "Faltando informar o texto.",
                delegate() { return (Message != null) && (Message.Trim().Length > 0); }));
            return rules;
        }
    }
}
