/*
 * Keeps one shared view model for the resource screens. It holds three sorted lists of language
 * pairs read from the resource database, a lazily loaded category list, four lazily built resource
 * trees, the items chosen from the pair lists, and commands to delete a resource or import a
 * backup. A list reloads when it is read and its bit is set in UpdatesNeeded; the getter or
 * UpdateLists clears that bit after rebuilding. The pair getters, LoadCategories and DoImports
 * each open App.ResConnection themselves and close it in a finally block, so the connection must
 * be closed when they are called. DoImports restores a backup into a temporary database file and
 * merges dictionaries, pair tables, categories and then resources, copying only rows whose Key is
 * not already present.
 */
namespace ValdeRix.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Data;
    using System.Data.OleDb;
    using System.IO;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Data;
    using ValdeRix.Commands;
    using Microsoft.Win32;

    /// <summary>
    /// Holds the shared resource lists, language pairs, dictionaries and
    /// the commands to delete resources and import backup data.
    /// </summary>
    public class Stock : ViewModelBase
    {
        #region Constructors

        /// <summary>
        /// The command objects are built once in the constructor, and NonSerialized keeps them out
        /// of binary serialization of this object.
        /// </summary>
        [NonSerialized]
        private RelayCommand commandDeleteResource;
        /// <summary>
        /// The sole instance, created on the first read of Instance outside designer mode.
        /// </summary>
        private static Stock m_Instance;
        /// <summary>
        /// Bit flags naming the lists that must be rebuilt, and a bit is cleared only after its
        /// list is reloaded. Example: with Categories and DicLanguages set, reading Categories
        /// reloads it and leaves only DicLanguages set.
        /// </summary>
        private UpdateStockLists m_UpdatesNeeded;
        /// <summary>
        /// Null until Categories is first read; UpdateLists sets it back to null so that the next
        /// read reloads it.
        /// </summary>
        private ListCollectionView m_Categories;
        /// <summary>
        /// Views over their own ObservableCollection&lt;SubjectPair&gt;, filled on demand by the
        /// matching getters. The view objects are never replaced, so bindings made to them keep
        /// working across reloads.
        /// </summary>
        private ListCollectionView dicLanguages;
        private ListCollectionView idiomLanguages;
        private ListCollectionView subjects;
        /// <summary>
        /// Resource trees built lazily by their getters and replaced wholesale by UpdateLists.
        /// </summary>
        private TextResources textResources;
        private CompositeResources m_CompositeResources;
        private ImageResources m_ImageResources;
        private SoundResources m_SoundResources;
        /// <summary>
        /// Selection targets: m_SelectedIdiomDictionary is filled from the dicLanguages selection
        /// and m_SelectedIdiomList from the idiomLanguages selection, while
        /// m_SelectedSubjectDictionary changes only through its property.
        /// </summary>
        private Dictionary m_SelectedIdiomDictionary;
        private Dictionary m_SelectedSubjectDictionary;
        private IdiomList m_SelectedIdiomList;
        [NonSerialized]
        private RelayCommand commandImportResources;
 
        /// <summary>
        /// Prevents a default instance of the Stock class from being created.
        /// </summary>
        private Stock()
        {
            //
            // Creates the collections to receive the data.
            //
            
            MyCollectionViewSource<SubjectPair> cSub = new MyCollectionViewSource<SubjectPair>();
            // Each of the three views wraps a fresh source collection and sorts by Subject1 then
            // Subject2, so the order in which the queries add rows does not affect display order.
            this.dicLanguages = new ListCollectionView(cSub.Source);
            this.dicLanguages.SortDescriptions.Add(new SortDescription("Subject1", ListSortDirection.Ascending));
            this.dicLanguages.SortDescriptions.Add(new SortDescription("Subject2", ListSortDirection.Ascending));
            (this.dicLanguages.SourceCollection as ObservableCollection<SubjectPair>).CollectionChanged += OnDicLanguagesCollectionViewChanged;
            // Moving the selection in this view rebuilds SelectedIdiomDictionary in
            // OnDicLanguagesCurrentChanged.
            this.dicLanguages.CurrentChanged += OnDicLanguagesCurrentChanged;
            // Import can always run; delete is enabled only for the five resource types that
            // CanExecute_CommandDeleteResource accepts.
            this.commandImportResources = new RelayCommand(CommandImportResources_Executed, CanExecute_CommandImportResources);
            this.commandDeleteResource = new RelayCommand(CommandDeleteResource_Executed, CanExecute_CommandDeleteResource);
            // cSub is reused only to produce a source; each new instance yields a separate
            // collection, so the three views share no items.
            cSub = new MyCollectionViewSource<SubjectPair>();
            this.subjects = new ListCollectionView(cSub.Source);
            this.subjects.SortDescriptions.Add(new SortDescription("Subject1", ListSortDirection.Ascending));
            this.subjects.SortDescriptions.Add(new SortDescription("Subject2", ListSortDirection.Ascending));
            (this.subjects.SourceCollection as ObservableCollection<SubjectPair>).CollectionChanged += OnSubjectsCollectionViewChanged;
            // Both Subjects handlers are empty, so selecting a subject pair changes no other
            // state.
            this.subjects.CurrentChanged += OnSubjectsCurrentChanged;

            cSub = new MyCollectionViewSource<SubjectPair>();
            this.idiomLanguages = new ListCollectionView(cSub.Source);
            this.idiomLanguages.SortDescriptions.Add(new SortDescription("Subject1", ListSortDirection.Ascending));
            this.idiomLanguages.SortDescriptions.Add(new SortDescription("Subject2", ListSortDirection.Ascending));
            (this.idiomLanguages.SourceCollection as ObservableCollection<SubjectPair>).CollectionChanged += this.OnIdiomLanguagesCollectionViewChanged;
            // Moving the selection here rebuilds SelectedIdiomList in
            // OnIdiomLanguagesCurrentChanged.
            this.idiomLanguages.CurrentChanged += OnIdiomLanguagesCurrentChanged;
        }
        #endregion

        #region Commands

        public RelayCommand CommandDeleteResource
        {
            get
            {
                // Returns the same RelayCommand for the life of the instance; the item to delete
                // arrives as the command parameter.
                return this.commandDeleteResource;
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// Returns the unique instance from class.
        /// </summary>
        public static Stock Instance
        {
            get
            {
                // In designer mode no instance is created, and the getter returns null unless one
                // already exists.
                if (!Util.IsInDesignerMode)
                {
                    // Created on first access; every later read returns the same object.
                    if (m_Instance == null)
                    {
                        m_Instance = new Stock();
                    }
                }

                return m_Instance;
            }
        }

        public UpdateStockLists UpdatesNeeded
        {
            get
            {
                return this.m_UpdatesNeeded;
            }

            set
            {
                // Notifies only on a real change, so clearing a bit that was already clear raises
                // no event.
                if (this.m_UpdatesNeeded != value)
                {
                    this.m_UpdatesNeeded = value;
                    this.OnPropertyChanged("UpdatesNeeded");
                }
            }
        }
                
        /// <summary>
        /// Returns the collections of the resources categories.
        /// </summary>
        public ListCollectionView Categories
        {
            get
            {
                // Reloads when nothing is loaded yet or the Categories bit is set. LoadCategories
                // assigns through the setter, so listeners get a change notification, and the bit
                // is cleared only after the load returns.
                if ((this.m_Categories == null) || (this.UpdatesNeeded & UpdateStockLists.Categories) != 0)
                {
                    this.LoadCategories();
                    this.UpdatesNeeded &= ~UpdateStockLists.Categories;
                }

                return this.m_Categories;
            }

            set
            {
                if (this.m_Categories != value)
                {
                    this.m_Categories = value;
                    this.OnPropertyChanged("Categories");
                }
            }
        }

        /// <summary>
        /// Returns the collections of the dictionaries languages.
        /// </summary>
        public ListCollectionView DicLanguages
        {
            get
            {
                // The language pairs are queried when the view is empty or the DicLanguages flag
                // is set. Rows from the query replace those in the existing source collection.
                if ((this.dicLanguages.Count == 0) || (this.UpdatesNeeded & UpdateStockLists.DicLanguages) != 0)
                {
                    // Open sits outside the try block, so an exception from Open propagates
                    // directly and leaves both the list and the flag untouched.
                    App.ResConnection.Open();
                    OleDbDataReader rd;
                    // Pairs each ii row with two KKK rows, one reached through IdL and one through
                    // IdR, by joining two derived tables on ii.Id; both KKK rows must have
                    // IsTranslation true. Example: an ii row with IdL 2 and IdR 9 yields one pair,
                    // KKK row 2 on the left and row 9 on the right, named from column dd.
                    string sSubj = "Select L1.IdL1, L1.Language1,L2.IdL2, L2.Language2 From " +
                                        "(Select i.Id, K.Id As IdL1, K.dd As Language1 From KKK as K, ii as i Where K.IsTranslation=True And K.Id = i.IdL) As L1," +
                                        " (Select i.Id,K.Id As IdL2, K.dd As Language2 From KKK as K, ii as i Where K.IsTranslation=True And K.Id = i.IdR) As L2 " +
                                        "Where L1.Id = L2.Id";
                    OleDbCommand cmd;

                    try
                    {
                        cmd = new OleDbCommand(sSubj, App.ResConnection as OleDbConnection);
                        cmd.CommandType = CommandType.Text;
                        // The source is cleared only after the reader has opened, so a failing
                        // query keeps the previous rows.
                        rd = cmd.ExecuteReader();
                        (this.dicLanguages.SourceCollection as ObservableCollection<SubjectPair>).Clear();
                        // Each row becomes one SubjectPair. If the query returns no rows, Count
                        // stays 0 and the next read queries again.
                        while (rd.Read())
                        {
                            SubjectPair SPair = new SubjectPair();
                            // Columns are located by name through GetOrdinal, so the order of the
                            // select list does not matter; a null language name makes GetString
                            // throw into the catch.
                            SPair.Subject1 = rd.GetString(rd.GetOrdinal("Language1"));
                            SPair.IdSubject1 = rd.GetInt32(rd.GetOrdinal("IdL1"));
                            SPair.Subject2 = rd.GetString(rd.GetOrdinal("Language2"));
                            SPair.IdSubject2 = rd.GetInt32(rd.GetOrdinal("IdL2"));
                            (this.dicLanguages.SourceCollection as ObservableCollection<SubjectPair>).Add(SPair);
                        }
                        rd.Close();
                        // Reached only after every row has been read; an exception skips it, so
                        // the next read retries the query.
                        this.UpdatesNeeded &= ~UpdateStockLists.DicLanguages;
                    }
                    catch (Exception ex)
                    {
                        // The exception is passed to Util.ThrowProcError together with this
                        // getter's method info.
                        Util.ThrowProcError(ex, MethodInfo.GetCurrentMethod());
                    }
                    finally
                    {
                        // Closing in the finally block releases the shared connection for the next
                        // caller whether or not the query succeeded.
                        if (App.ResConnection.State == System.Data.ConnectionState.Open)
                        {
                            App.ResConnection.Close();
                        }
                    }
                }
                // Always the same view instance; only the contents of its source change.
                return this.dicLanguages;
            }
        }

        /// <summary>
        /// Returns the collections of the saying languages.
        /// </summary>
        public ListCollectionView IdiomLanguages
        {
            get
            {
                // Same load pattern as DicLanguages, driven by the IdiomLanguages bit.
                if ((this.idiomLanguages.Count == 0) || (this.UpdatesNeeded & UpdateStockLists.IdiomLanguages) != 0)
                {
                    App.ResConnection.Open();
                    OleDbDataReader rd;
                    // Identical to the DicLanguages query except that the pairs come from iiwks
                    // instead of ii.
                    string sSubj = "Select L1.IdL1, L1.Language1,L2.IdL2, L2.Language2 From " +
                                        "(Select i.Id, K.Id As IdL1, K.dd As Language1 From KKK as K, iiwks as i Where K.IsTranslation=True And K.Id = i.IdL) As L1," +
                                        " (Select i.Id,K.Id As IdL2, K.dd As Language2 From KKK as K, iiwks as i Where K.IsTranslation=True And K.Id = i.IdR) As L2 " +
                                        "Where L1.Id = L2.Id";
                    OleDbCommand cmd;

                    try
                    {
                        cmd = new OleDbCommand(sSubj, App.ResConnection as OleDbConnection);
                        cmd.CommandType = CommandType.Text;
                        rd = cmd.ExecuteReader();
                        (this.idiomLanguages.SourceCollection as ObservableCollection<SubjectPair>).Clear();
                        while (rd.Read())
                        {
                            SubjectPair SPair = new SubjectPair();
                            SPair.Subject1 = rd.GetString(rd.GetOrdinal("Language1"));
                            SPair.IdSubject1 = rd.GetInt32(rd.GetOrdinal("IdL1"));
                            SPair.Subject2 = rd.GetString(rd.GetOrdinal("Language2"));
                            SPair.IdSubject2 = rd.GetInt32(rd.GetOrdinal("IdL2"));
                            (this.idiomLanguages.SourceCollection as ObservableCollection<SubjectPair>).Add(SPair);
                        }
                        rd.Close();
                        // Cleared only after a full read, as in DicLanguages.
                        this.UpdatesNeeded &= ~UpdateStockLists.IdiomLanguages;
                    }
                    catch (Exception ex)
                    {
                        Util.ThrowProcError(ex, MethodInfo.GetCurrentMethod());
                    }
                    finally
                    {
                        if (App.ResConnection.State == System.Data.ConnectionState.Open)
                        {
                            App.ResConnection.Close();
                        }
                    }
                } 
                
                return this.idiomLanguages;
            }
        }

        /// <summary>
        /// Returns the collections of the subjects languages.
        /// </summary>
        public ListCollectionView Subjects
        {
            get
            {
                if ((this.subjects.Count == 0) || (this.UpdatesNeeded & UpdateStockLists.Subjects) != 0)
                {
                    App.ResConnection.Open();
                    OleDbDataReader rd;
                    // Unlike the other two lists, this query requires IsTranslation false on the
                    // left side and true on the right, both read through iiwks. Example: an iiwks
                    // row whose IdL points at a KKK row with IsTranslation false and whose IdR
                    // points at one with true appears here, and IdiomLanguages excludes that same
                    // row.
                    string sSubj = "Select L1.IdL1, L1.Language1,L2.IdL2, L2.Language2 From " +
                                        "(Select i.Id, K.Id As IdL1, K.dd As Language1 From KKK as K, iiwks as i Where K.IsTranslation=False And K.Id = i.IdL) As L1," +
                                        " (Select i.Id,K.Id As IdL2, K.dd As Language2 From KKK as K, iiwks as i Where K.IsTranslation=True And K.Id = i.IdR) As L2 " +
                                        "Where L1.Id = L2.Id";
                    OleDbCommand cmd;

                    try
                    {
                        cmd = new OleDbCommand(sSubj, App.ResConnection as OleDbConnection);
                        cmd.CommandType = CommandType.Text;
                        rd = cmd.ExecuteReader();
                        (this.subjects.SourceCollection as ObservableCollection<SubjectPair>).Clear();
                        while (rd.Read())
                        {
                            SubjectPair SPair = new SubjectPair();
                            SPair.Subject1 = rd.GetString(rd.GetOrdinal("Language1"));
                            SPair.IdSubject1 = rd.GetInt32(rd.GetOrdinal("IdL1"));
                            SPair.Subject2 = rd.GetString(rd.GetOrdinal("Language2"));
                            SPair.IdSubject2 = rd.GetInt32(rd.GetOrdinal("IdL2"));
                            (this.subjects.SourceCollection as ObservableCollection<SubjectPair>).Add(SPair);
                        }
                        rd.Close();
                        // Cleared only after a full read; a failure leaves the bit set for a
                        // retry.
                        this.UpdatesNeeded &= ~UpdateStockLists.Subjects;
                    }
                    catch (Exception ex)
                    {
                        Util.ThrowProcError(ex, MethodInfo.GetCurrentMethod());
                    }
                    finally
                    {
                        if (App.ResConnection.State == System.Data.ConnectionState.Open)
                        {
                            App.ResConnection.Close();
                        }
                    }
                }

                return this.subjects;
            }
        }

        /// <summary>
        /// Returns the text resources collection.
        /// </summary>
        public TextResources TextResources
        {
            get
            {
                // Built on first read and expanded so the tree shows its children at once;
                // UpdateLists replaces it through the private setter.
                if (this.textResources == null)
                {
                    this.textResources = new TextResources(null, true);
                    this.textResources.IsExpanded = true;
                }

                return this.textResources;
            }

            // Private, so only this class swaps the tree. With no equality check, every assignment
            // raises a TextResources change.
            private set
            {
                this.textResources = value;
                this.OnPropertyChanged("TextResources");
            }
        }

        /// <summary>
        /// Returns the complex resources collection.
        /// </summary>
        public CompositeResources CompositeResources
        {
            get
            {
                // Same lazy pattern as TextResources, but the public setter notifies only when the
                // reference changes.
                if (this.m_CompositeResources == null)
                {
                    this.m_CompositeResources = new CompositeResources(null, true);
                    this.m_CompositeResources.IsExpanded = true;
                }

                return this.m_CompositeResources;
            }

            set
            {
                if (this.m_CompositeResources != value)
                {
                    this.m_CompositeResources = value;
                    this.OnPropertyChanged("CompositeResources");
                }
            }
        }

        /// <summary>
        /// Returns the image resources collection.
        /// </summary>
        public ImageResources ImageResources
        {
            get
            {
                if (this.m_ImageResources == null)
                {
                    this.m_ImageResources = new ImageResources(null, true);
                    this.m_ImageResources.IsExpanded = true;
                }

                return this.m_ImageResources;
            }

            set
            {
                if (this.m_ImageResources != value)
                {
                    this.m_ImageResources = value;
                    this.OnPropertyChanged("ImageResources");
                }
            }
        }

        /// <summary>
        /// Returns the sound resources collection.
        /// </summary>
        public SoundResources SoundResources
        {
            get
            {
                if (this.m_SoundResources == null)
                {
                    this.m_SoundResources = new SoundResources(null, true);
                    this.m_SoundResources.IsExpanded = true;
                }

                return this.m_SoundResources;
            }

            set
            {
                if (this.m_SoundResources != value)
                {
                    this.m_SoundResources = value;
                    this.OnPropertyChanged("SoundResources");
                }
            }
        }

        /// <summary>
        /// Returns or sets the current language dictionary clection.
        /// </summary>
        public Dictionary SelectedIdiomDictionary
        {
            get { return this.m_SelectedIdiomDictionary; }
            set
            {
                if (this.m_SelectedIdiomDictionary != value)
                {
                    this.m_SelectedIdiomDictionary = value;
                    this.OnPropertyChanged("SelectedIdiomDictionary");
                }
            }
        }

        /// <summary>
        /// Returns or sets the current dictionary clection.
        /// </summary>
        public Dictionary SelectedSubjectDictionary
        {
            get { return this.m_SelectedSubjectDictionary; }
            set
            {
                if (this.m_SelectedSubjectDictionary != value)
                {
                    this.m_SelectedSubjectDictionary = value;
                    this.OnPropertyChanged("SelectedSubjectDictionary");
                }
            }
        }

        /// <summary>
        /// Returns or sets the current saying collection.
        /// </summary>
        public IdiomList SelectedIdiomList
        {
            get { return this.m_SelectedIdiomList; }
            // Assigned by OnIdiomLanguagesCurrentChanged each time the idiom language selection
            // moves.
            set
            {
                if (this.m_SelectedIdiomList != value)
                {
                    this.m_SelectedIdiomList = value;
                    this.OnPropertyChanged("SelectedIdiomList");
                }
            }
        }
        #endregion

        #region Private Logic
        /// <summary>
        /// For each recognized type, asks for confirmation, flags the item deleted, writes it with
        /// Save(false), then removes it from its parent's children. An argument of any other type
        /// does nothing, and any exception is reported through Util.ShowEventHandlerError instead
        /// of escaping the command.
        /// </summary>
        private void CommandDeleteResource_Executed(object args)
        {
 	        try 
	        {
                if(args is TextResource)
                {
                    // The box offers only Yes and No, and any result other than No goes on with
                    // the deletion.
                    if(Util.MessageBox("Tem certeza de que deseja excluir o item selecionado?",
                                   App.AppTitle, MessageBoxButton.YesNo, MessageBoxImage.Asterisk,
                                   MessageBoxResult.Cancel, MessageBoxOptions.None) == MessageBoxResult.No)
                        return;

                    TextResource txtRes = args as TextResource;
                    // Removal from Parent.Children comes after Save, so the item leaves the tree
                    // only if Save returned without throwing.
                    txtRes.MarkDeleted(true);
                    txtRes.Save(false);
                    txtRes.Parent.Children.Remove(txtRes);
                }
                else if(args is ImageResource)
                {
                    if(Util.MessageBox("Tem certeza de que deseja excluir o item selecionado?",
                                   App.AppTitle, MessageBoxButton.YesNo, MessageBoxImage.Asterisk,
                                   MessageBoxResult.Cancel, MessageBoxOptions.None) == MessageBoxResult.No)
                        return;

                    ImageResource imgRes = args as ImageResource;
                    imgRes.MarkDeleted(true);
                    imgRes.Save(false);
                    imgRes.Parent.Children.Remove(imgRes);
                }
                else if(args is SoundResource)
                {
                    if(Util.MessageBox("Tem certeza de que deseja excluir o item selecionado?",
                                   App.AppTitle, MessageBoxButton.YesNo, MessageBoxImage.Asterisk,
                                   MessageBoxResult.Cancel, MessageBoxOptions.None) == MessageBoxResult.No)
                        return;

                    SoundResource sndRes = args as SoundResource;
                    sndRes.MarkDeleted(true);
                    sndRes.Save(false);
                    sndRes.Parent.Children.Remove(sndRes);
                }
                else if(args is CompositeResource)
                {
                    if(Util.MessageBox("Tem certeza de que deseja excluir o item selecionado?",
                                   App.AppTitle, MessageBoxButton.YesNo, MessageBoxImage.Asterisk,
                                   MessageBoxResult.Cancel, MessageBoxOptions.None) == MessageBoxResult.No)
                        return;

                    CompositeResource comRes = args as CompositeResource;
                    comRes.MarkDeleted(true);
                    comRes.Save(false);
                    comRes.Parent.Children.Remove(comRes);
                }
                else if(args is DictionaryItemResource)
                {
                    if(Util.MessageBox("Tem certeza de que deseja excluir o item selecionado?",
                                   App.AppTitle, MessageBoxButton.YesNo, MessageBoxImage.Asterisk,
                                   MessageBoxResult.Cancel, MessageBoxOptions.None) == MessageBoxResult.No)
                        return;

                    DictionaryItemResource dicItem = args as DictionaryItemResource;
                    // Dictionary items are not saved directly. The parent must be a
                    // FirstLetterDictionary, and its DeleteCommand runs with the item after the
                    // item is made current in the parent's Children view. With a parent of another
                    // type, fld is null and the resulting exception is reported by the catch
                    // below.
                    dicItem.MarkDeleted(true);

                    FirstLetterDictionary fld = dicItem.Parent as FirstLetterDictionary;
                    fld.Children.MoveCurrentTo(dicItem);
                    fld.DeleteCommand.Execute(dicItem);

                    // Reached only if DeleteCommand returned without throwing.
                    dicItem.Parent.Children.Remove(dicItem);
                }
	        }
	        catch (Exception err)
	        {
		        Util.ShowEventHandlerError(err, MethodInfo.GetCurrentMethod());
	        }
        }

        private bool CanExecute_CommandDeleteResource(object args)
        {
            // Enables the command only for the five types that CommandDeleteResource_Executed
            // handles; null or any other object disables it.
            if(args != null)
            {
                if (args is TextResource ||
                    args is ImageResource ||
                    args is SoundResource ||
                    args is CompositeResource ||
                    args is DictionaryItemResource)
                    return true;
                else return false;
            }

            return false;
        }

        /// <summary>
        /// Updates the lists with the new written data on the database.
        /// </summary>
        public void UpdateLists()
        {
            // Each set bit rebuilds its tree through the property setter, so bound views receive
            // the new object, and then the bit is cleared. Example: with ImageResources and
            // Categories set, only the image tree is rebuilt and Categories is nulled, while the
            // other trees keep their objects.
            if ((this.UpdatesNeeded & UpdateStockLists.TextResources) != 0)
            {
                this.TextResources = new TextResources(null, true);
                this.TextResources.IsExpanded = true;
                this.UpdatesNeeded &= ~UpdateStockLists.TextResources;
            }

            if ((this.UpdatesNeeded & UpdateStockLists.ImageResources) != 0)
            {
                this.ImageResources = new ImageResources(null, true);
                this.ImageResources.IsExpanded = true;
                this.UpdatesNeeded &= ~UpdateStockLists.ImageResources;
            }

            if ((this.UpdatesNeeded & UpdateStockLists.SoundResources) != 0)
            {
                this.SoundResources = new SoundResources(null, true);
                this.SoundResources.IsExpanded = true;
                this.UpdatesNeeded &= ~UpdateStockLists.SoundResources;
            }

            if ((this.UpdatesNeeded & UpdateStockLists.CompositeResources) != 0)
            {
                this.CompositeResources = new CompositeResources(null, true);
                this.CompositeResources.IsExpanded = true;
                this.UpdatesNeeded &= ~UpdateStockLists.CompositeResources;
            }

            if ((this.UpdatesNeeded & UpdateStockLists.Categories) != 0)
            {
                // Categories is not reloaded here; null makes the next Categories read call
                // LoadCategories, which is why the bit can be cleared now.
                Categories = null;
                this.UpdatesNeeded &= ~UpdateStockLists.Categories;
            }
        }

        /// <summary>
        /// Builds a new view over a fresh source, fills it from ResourceCategory and passes it to
        /// the Categories setter. A failure before that assignment leaves the previous view in
        /// place.
        /// </summary>
        private void LoadCategories()
        {
            MyCollectionViewSource<Category> cCat;
            ListCollectionView catCol;
            cCat = new MyCollectionViewSource<Category>();
            catCol = new ListCollectionView(cCat.Source);
            try
            {
                // A WpfHourGlass is created and disposed around the open, the read and the
                // assignment.
                using (new WpfHourGlass())
                {
                    App.ResConnection.Open();
                    // Columns are read by position: 0 is Id and 1 is Category, matching the select
                    // list.
                    OleDbDataReader rdCategory = Util.GetResDataReader("Select Id, Category From ResourceCategory", null);
                    while (rdCategory.Read())
                    {
                        Category cat = new Category(null, true);
                        cat.Id = rdCategory.GetInt32(0);
                        cat.CategoryName = rdCategory.GetString(1);
                        // Rows loaded from the database are flagged neither new nor dirty, so they
                        // start as unchanged records.
                        cat.MarkNew(false);
                        cat.MarkDirty(false);
                        (catCol.SourceCollection as ObservableCollection<Category>).Add(cat);
                    }
                    rdCategory.Close();
                    // The sort is added after filling, so CategoryName ordering applies to the
                    // complete list.
                    catCol.SortDescriptions.Add(new SortDescription("CategoryName", ListSortDirection.Ascending));
                    this.Categories = catCol;
                }
            }
            catch (Exception err)
            {
                Util.ThrowProcError(err, MethodInfo.GetCurrentMethod());
            }
            finally
            {
                // The connection is closed on both paths and is ready for the next loader.
                if (App.ResConnection.State == ConnectionState.Open)
                    App.ResConnection.Close();
            }
        }

        /// <summary>
        /// Handles the updates of the languages collection.
        /// </summary>
        /// <param name="sender">The event sender</param>
        /// <param name="e">The event arguments</param>
        private void OnDicLanguagesCollectionViewChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Builds a Dictionary for the selected pair's two ids and publishes it as
        /// SelectedIdiomDictionary, or sets that property to null when nothing is selected.
        /// MarkNew(false) keeps it from being treated as a new record, and it is expanded after
        /// assignment. Errors are shown in a message box and not rethrown.
        /// </summary>
        private void OnDicLanguagesCurrentChanged(object sender, EventArgs e)
        {
            try
            {
                SubjectPair sPair = this.dicLanguages.CurrentItem as SubjectPair;
                if (sPair != null)
                {
                    Dictionary s = new Dictionary(null, true);
                    s.FirstLanguageId = sPair.IdSubject1;
                    s.SecondLanguageId = sPair.IdSubject2;
                    s.MarkNew(false);
                    this.SelectedIdiomDictionary = s;
                    s.IsExpanded = true;
                }
                else
                {
                    this.SelectedIdiomDictionary = null;
                }
            }
            catch (Exception err)
            {
                Util.MessageBox(err.Message, "Lorsavan ValdeRix 4.0",
                    MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.Cancel, MessageBoxOptions.None);
            }
        }

        private void OnIdiomLanguagesCollectionViewChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Same as OnDicLanguagesCurrentChanged, but builds an IdiomList from the idiomLanguages
        /// selection and publishes it as SelectedIdiomList.
        /// </summary>
        private void OnIdiomLanguagesCurrentChanged(object sender, EventArgs e)
        {
            try
            {
                SubjectPair sPair = this.idiomLanguages.CurrentItem as SubjectPair;
                if (sPair != null)
                {
                    IdiomList il = new IdiomList(null, true);
                    il.FirstLanguageId = sPair.IdSubject1;
                    il.SecondLanguageId = sPair.IdSubject2;
                    il.MarkNew(false);
                    this.SelectedIdiomList = il;
                    il.IsExpanded = true;
                }
                else
                {
                    this.SelectedIdiomList = null;
                }
            }
            catch (Exception err)
            {
                Util.MessageBox(err.Message, "Lorsavan ValdeRix 4.0",
                    MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.Cancel, MessageBoxOptions.None);
            }
        }


        private void OnSubjectsCollectionViewChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Empty, so the subject selection drives no other property.
        /// </summary>
        private void OnSubjectsCurrentChanged(object sender, EventArgs e)
        {
        }

        public RelayCommand CommandImportResources
        {
            get { return this.commandImportResources; }
        }

        /// <summary>
        /// Always enabled; the registration check happens inside DoImports.
        /// </summary>
        private bool CanExecute_CommandImportResources(object args)
        {
            return true;
        }

        /// <summary>
        /// Executes the import backup file.
        /// </summary>
        /// <param name="args">Not used.</param>
        public void CommandImportResources_Executed(object args)
        {
            // Any exception from DoImports, including the registration refusal, is reported
            // through Util.ShowEventHandlerError rather than thrown out of the command.
            try
            {
                DoImports();
            }
            catch (Exception err)
            {
                Util.ShowEventHandlerError(err, MethodInfo.GetCurrentMethod());
            }
        }

        /// <summary>
        /// Performs the import backup file operation.
        /// </summary>
        public static void DoImports()
        {
            // An unregistered copy stops here with a LocalHandledException before any dialog
            // opens.
            if(!App.Registration.RegisteredApp)
            {
                throw new LocalHandledException("A operação de importação só está disponível para cópias registradas. \n" +
                                                 "Para fazer seu registro, favor visitar a página http://www.vendor.example/vendas.shtml");
            }
            
            OpenFileDialog opd = new OpenFileDialog();
            opd.DefaultExt = ".dat";
            opd.Title = "Informe o arquivo a importar";
            opd.Filter = "Dados do ValdeRix (.dat)|*.dat";
            // ShowDialog returns true only when a file was chosen; null and false both end the
            // method before any file or connection is touched.
            bool? bShowDlg = opd.ShowDialog();
            if (bShowDlg == null )
                return;

            OleDbDataReader rd = null;
            OleDbDataReader rd2 = null;
            string tmpfile = null;
            BinaryWriter bw = null;
            if(bShowDlg == false)
                return;

            try
            {
                string fileName = opd.FileName;
                // The chosen file is not queried in place. The bytes returned by Util.DecryptFile
                // and then Util.DecompressFileBytes go to a new temporary file, which the later
                // queries address as an external database.
                tmpfile = Path.GetTempFileName();

                bw = new BinaryWriter(new FileStream(tmpfile, FileMode.Create, FileAccess.Write));
                bw.Write(Util.DecompressFileBytes(Util.DecryptFile(
                    fileName, Util.fileKey, Util.IV)));
                // Closing the writer here flushes the file before the database engine reads it.
                bw.Close();

                App.ResConnection.Open();
                using (new WpfHourGlass())
                {
                    // Dictionaries go first because the Tipo lookups below map the Key values in
                    // the backup's Info table to local KKK ids, so those KKK rows must already
                    // exist.
                    ImportDictionaries(tmpfile, App.ResConnection as OleDbConnection);
                    // The bracketed DATABASE prefix lets a query on ResConnection read a table
                    // from the temporary file; each Info row names which kind of pair table the
                    // backup carries.
                    OleDbCommand cmd = new OleDbCommand("Select I.* From [;DATABASE=" + tmpfile + ";].Info As I", App.ResConnection as OleDbConnection);
                    cmd.CommandType = CommandType.Text;
                    rd = cmd.ExecuteReader();
                    while (rd.Read())
                    {
                        // Tipo 1 leads to ImportVVs and Tipo 2 to ImportWorks; rows with any other
                        // value are skipped.
                        byte tipo = rd.GetByte(rd.GetOrdinal("Tipo"));
                        if (tipo == 1)
                        {
                            // Maps KeyPrimeiroIdioma and KeySegundoIdioma to local KKK ids,
                            // cross-joins the two lookups and keeps rows of Tipo 1 on both sides;
                            // only the first row is used. Example: keys resolving to local ids 4
                            // and 11 make ImportVVs merge into table vv4_11.
                            rd2 = Util.GetResDataReader("Select F.Id As IdPrimeiroIdioma, S.Id As IdSegundoIdioma From " +
                                                    "(Select R.Id , N.Tipo From [;DATABASE=" + tmpfile + ";].Info As N Inner Join KKK As R On N.KeyPrimeiroIdioma = R.Key) As F," +
                                                    " (Select R.Id , N.Tipo From [;DATABASE=" + tmpfile + ";].Info As N Inner Join KKK As R On N.KeySegundoIdioma = R.Key) As S " +
                                                    "Where F.Tipo=1 And F.Tipo = S.Tipo",
                                                    null);
                            if (rd2.Read())
                            {
                                ImportVVs(tmpfile,
                                    rd2.GetInt32(rd2.GetOrdinal("IdPrimeiroIdioma")),
                                    rd2.GetInt32(rd2.GetOrdinal("IdSegundoIdioma")), App.ResConnection as OleDbConnection);
                                rd2.Close();
                            }
                            else
                            {
                                // No row means that the backup's language keys matched no local
                                // KKK entry, so the import stops with an error.
                                rd2.Close();
                                throw new LocalHandledException("Erro na localização dos identificadores de idiomas importados para atualização de dicionários.");
                            }
                        }
                        else if (tipo == 2)
                        {
                            // Same lookup for Tipo 2, feeding ImportWorks.
                            rd2 = Util.GetResDataReader("Select F.Id As IdPrimeiroIdioma, S.Id As IdSegundoIdioma From " +
                                                    "(Select R.Id , N.Tipo From [;DATABASE=" + tmpfile + ";].Info As N Inner Join KKK As R On N.KeyPrimeiroIdioma = R.Key) As F," +
                                                    " (Select R.Id , N.Tipo From [;DATABASE=" + tmpfile + ";].Info As N Inner Join KKK As R On N.KeySegundoIdioma = R.Key) As S " +
                                                    "Where F.Tipo=2 And F.Tipo = S.Tipo",
                                                    null);
                            if (rd2.Read())
                            {
                                ImportWorks(tmpfile,
                                    rd2.GetInt32(rd2.GetOrdinal("IdPrimeiroIdioma")),
                                    rd2.GetInt32(rd2.GetOrdinal("IdSegundoIdioma")), App.ResConnection as OleDbConnection);
                                rd2.Close();
                            }
                            else
                            {
                                rd2.Close();
                                throw new LocalHandledException("Erro na localização dos identificadores de idiomas importados para atualização de lista de frases.");
                            }
                        }
                    }
                    rd.Close();

                    // Categories come before resources because ImportResources joins each incoming
                    // CategoryKey to ResourceCategory.Key.
                    Stock.ImportResourceCategories(tmpfile, App.ResConnection as OleDbConnection);
                    Stock.ImportResources(tmpfile, App.ResConnection as OleDbConnection);

                    File.Delete(tmpfile);
                }
                // Shown only after every step above has returned without throwing.
                Util.MessageBox("Dados importados com sucesso!", "Lorsavan ValdeRix 4.0",
                    MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.Cancel, MessageBoxOptions.None);
            }
            catch (Exception err)
            {
                Util.ThrowProcError(err, MethodInfo.GetCurrentMethod());
            }
            finally
            {
                // Cleanup runs on success and failure alike.
                if (rd != null && !rd.IsClosed)
                    rd.Close();

                if (App.ResConnection.State == System.Data.ConnectionState.Open)
                    App.ResConnection.Close();

                // On failure the writer and the decrypted temporary file are released here too.
                if (bw != null)
                    bw.Close();
                if (tmpfile != null)
                    File.Delete(tmpfile);
            }
        }

        /// <summary>
        /// Copies backup categories whose Key is missing locally: the left join against local
        /// ResourceCategory leaves RightKey null only for new keys. Example: backup keys A and B
        /// with local key B insert only A. Any failure is rethrown as LocalHandledException with
        /// the original message appended.
        /// </summary>
        private static void ImportResourceCategories(string tmpfilename, OleDbConnection conn)
        {
            string sCmd = "Insert Into ResourceCategory Select S.Category, S.Key From (Select N.Category, N.Key, R.Key As RightKey From " +
                    "[;DATABASE=" + tmpfilename + ";].ResourceCategory As N Left Join ResourceCategory As R On N.Key = R.Key) As S " +
                    "Where S.RightKey Is NULL";
            try
            {
                OleDbCommand cmd = new OleDbCommand(sCmd, conn);
                cmd.CommandType = CommandType.Text;
                cmd.ExecuteNonQuery();
            }
            catch (Exception err)
            {
                throw new LocalHandledException("Erro na leitura dos dados para atualização de lista de categorias de mensagens.\n" + err.Message);
            }
        }

        /// <summary>
        /// Probes the backup for a readable ResourceData table and returns quietly if the probe
        /// throws. Otherwise it inserts the backup rows whose Key is absent from Resources,
        /// resolving each CategoryKey to a local CategoryId.
        /// </summary>
        private static void ImportResources(string tmpfilename, OleDbConnection conn)
        {
            OleDbDataReader rd = null;

            try
            {
                string sCmd = "Select S.* From [;DATABASE=" + tmpfilename + ";].ResourceData As S";
                try
                {  
                    OleDbCommand cmdRead = new OleDbCommand(sCmd, conn as OleDbConnection);
                    cmdRead.CommandType = CommandType.Text;
                    rd = cmdRead.ExecuteReader();
                    rd.Read();
                }
                catch
                {
                    // Returning here skips the resources but keeps the earlier import steps, and
                    // DoImports still reports success.
                    return;
                }
                finally
                {
                    // The probe reader is closed before the insert runs on the same connection.
                    if (rd != null && !rd.IsClosed)
                        rd.Close();
                }
                // The inner join on CategoryKey drops any resource whose category has no local
                // row. Example: a new resource with category key C is inserted with the local Id
                // of C, and it is silently skipped if C is absent.
                sCmd = "Insert Into Resources Select X.Type,X.Title,C.Id As CategoryId," +
                                " X.Data,X.Key From (Select S.* From (Select N.Type, N.Title, N.Data, N.Key, N.CategoryKey, R.Key As RightKey From " +
                                "[;DATABASE=" + tmpfilename + ";].ResourceData As N Left Join Resources As R On N.Key = R.Key) As S " +
                                "Where S.RightKey Is Null) As X, ResourceCategory As C Where X.CategoryKey = C.Key";
                OleDbCommand cmd = new OleDbCommand(sCmd, conn);
                cmd.CommandType = CommandType.Text;
                cmd.ExecuteNonQuery();
            }
            catch (Exception err)
            {
                throw new LocalHandledException("Erro na atualização dos recursos.\n" + err.Message);
            }
        }

        /// <summary>
        /// Inserts the backup's KKK rows whose Key is not present locally and returns the count of
        /// added rows, which DoImports does not use.
        /// </summary>
        private static int ImportDictionaries(string tmpfile, OleDbConnection conn)
        {
            string sCmd = "Insert Into KKK Select S.dd, S.ddi, S.Key, S.IsTranslation From (Select N.dd, N.ddi, N.Key, N.IsTranslation, R.Key As RightKey From " +
                "[;DATABASE=" + tmpfile + ";].KKK As N Left Join KKK As R On N.Key = R.Key) As S Where S.RightKey is null";
            try
            {
                OleDbCommand cmd = new OleDbCommand(sCmd, conn);
                cmd.CommandType = CommandType.Text;
                return cmd.ExecuteNonQuery();
            }
            catch (Exception err)
            {
                throw new LocalHandledException("Erro na atualização de lista de dicionários.\n" + err.Message);
            }
        }

        /// <summary>
        /// Merges the backup's vv table into the local table vv&lt;first&gt;_&lt;second&gt;. A Top
        /// 1 probe picks the path: if it runs, only rows with new Keys are appended; if it throws
        /// for any reason, the pair is registered in ii and the table is created from the backup.
        /// </summary>
        private static void ImportVVs(string tmpfile, int IdPrimeiroIdioma,
                                        int IdSegundoIdioma, OleDbConnection conn)
        {
            bool bErr = false;
            OleDbDataReader rd = null;
            // Example: ids 4 and 11 give the table name vv4_11.
            string sExt = "vv" + IdPrimeiroIdioma.ToString() + "_" + IdSegundoIdioma.ToString();
            string sCmd = "Select Top 1 V.* From " + sExt + " As V";
            try
            {
                try
                {
                    OleDbCommand cmdRead = new OleDbCommand(sCmd, conn);
                    cmdRead.CommandType = CommandType.Text;
                    rd = cmdRead.ExecuteReader();
                    rd.Read();
                }
                catch
                {
                    bErr = true;
                }
                finally
                {
                    if (rd != null && !rd.IsClosed)
                        rd.Close();
                }
                
                // The probe reads at most one row, so an existing but empty table still counts as
                // present and receives appended rows.
                if (!bErr)
                {
                    sCmd = "Insert Into " + sExt + " Select S.vv, S.vv2, S.Key, S.Sys From (Select N.vv, N.vv2, N.Key, N.Sys, R.Key As RightKey From " +
                       "[;DATABASE=" + tmpfile + ";].vv As N Left Join " + sExt + " As R On N.Key = R.Key) As S Where S.RightKey is null";
                    OleDbCommand cmd = new OleDbCommand(sCmd, conn);
                    cmd.CommandType = CommandType.Text;
                    cmd.ExecuteNonQuery();
                }
                else
                {
                    // The new ii row gets null for TT and a 32-character hex Key, which is the
                    // GUID's default format with its four dashes removed.
                    sCmd = "Insert Into ii (TT, IdL, IdR, [Key]) Values (null," + IdPrimeiroIdioma.ToString() + ", " + 
                        IdSegundoIdioma.ToString() + ", '" + Guid.NewGuid().ToString().Replace("-","") + "')";
                    OleDbCommand cmd = new OleDbCommand(sCmd, conn);
                    cmd.CommandType = CommandType.Text;
                    if(cmd.ExecuteNonQuery() == 0)
                    {
                        throw new LocalHandledException("Erro na inclusão de registro de relacionamento na tabela ii.");
                    }
                        
                    // SELECT INTO creates the table with the backup's rows, including Id. Zero
                    // copied rows counts as a failure, so an empty vv table in the backup raises
                    // an error here.
                    sCmd = "Select S.Id, S.vv, S.vv2, S.Key, S.Sys INTO " + sExt + " From [;DATABASE=" + tmpfile + ";].vv As S";
                    OleDbCommand cmdCre = new OleDbCommand(sCmd, conn);
                    cmdCre.CommandType = CommandType.Text;
                    if(cmdCre.ExecuteNonQuery() == 0)
                    {
                        throw new LocalHandledException("Erro na criação da tabela " + sExt);
                    }
                    // Cria uma chave primária baseada no campo ID
                    cmdCre.CommandText = "ALTER TABLE " + sExt + " ADD PRIMARY KEY (Id)";
                    cmdCre.ExecuteNonQuery();
                }
            }
            catch (Exception err)
            {
                // Every failure in this method, including those thrown above, is wrapped once more
                // with the table name.
                throw new LocalHandledException("Erro na atualização de dicionário interno " + sExt + ".\n" + err.Message);
            }
        }

        /// <summary>
        /// Same scheme as ImportVVs, applied to the backup's works table and the local table
        /// works&lt;first&gt;_&lt;second&gt;. New pairs are registered in iiwks.
        /// </summary>
        private static void ImportWorks(string tmpfile, int IdPrimeiroIdioma,
                                        int IdSegundoIdioma, OleDbConnection conn)
        {
            bool bErr = false;
            OleDbDataReader rd = null;
            string sExt = "works" + IdPrimeiroIdioma.ToString() + "_" + IdSegundoIdioma.ToString();
            string sCmd = "Select Top 1 V.* From " + sExt + " As V";
            try
            {
                try
                {
                    OleDbCommand cmdRead = new OleDbCommand(sCmd, conn);
                    cmdRead.CommandType = CommandType.Text;
                    rd = cmdRead.ExecuteReader();
                    rd.Read();
                }
                catch
                {
                    bErr = true;
                }
                finally
                {
                    if (rd != null && !rd.IsClosed)
                        rd.Close();
                }
                if (!bErr)
                {
                    sCmd = "Insert Into " + sExt + " Select S.vv, S.dd, S.dd2, S.Key, S.Sys From (Select N.vv, N.dd, N.dd2, N.Key, N.Sys, R.Key As RightKey From " +
                       "[;DATABASE=" + tmpfile + ";].works As N Left Join " + sExt + " As R On N.Key = R.Key) As S Where S.RightKey is null";
                    OleDbCommand cmd = new OleDbCommand(sCmd, conn);
                    cmd.CommandType = CommandType.Text;
                    cmd.ExecuteNonQuery();
                }
                else
                {
                    // Unlike ImportVVs, TT gets an empty string rather than null.
                    sCmd = "Insert Into iiwks (TT, IdL, IdR, [Key]) Values (''," + IdPrimeiroIdioma.ToString() + ", " + 
                        IdSegundoIdioma.ToString() + ", '" + Guid.NewGuid().ToString().Replace("-","") + "')";
                    OleDbCommand cmd = new OleDbCommand(sCmd, conn);
                    cmd.CommandType = CommandType.Text;
                    if(cmd.ExecuteNonQuery() == 0)
                    {
                        throw new LocalHandledException("Erro na inclusão de registro de relacionamento na tabela iiwks.");
                    }
                    // Copies six columns including Id, so the primary key added next is built on
                    // the backup's ids.
                    sCmd = "Select S.Id, S.vv, S.dd, S.dd2, S.Key, S.Sys INTO " + sExt + " From [;DATABASE=" + tmpfile + ";].works As S";
                    OleDbCommand cmdCre = new OleDbCommand(sCmd, conn);
                    cmdCre.CommandType = CommandType.Text;
                    if(cmdCre.ExecuteNonQuery() == 0)
                    {
                        throw new LocalHandledException("Erro na criação da tabela " + sExt + ".");
                    }
                    // Cria uma chave primária baseada no campo ID
                    cmdCre.CommandText = "ALTER TABLE " + sExt + " ADD PRIMARY KEY (Id)";
                    cmdCre.ExecuteNonQuery();
                }
            }
            catch (Exception err)
            {
                throw new LocalHandledException("Erro na atualização de lista de frases " + sExt + ".\n" + err.Message);
            }
        }
        #endregion
    }
}
