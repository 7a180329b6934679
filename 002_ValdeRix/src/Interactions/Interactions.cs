/*
 * Links this element's subscriptions to the notification objects of its DataContext. Each
 * DataContext change unhooks the old view model's handlers before hooking up the new one, so the
 * element never acts for two view models at once. The handlers turn each Raised event into a
 * window action: closing the window, showing a dialog, showing the tab, or collapsing the window.
 */
using System;
using System.Windows;
using ValdeRix.ViewModels;
using ValdeRix.Views;

namespace ValdeRix.Interactions
{
    /// <summary>
    /// Placed in a window, it carries out the requests of the window's view model (its
    /// DataContext): a Dialog request shows the content view model in a GenericDialog, modal for
    /// ModalityType.Global, and returns once it is closed; CloseNotification closes the window;
    /// MainViewModel's MessageListsNotification shows the message-lists tab or hides the main
    /// window.
    /// </summary>
    public class Interactions : FrameworkElement
    {
        private ViewModelBase m_ViewModel;

        public Interactions()
        {
            // The element is collapsed so it takes no space and is not drawn; it only listens.
            Visibility = Visibility.Collapsed;
            DataContextChanged += Interactions_DataContextChanged;
        }

        private void Interactions_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Unhooking first stops a view model that has been replaced from still closing or
            // driving this window.
            if (m_ViewModel != null)
            {
                m_ViewModel.CloseNotification.Raised -= CloseNotification_Raised;
                m_ViewModel.GenericInteractionNotification.Raised -= Request_Raised;
                if (m_ViewModel is MainViewModel)
                    ((MainViewModel)m_ViewModel).MessageListsNotification.Raised -= Request_Raised;
            }
            // A DataContext that is not a ViewModelBase leaves the element with no subscriptions.
            m_ViewModel = e.NewValue as ViewModelBase;
            if (m_ViewModel != null)
            {
                m_ViewModel.CloseNotification.Raised += CloseNotification_Raised;
                m_ViewModel.GenericInteractionNotification.Raised += Request_Raised;
                if (m_ViewModel is MainViewModel)
                    ((MainViewModel)m_ViewModel).MessageListsNotification.Raised += Request_Raised;
            }
        }

        private void CloseNotification_Raised(object sender, GenericInteractionRequestEventArgs e)
        {
            // Window.GetWindow finds the window that hosts the element; when there is none, the
            // request does nothing.
            Window w = Window.GetWindow(this);
            if (w != null)
                w.Close();
        }

        private void Request_Raised(object sender, GenericInteractionRequestEventArgs e)
        {
            Window w = Window.GetWindow(this);
            switch (e.RequestType)
            {
                case InteractionRequestType.Dialog:
                    ShowDialog(w, e);
                    break;
                case InteractionRequestType.ShowMainTabControl:
                    // Only a MainWindow has MainTab, so in any other window, or without a tab,
                    // this request is ignored. SelectedIndex 0 selects the first tab.
                    MainWindow mw = w as MainWindow;
                    if (mw != null && mw.MainTab != null)
                    {
                        mw.MainTab.Visibility = Visibility.Visible;
                        mw.MainTab.SelectedIndex = 0;
                    }
                    break;
                case InteractionRequestType.HideMainWindow:
                    if (w != null)
                        w.Visibility = Visibility.Collapsed;
                    break;
            }
        }

        private static void ShowDialog(Window owner, GenericInteractionRequestEventArgs e)
        {
            GenericDialog dialog = new GenericDialog();
            dialog.DataContext = e.Content;
            dialog.Title = string.IsNullOrEmpty(e.Title) ? App.AppTitle : e.Title;
            // The dialog is owned by and centred on its window only when that window is visible.
            // Otherwise, for example after HideMainWindow has collapsed the main window, it gets
            // no owner and is centred on the screen.
            if (owner != null && owner.IsVisible)
            {
                dialog.Owner = owner;
                dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            else
            {
                dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }

            ViewModelBase content = e.Content as ViewModelBase;
            if (content != null)
            {
                // When the content view model raises its CloseNotification, the dialog closes. The
                // handler is removed once the dialog has closed, so the view model no longer
                // refers to the dialog.
                EventHandler<GenericInteractionRequestEventArgs> close = (s, a) => dialog.Close();
                content.CloseNotification.Raised += close;
                dialog.Closed += (s, a) => content.CloseNotification.Raised -= close;
            }
            // ShowDialog blocks until the dialog closes, which is why Raise returns only
            // afterwards; Show returns at once.
            if (e.Modality == ModalityType.Global)
                dialog.ShowDialog();
            else
                dialog.Show();
        }
    }
}
