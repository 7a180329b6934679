/*
 * Resource whose Type is MessageList. The constructor does not run during deserialization, so the
 * OnDeserialized hook calls the same initializer to set Type again.
 */
using System;
using System.Runtime.Serialization;

namespace ValdeRix.ViewModels
{
    [Serializable]
    public class MessageListResource : ResourceBase
    {
        #region Constructor

        public MessageListResource(ResourceBase _parent, bool lazyLoadChildren)
            : base(_parent, lazyLoadChildren)
        {
            MyInitializeThis();
        }

        [OnDeserialized()]
        void OnDesserialized(StreamingContext context)
        {
            MyInitializeThis();
        }
        #endregion

        #region Initialization
        void MyInitializeThis()
        {
            this.Type = ResourceType.MessageList;
        }

        #endregion
    }
}
