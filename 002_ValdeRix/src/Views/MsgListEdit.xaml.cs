/*
 * Code-behind for a window that edits the MessageList held in its DataContext. Messages or
 * resources dropped on the list are added to it, while those dropped on the edit dock become the
 * list's message in edition. A Validation.ErrorEvent handler is attached on Loaded and removed on
 * Unloaded; it turns binding exception errors into UIValidationError entries on the view model. On
 * closing, a dirty list is saved or discarded, and after Closed the main window is made visible
 * again. Dragging the horizontal splitter switches Util.ShowAdornersProperty on the edit area's
 * fields, depending on where the splitter sits relative to each field's bottom edge.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;

using ValdeRix.ViewModels;

namespace ValdeRix.Views
{
    public partial class MsgListEdit : Window
    {
        private const double Slider_Adjust = 10.0;
        /// <summary>
        /// Backing field for AdjustSliderCalled; it starts false and in this class is only ever set
        /// to true.
        /// </summary>
        private bool m_AdjustSliderCalled = false;
        private double SliderInitialValue;
        public bool AdjustSliderCalled { get { return m_AdjustSliderCalled; } private set { m_AdjustSliderCalled = value; } }

        /// <summary>
        /// The Loaded and Unloaded handlers are wired after InitializeComponent, so the named
        /// elements they use (LstMessages, DockMessageArea, MessageEditArea) exist before Loaded
        /// runs.
        /// </summary>
        public MsgListEdit()
        {
            InitializeComponent();
            this.Unloaded += new RoutedEventHandler(ControlBase_Unloaded);
            this.Loaded += new RoutedEventHandler(ControlBase_Loaded);
        }

        /// <summary>
        /// Clears MainWindow.HiddenByMsgListEdit and sets the main window's Visibility to Visible,
        /// so the main window returns once this editor has closed.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            string DataContextType = this.DataContext.GetType().Name;
            MainWindow.HiddenByMsgListEdit = false;
            MainWindow.Instance.Visibility = Visibility.Visible;
        }

        private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {}
        /// <summary>
        /// Registered with handledEventsToo, so it also sees Validation.Error events that
        /// descendants have already marked handled. For an ExceptionValidationRule error it builds
        /// one message from all such errors on the source element and adds or removes a
        /// UIValidationError on the view model. That entry is keyed by the bound item's ToString()
        /// and the property's friendly name.
        /// </summary>
        private void ExceptionValidationErrorHandler(object sender, RoutedEventArgs e)
        {
            ValidationErrorEventArgs args = (ValidationErrorEventArgs)e;
            ViewModelBase viewModel = this.DataContext as ViewModelBase;
            BindingExpression be = (BindingExpression)args.Error.BindingInError;
            // A binding without a data item has no owner to key the error by, so the event is
            // ignored.
            if (be.DataItem == null) { return; }

            string ownerId = be.DataItem.ToString();
            string propName = be.ParentBinding.Path.Path;
            propName = viewModel.GetPropertyFriendlyName(propName);
            StringBuilder sbMsg = new StringBuilder(1024);

            if (args.Error.RuleInError is ExceptionValidationRule)
            {
                if (viewModel != null)
                {
                    // GetErrors returns every current error on the element, so the message covers
                    // each exception-rule error, not only the one in args. For example, two errors
                    // give two lines, each starting with "<name> tem erro ".
                    foreach (ValidationError err in Validation.GetErrors((DependencyObject)args.OriginalSource))
                    {
                        if (err.RuleInError is ExceptionValidationRule)
                        {
                            sbMsg.AppendFormat("{0} tem erro ", propName);
                            // When the exception has an inner exception, that inner message is
                            // used; otherwise the text comes from ErrorContent.
                            if (err.Exception == null || err.Exception.InnerException == null)
                                sbMsg.AppendLine(err.ErrorContent.ToString());
                            else
                                sbMsg.AppendLine(err.Exception.InnerException.Message);
                        }
                    }
                    // Added stores the combined message and Removed drops the entry for this owner
                    // and property. Any other action is reported through Util.ThrowProcError,
                    // together with the current file line number.
                    switch (args.Action)
                    {
                        case ValidationErrorEventAction.Added:
                            viewModel.AddUIValidationError(new UIValidationError(ownerId, propName, sbMsg.ToString()));
                            break;
                        case ValidationErrorEventAction.Removed:
                            viewModel.RemoveUIValidationError(ownerId, propName);
                            break;
                        default:
                            Util.ThrowProcError(new StackFrame(0, true).GetFileLineNumber(),
                                new ArgumentOutOfRangeException("Action", args.Action,
                                "Action value was not programmed."), MethodInfo.GetCurrentMethod());
                            break;
                    }
                }
            }
            else
            {
                // For an error from any rule other than ExceptionValidationRule, an Added event
                // clears a stored exception entry for the same owner and property.
                if (args.Action == ValidationErrorEventAction.Added)
                    viewModel.RemoveUIValidationError(ownerId, propName);
            }
        }
        /// <summary>
        /// Holds the exact delegate passed to AddHandler, so Unloaded can give the same instance to
        /// RemoveHandler.
        /// </summary>
        private RoutedEventHandler _objErrorEventRoutedEventHandler;

        /// <summary>
        /// Attaches the validation handler, the drag-and-drop handlers of the list and the dock,
        /// and the edit area's size handler. An exception here is shown through
        /// Util.ShowEventHandlerError instead of leaving the event handler.
        /// </summary>
        private void ControlBase_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                _objErrorEventRoutedEventHandler = new RoutedEventHandler(ExceptionValidationErrorHandler);
                this.AddHandler(Validation.ErrorEvent, _objErrorEventRoutedEventHandler, true);
                LstMessages.PreviewDragEnter += LstMessages_PreviewDragEnter;
                LstMessages.PreviewDrop += LstMessages_PreviewDrop;
                DockMessageArea.Drop += DockMessageArea_Drop;
                DockMessageArea.DragEnter += DockMessageArea_DragEnter;
                DockMessageArea.DragOver += DockMessageArea_DragOver;
                MessageEditArea.DesiredSizeChanged += MessageEditArea_DesiredSizeChanged;
            }
            catch (Exception ex)
            {
                Util.ShowEventHandlerError(ex, MethodInfo.GetCurrentMethod());
            }
        }

        /// <summary>
        /// If the shared MessageListsExhibitor is still playing a message test, that test is
        /// cancelled before the validation handler is detached.
        /// </summary>
        private void ControlBase_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (App.MainModel.MessageListsExhibitor.PlayingMessageInTest)
                {
                    App.MainModel.MessageListsExhibitor.CancelTest();
                }
                this.RemoveHandler(Validation.ErrorEvent, _objErrorEventRoutedEventHandler);
                _objErrorEventRoutedEventHandler = null;
            }
            catch (Exception ex)
            {
                Util.ShowEventHandlerError(ex, MethodInfo.GetCurrentMethod());
            }
        }

        /// <summary>
        /// Sets the second row of GridContent to the edit area's desired height, so the row follows
        /// the content each time its desired size changes.
        /// </summary>
        private void MessageEditArea_DesiredSizeChanged(object sender, EventArgs e)
        {
            this.GridContent.RowDefinitions[1].Height = new GridLength(this.MessageEditArea.DesiredSize.Height);
        }

       /// <summary>
       /// While the horizontal splitter is dragged, takes the fields of MessageEditArea that belong
       /// to the type of the message in edition. Each field's adorner visibility is then set from
       /// the splitter's top position. Nothing happens when no message is in edition or the sender
       /// is not a GridSplitter.
       /// </summary>
       private void HorizontalSplitter_DragDelta(object sender, DragDeltaEventArgs e)
        {
            try
            {
                MessageList ml = (MessageList)this.DataContext;
                Message dc = ml.MessageInEdition;
                if (dc != null)
                {
                    GridSplitter gs = (sender as GridSplitter);
                    if (gs != null)
                    {
                        // The splitter's origin is translated into window coordinates, the same
                        // space SetShowAdorners uses for each field's bottom edge.
                        Point ptTopSplitter = gs.TranslatePoint(new Point(0, 0), this);
                        // Message types with no case here leave all adorners as they are.
                        switch (dc.Type)
                        {
                            case MsgType.Composite:
                                if (this.MessageEditArea.lblImage1 != null)
                                    SetShowAdorners(ptTopSplitter, this.MessageEditArea.lblImage1);
                                if (this.MessageEditArea.lblImage2 != null)
                                    SetShowAdorners(ptTopSplitter, this.MessageEditArea.lblImage2);
                                if (this.MessageEditArea.txtAdornerMsg1 != null)
                                    SetShowAdorners(ptTopSplitter, this.MessageEditArea.txtAdornerMsg1);
                                if (this.MessageEditArea.txtAdornerMsg2 != null)
                                    SetShowAdorners(ptTopSplitter, this.MessageEditArea.txtAdornerMsg2);
                                if (this.MessageEditArea.txtAdornerSnd != null)
                                    SetShowAdorners(ptTopSplitter, this.MessageEditArea.txtAdornerSnd);
                                break;
                            case MsgType.Sound:
                                if (this.MessageEditArea.txtTitle != null)
                                    SetShowAdorners(ptTopSplitter, this.MessageEditArea.txtTitle);
                                if (this.MessageEditArea.txtRepeticoes != null)
                                    SetShowAdorners(ptTopSplitter, this.MessageEditArea.txtRepeticoes);
                                if (this.MessageEditArea.txtPausaAntes != null)
                                    SetShowAdorners(ptTopSplitter, this.MessageEditArea.txtPausaAntes);
                                if (this.MessageEditArea.txtPausaApos != null)
                                    SetShowAdorners(ptTopSplitter, this.MessageEditArea.txtPausaApos);
                                break;
                            case MsgType.Image:
                                if (this.MessageEditArea.Image1 != null)
                                    SetShowAdorners(ptTopSplitter, this.MessageEditArea.Image1);
                                break;
                            case MsgType.Text:
                                if (this.MessageEditArea.txtMsg1 != null)
                                    SetShowAdorners(ptTopSplitter, this.MessageEditArea.txtMsg1);
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Util.ShowEventHandlerError(ex, MethodInfo.GetCurrentMethod());
            }
        }
        /// <summary>
        /// Sets ShowAdorners to false when the splitter's Y lies above the field's bottom edge in
        /// window coordinates, and to true otherwise. Example: with the splitter at Y=300, a field
        /// whose bottom is at 320 gets false, and one whose bottom is at 280 gets true.
        /// </summary>
        private void SetShowAdorners(Point p, FrameworkElement cnt)
        {
            Point ptBottom = cnt.TranslatePoint(new Point(0, cnt.ActualHeight), this);
            if (p.Y < ptBottom.Y)
                cnt.SetValue(Util.ShowAdornersProperty, false);
            else
                cnt.SetValue(Util.ShowAdornersProperty, true); 
        }

        /// <summary>
        /// Only a list with IsDirty or IsChildChanged set leads to a prompt. If the list is author
        /// content from an AuthorId other than the one in Settings.Instance, the edit is cancelled
        /// without asking and the window closes. Otherwise Yes saves, No cancels the edit, and
        /// Cancel keeps the window open. A clean list only has any pending edit cancelled.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            MessageList ml = this.DataContext as MessageList;
            if (ml != null)
            {
                if (ml.IsDirty || ml.IsChildChanged)
                {
                    if (ml.IsAuthorData && ((IAuthorData)ml).AuthorId != ((IAuthorData)Settings.Instance).AuthorId)
                    {
                        Util.MessageBox("Alterações nesta programação não podem ser salvas por ser conteúdo de autor.", "Lorsavan ValdeRix 4.0",
                            MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.Cancel);
                        if (ml.InEdition)
                            ml.CancelEdit();
                        return;
                    }
                    switch (Util.MessageBox("Deseja salvar as alterações nesta programação?", App.AppTitle,
                        MessageBoxButton.YesNoCancel, MessageBoxImage.Question, MessageBoxResult.Cancel))
                    {
                        case MessageBoxResult.Yes:
                            // If saving throws, the error is shown and closing is cancelled, so
                            // the unsaved changes stay in the open window.
                            try { ml.Save(true, false); }
                            catch (Exception ex)
                            { Util.ShowEventHandlerError(ex, MethodInfo.GetCurrentMethod()); e.Cancel = true; }
                            break;
                        case MessageBoxResult.No:
                            ml.CancelEdit();
                            break;
                        case MessageBoxResult.Cancel:
                            e.Cancel = true;
                            break;
                    }
                }
                else
                {
                    if (ml.InEdition)
                        ml.CancelEdit();
                }
            }
        }

        /// <summary>
        /// Mouse.OverrideCursor applies to the whole application, so each matching MouseLeave sets
        /// it back to null.
        /// </summary>
        private void VerticaSplitter_MouseEnter(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.SizeWE;
        }

        private void VerticaSplitter_MouseLeave(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = null;
        }

        private void HorizontalSplitter_MouseEnter(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.SizeNS;
        }

        private void HorizontalSplitter_MouseLeave(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// Assumes DataContext is a MessageList. Any change of the message type selection clears
        /// its MessageInEdition.
        /// </summary>
        private void CbMsgType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ((MessageList)this.DataContext).MessageInEdition = null;
        }

        /// <summary>
        /// Starting a new message clears the category selection by setting SelectedIndex to -1.
        /// </summary>
        private void btnNewMsg_Click(object sender, RoutedEventArgs e)
        {
            this.CbCategory.SelectedIndex = -1;
        }

        /// <summary>
        /// A drag without "Message" or "Resource" data is marked as not droppable; otherwise the
        /// effects set by the drag source are left unchanged.
        /// </summary>
        private void LstMessages_PreviewDragEnter(object sender, DragEventArgs e)
        {
            bool dataMessage = e.Data.GetDataPresent("Message");
            bool dataResource = e.Data.GetDataPresent("Resource");

            if (!(dataMessage || dataResource))
                e.Effects = DragDropEffects.None;
        }       
        /// <summary>
        /// On a drop onto the list, a Message is copied and a Resource becomes a new message, both
        /// appended with InMsgArea false. A message dropped on its own item is ignored.
        /// </summary>
        private void LstMessages_PreviewDrop(object sender, DragEventArgs e)
        {
            try
            {
                if (e.Data.GetDataPresent("Message"))  //Source is Message
                {
                    Message dmd = e.Data.GetData("Message") as Message;
                    if (((FrameworkElement)sender).DataContext == dmd) //Drop target is same of dragging object
                        return;
                    this.HandleDropMessage(sender, dmd);
                }
                else if (e.Data.GetDataPresent("Resource"))  //Source is Resource
                {
                    ResourceBase dmd = e.Data.GetData("Resource") as ResourceBase;
                    this.HandleDropResource(sender, dmd);
                }
            }
            catch (Exception ex)
            {
                Util.ShowEventHandlerError(ex, MethodInfo.GetCurrentMethod());
            }
        }
        /// <summary>
        /// Copies the dropped message into the list or, when InMsgArea is true, into the edit area.
        /// In list mode a message whose Key the list already holds, or that is invalid, is refused;
        /// in edit-area mode both checks are skipped. Author content from another AuthorId is
        /// always refused.
        /// </summary>
        private void HandleDropMessage(object sender, Message m, bool InMsgArea = false)
        {
            MessageList ml = this.DataContext as MessageList;
            if (ml.IsAuthorData && ((IAuthorData)ml).AuthorId != ((IAuthorData)Settings.Instance).AuthorId)
            {
                Util.MessageBox("Alterações nesta programação não podem ser feitas por ser conteúdo de autor.", "Lorsavan ValdeRix 4.0",
                    MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.Cancel);
                return;
            }
            if (ml.LookForMessage(m.Key) != null && !InMsgArea)
            {
                Util.MessageBox("Esta mensagem já está contida na programação.", "Lorsavan ValdeRix 4.0",
                    MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.Cancel);
                // The dropped message is marked selected before the drop is refused.
                m.IsSelected = true;
                return;
            }
            if (!m.IsValid && !InMsgArea)
            {
                Util.MessageBox("A mensagem contém dados inválidos e não pode ser incluída na programação.", "Lorsavan ValdeRix 4.0",
                    MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.Cancel);
                return;
            }
            // The deep copy is the object that gets edited and added, so the dragged source stays
            // unchanged.
            Message newm = Util.DeepCopy<Message>(m);
            // In list mode a valid copy with an open edit is committed before it is added. In
            // edit-area mode the open edit is kept, and an edit is begun if none is open.
            if (newm.InEdition && newm.IsValid && !InMsgArea)
            {
                newm.ApplyEdit();
            }
            newm.Parent = ml;
            // A fresh Guid with its dashes removed (36 characters become 32) gives the copy its
            // own Key, so LookForMessage does not match it to the source.
            newm.Key = Guid.NewGuid().ToString().Replace("-", "");
            // Ordinal equals the current count, so the copy goes last; a list of 3 messages gives
            // Ordinal 3.
            newm.Ordinal = ml.Messages.Count;
            newm.MarkNew(true);
            if (!InMsgArea)
                ml.AddMessage(newm);
            else
            {
                if (!newm.InEdition) newm.BeginEdit();
                ml.MessageInEdition = newm;
            }

            // Makes WPF query CanExecute again, because the list or the message in edition changed
            // outside command routing.
            CommandManager.InvalidateRequerySuggested();
        }
        /// <summary>
        /// Builds a new message from a dropped resource: Text from TextResource, Image from
        /// ImageResource, Sound from SoundResource, and CompositeMessage from CompositeResource. A
        /// DictionaryItemResource also becomes a CompositeMessage, with Word and Translation as its
        /// two texts. Invalid resources and resource types not listed here add nothing. Each new
        /// message gets Ordinal equal to the count, is marked new, and is then either added or
        /// begun as MessageInEdition.
        /// </summary>
        private void HandleDropResource(object sender, ResourceBase r, bool InMsgArea = false)
        {
            MessageList ml = this.DataContext as MessageList;
            if (ml == null) return;
            if (ml.IsAuthorData && ((IAuthorData)ml).AuthorId != ((IAuthorData)Settings.Instance).AuthorId)
            {
                Util.MessageBox("Alterações nesta programação não podem ser feitas por ser conteúdo de autor.", "Lorsavan ValdeRix 4.0",
                    MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.Cancel);
                return;
            }

            if (r is TextResource)
            {
                if (!r.IsValid) return;
                Text t = new Text();
                t.MessageText = ((TextResource)r).Message;
                t.Ordinal = ml.Messages.Count;
                t.MarkNew(true);
                if (!InMsgArea)
                    ml.AddMessage(t);
                else
                {
                    t.BeginEdit();
                    ml.MessageInEdition = t;
                }
            }
            else if (r is ImageResource)
            {
                if (!r.IsValid) return;
                ViewModels.Image img = new ViewModels.Image();
                img.SourceBytes = ((ImageResource)r).ImageData;
                img.Ordinal = ml.Messages.Count;
                img.MarkNew(true);
                if (!InMsgArea)
                    ml.AddMessage(img);
                else
                {
                    img.BeginEdit();
                    ml.MessageInEdition = img;
                }
            }
            else if (r is SoundResource)
            {
                if (!r.IsValid) return;
                Sound snd = new Sound();
                snd.Title = ((SoundResource)r).Title;
                snd.SoundBytes = ((SoundResource)r).SoundData;
                snd.SoundIsMp3 = ((SoundResource)r).SoundIsMp3;
                snd.Ordinal = ml.Messages.Count;
                snd.MarkNew(true);
                if (!InMsgArea)
                    ml.AddMessage(snd);
                else
                { 
                    snd.BeginEdit();
                    ml.MessageInEdition = snd;
                }
            }
            else if (r is CompositeResource)
            {
                if (!r.IsValid) return;
                CompositeMessage cm = new CompositeMessage();
                CompositeResource cr = r as CompositeResource;
                cm.TextMessage1 = cr.TextMessage1;
                cm.TextMessage2 = cr.TextMessage2;
                cm.Image1Bytes = cr.Image1Bytes;
                cm.Image2Bytes = cr.Image2Bytes;
                cm.AssociationIcon = cr.AssociationIcon;
                cm.SoundBytes = cr.SoundBytes;
                cm.SoundIsMp3 = ((CompositeResource)r).SoundIsMp3;
                cm.Ordinal = ml.Messages.Count;
                cm.MarkNew(true);
                if (!InMsgArea)
                    ml.AddMessage(cm);
                else
                {
                    cm.BeginEdit();
                    ml.MessageInEdition = cm;
                }
            }
            else if (r is DictionaryItemResource)
            {
                if (!r.IsValid) return;
                CompositeMessage cm = new CompositeMessage();
                cm.TextMessage1 = ((DictionaryItemResource)r).Word;
                cm.TextMessage2 = ((DictionaryItemResource)r).Translation;
                cm.Ordinal = ml.Messages.Count;
                cm.MarkNew(true);
                if (!InMsgArea)
                    ml.AddMessage(cm);
                else
                {
                    cm.BeginEdit();
                    ml.MessageInEdition = cm;
                }
            }
        }

        /// <summary>
        /// Uses the same acceptance rule as the list: the drag must carry "Message" or "Resource"
        /// data.
        /// </summary>
        private void DockMessageArea_DragEnter(object sender, DragEventArgs e)
        {
            bool dataMessage = e.Data.GetDataPresent("Message");
            bool dataResource = e.Data.GetDataPresent("Resource");

            if (!(dataMessage || dataResource))
                e.Effects = DragDropEffects.None;
        }
        /// <summary>
        /// Works like the list drop but passes InMsgArea true, so the result becomes the message in
        /// edition instead of being added to the list.
        /// </summary>
        private void DockMessageArea_Drop(object sender, DragEventArgs e)
        {
            try
            {
                if (e.Data.GetDataPresent("Message"))  //Source is Message
                {
                    Message dmd = e.Data.GetData("Message") as Message;
                    if (((FrameworkElement)sender).DataContext == dmd) //Drop target is same of dragging object
                        return;
                    this.HandleDropMessage(sender, dmd, true);
                }
                else if (e.Data.GetDataPresent("Resource"))  //Source is Resource
                {
                    ResourceBase dmd = e.Data.GetData("Resource") as ResourceBase;
                    this.HandleDropResource(sender, dmd, true);
                }
            }
            catch (Exception ex)
            {
                Util.ShowEventHandlerError(ex, MethodInfo.GetCurrentMethod());
            }
        }
        /// <summary>
        /// Marking DragOver handled stops it from reaching handlers further up the route that are
        /// not registered for handled events.
        /// </summary>
        private void DockMessageArea_DragOver(object sender, DragEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Checking this box clears the category selection, in the same way as starting a new
        /// message.
        /// </summary>
        private void SalvarNoEstoque_Checked(object sender, RoutedEventArgs e)
        {
            this.CbCategory.SelectedIndex = -1;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void AdjustExceptional()
        {
        }

        /// <summary>
        /// Only the first focus changes anything, by setting AdjustSliderCalled; later focus events
        /// leave it true.
        /// </summary>
        private void txtMsgListTitle_GotFocus(object sender, RoutedEventArgs e)
        {
            if (!AdjustSliderCalled)
            {
                AdjustSliderCalled = true;
            }
        }
    }
}
