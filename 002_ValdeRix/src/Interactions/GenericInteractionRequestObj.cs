using System;

namespace ValdeRix.Interactions
{
    /// <summary>
    /// A request of a view model to its view (show a dialog, close the window...). The Interactions
    /// element of the view listens to Raised; a dialog it shows is modal, so Raise returns after the
    /// dialog is closed.
    /// </summary>
    public class GenericInteractionRequestObj
    {
        public event EventHandler<GenericInteractionRequestEventArgs> Raised;

        public void Raise()
        {
            Raise(null);
        }

        public void Raise(GenericInteractionRequestEventArgs e)
        {
            EventHandler<GenericInteractionRequestEventArgs> handler = Raised;
            if (handler != null)
            {
                handler(this, e);
            }
        }
    }
}
