using System.Windows;

namespace ValdeRix.ViewModels
{
    /// <summary>
    /// A view model told by DataTemplateVw that its window is closing.
    /// </summary>
    public interface IClosingNotifiable
    {
        void OnWindowClosing(Window w);
    }
}
