/*
 * Keeps the categories read from the ResourceCategory table and exposes commands to create, edit,
 * save, cancel and delete them. The constructor wires the five RelayCommands and loads the rows
 * into a ListCollectionView sorted by name; the Categories getter also loads on demand while that
 * view is null. Editing works on a rebuilt copy held in CategoryInEdition, and save swaps that
 * copy into the list by matching Key. Each database step opens the shared App.ResConnection and
 * closes it again in a finally block. Errors go to Util.ThrowProcError when loading and to
 * Util.ShowEventHandlerError in the commands.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Data.OleDb;
using System.Reflection;
using System.Windows;
using System.Windows.Data;
using ValdeRix.Commands;
using System;

namespace ValdeRix.ViewModels
{
    [Serializable]
    public class CategoryList : ViewModelBase
    {
        /// <summary>
        /// The RelayCommand fields are NonSerialized, so serializing this object skips them. They
        /// are assigned only in MyInitializeThis, which the constructor calls.
        /// </summary>
        [NonSerialized]
        private RelayCommand commandNewCategory;
        [NonSerialized]
        private RelayCommand commandDeleteCategory;
        [NonSerialized]
        private RelayCommand commandEditCategory;
        [NonSerialized]
        private RelayCommand commandSaveCategory;
        [NonSerialized]
        private RelayCommand commandCancelCategory;
        /// <summary>
        /// Null when nothing is being edited. Cancel returns early on null, and the save command's
        /// CanExecute allows saving only while this holds a valid category.
        /// </summary>
        private Category m_CategoryInEdition = null;     // Categoria em edição.
        private ListCollectionView categories;           // Coleção de objetos Category para usar no Binding.

        public CategoryList()
        {
            MyInitializeThis();
        }

        #region Bindable Commands

        public RelayCommand CommandNewCategory
        {
            get { return commandNewCategory; }
        }

        public RelayCommand CommandDeleteCategory
        {
            get { return commandDeleteCategory; }
        }

        public RelayCommand CommandEditCategory
        {
            get { return commandEditCategory; }
        }

        public RelayCommand CommandSaveCategory
        {
            get { return commandSaveCategory; }
        }

        public RelayCommand CommandCancelCategory
        {
            get { return commandCancelCategory; }
        }

        #endregion

        #region Propriedades Bindables

        /// <summary>
        /// A categoria que está em edição.
        /// </summary>
        public Category CategoryInEdition
        {
            get { return m_CategoryInEdition; }
            set
            {
                if (m_CategoryInEdition != value)
                {
                    m_CategoryInEdition = value;
                    OnPropertyChanged("CategoryInEdition");
                }
            }
        }

        /// <summary>
        /// Coleção de objetos Category para usar no Binding.
        /// </summary>
        public ListCollectionView Categories
        {
            // Loads lazily while the backing view is null. LoadCategories assigns the view through
            // the private setter, which raises PropertyChanged so bound lists pick up the new
            // view.
            get
            {
                if (categories == null)
                    LoadCategories();
                return categories;
            }
            private set
            {
                categories = value;
                OnPropertyChanged("Categories");
            }
        }

        #endregion

        #region Private Functions

        /// <summary>
        /// Builds the view over MyCollectionViewSource&lt;Category&gt;.Source. Every later cast of
        /// SourceCollection to ObservableCollection&lt;Category&gt; in this class requires Source
        /// to be that type.
        /// </summary>
        private void LoadCategories()
        {
            MyCollectionViewSource<Category> collectionViewSource
                = new MyCollectionViewSource<Category>();
            ListCollectionView lcv = new ListCollectionView((System.Collections.IList)collectionViewSource.Source);
            try
            {
                using (new WpfHourGlass())
                {
                    // The shared connection opened here is closed by the finally block below,
                    // whether the read succeeds or throws.
                    App.ResConnection.Open();

                    OleDbDataReader reader = Util.GetResDataReader("Select Id, Category From ResourceCategory", null);

                    while (reader.Read())
                    {
                        // Each row becomes a Category that is then marked as neither new nor
                        // dirty, so loaded items start out flagged as existing and unchanged.
                        Category category = new Category(null, true);
                        category.Id = reader.GetInt32(0);
                        category.CategoryName = reader.GetString(1);
                        category.MarkNew(false);
                        category.MarkDirty(false);
                        ((ObservableCollection<Category>)lcv.SourceCollection).Add(category);
                    }
                    reader.Close();

                    // Sorting by CategoryName is set only after all rows are added, and the
                    // finished view replaces Categories in a single assignment.
                    lcv.SortDescriptions.Add(
                        new SortDescription("CategoryName", ListSortDirection.Ascending));
                    Categories = lcv;
                    }
                }
            catch (Exception ex)
            {
                // Any failure, including a failed Open, is passed to Util.ThrowProcError with this
                // method's info. The finally block still closes the connection if it is open.
                Util.ThrowProcError(ex, MethodInfo.GetCurrentMethod());
            }
            finally
            {
                if (App.ResConnection.State == ConnectionState.Open)
                    App.ResConnection.Close();
            }
        }
        #endregion

        #region Delegate Implementation From Commands

        #region CommandCancelCategory

        /// <summary>
        /// Clears CategoryInEdition in both branches. CancelEdit runs only when the category
        /// reports InEdition; a category from the new command never has BeginEdit called here.
        /// </summary>
        private void CommandCancelCategory_Executed (object args)
        {
            if (CategoryInEdition == null) return;
            if (CategoryInEdition.InEdition == false) CategoryInEdition = null;
            else
            {
                CategoryInEdition.CancelEdit();
                CategoryInEdition = null;
            }
        }

        private bool CanExecute_CommandCancelCategory(object args)
        {
            if (CategoryInEdition != null) return true;
            else return false;
        }
        #endregion

        #region CommandSaveCategory

        /// <summary>
        /// The category comes from the command argument, not from CategoryInEdition. A null or
        /// non-Category argument returns without any message.
        /// </summary>
        private void CommandSaveCategory_Executed(object args)
        {
            try
            {
                Category changed = args as Category;
                if (changed == null) return;

                // An invalid category throws LocalHandledException before anything is applied. The
                // catch block hands it to Util.ShowEventHandlerError like any other failure.
                if (changed.IsValid)
                {
                    // ApplyEdit and Save(false) run before the list is touched. If either throws,
                    // the list stays as it was and the catch block shows the error.
                    changed.ApplyEdit();
                    changed.Save(false);
                    bool found = false;

                    Category toRemove = null;
                    // Looks for the listed item with the same Key as the saved category. On a
                    // match the saved object is added and the old one removed, so the list now
                    // holds the edited copy; for example, saving an edit of Key 5 replaces the old
                    // Key 5 object. The loop breaks at once because Count was read before the
                    // collection changed.
                    for (int i = 0, Count = ((ObservableCollection<Category>)Categories.SourceCollection).Count; i < Count; i++)
                    {
                        toRemove = ((ObservableCollection<Category>)Categories.SourceCollection)[i];
                        if (toRemove.Key == changed.Key)
                        {
                            ((ObservableCollection<Category>)Categories.SourceCollection).Add(changed);
                            Categories.Remove(toRemove);
                            found = true;
                            break;
                        }
                    }

                    // No Key match means the category came from the new command, so it is appended
                    // to the collection.
                    if (!found) ((ObservableCollection<Category>)Categories.SourceCollection).Add(changed);

                    changed.IsSelected = true;
                    Categories.MoveCurrentTo(changed);
                    // Clearing and re-adding the sort description re-sorts the view, so a saved or
                    // renamed item moves to its place by CategoryName.
                    Categories.SortDescriptions.Clear();
                    Categories.SortDescriptions.Add(
                        new SortDescription("CategoryName", ListSortDirection.Ascending));

                    // ORs the Categories flag into Stock's pending updates, keeping any flags
                    // already set, and then calls UpdateLists.
                    Stock.Instance.UpdatesNeeded |= UpdateStockLists.Categories;
                    Stock.Instance.UpdateLists();

                    CategoryInEdition = null;
                    Util.MessageBox("Categoria salva com sucesso!",
                        App.AppTitle, MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else throw new LocalHandledException("Dados inválidos na categoria.");
            }
            catch (Exception Ex)
            {
                Util.ShowEventHandlerError(Ex, MethodInfo.GetCurrentMethod());
            }
        }

        /// <summary>
        /// Checks CategoryInEdition rather than the argument, so saving is enabled only while a
        /// valid category is being edited.
        /// </summary>
        private bool CanExecute_CommandSaveCategory(object args)
        {
            return (CategoryInEdition != null && CategoryInEdition.IsValid == true);
        }
        #endregion

        #region CommandDeleteCategory

        /// <summary>
        /// Deletes the current category only if no Resources rows reference its Id. The user must
        /// also confirm the delete.
        /// </summary>
        private void CommandDeleteCategory_Executed(object args)
        {
            OleDbDataReader reader = null;
            try
            {
                Category removeCategory = Categories.CurrentItem as Category;

                if (removeCategory != null)
                {
                    App.ResConnection.Open();
                    reader = Util.GetResDataReader(
                        "Select Count(id) As Contagem From Resources Where CategoryId="
                        + removeCategory.Id.ToString(), null);

                    // The count query should return one row, and no row at all is treated as an
                    // error. A count above zero stops the delete with a message naming the
                    // category.
                    if (reader.Read())
                    {
                        if (reader.GetInt32(0) > 0)
                            throw new LocalHandledException(
                                "Categoria '" + removeCategory.CategoryName
                                + "' não pode ser excluída por haver itens no estoque do seu tipo. Remova estes itens e tente novamente.");
                    }
                    else throw new LocalHandledException(
                        "Erro na verificação do estoque na pré-exclusão de categoria.");

                    // Reader and connection are closed before the confirmation dialog, so the
                    // connection is not held open while the user decides.
                    reader.Close();
                    App.ResConnection.Close();


                    if (Util.MessageBox(
                        "Tem certeza de que pretende excluir a categoria '" + removeCategory.CategoryName + "'?",
                        App.AppTitle, MessageBoxButton.YesNo, MessageBoxImage.Information)
                            == MessageBoxResult.No) return;

                    // The category is marked deleted and saved, and only then removed from the
                    // source collection. A Save that throws therefore leaves it in the list.
                    removeCategory.MarkDeleted(true);
                    removeCategory.Save(false);
                    ((ObservableCollection<Category>)Categories.SourceCollection).Remove(removeCategory);

                    Util.MessageBox("Categoria removida com sucesso!",
                        App.AppTitle, MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else Util.MessageBox("Selecione uma categoria da lista.",
                    App.AppTitle, MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                Util.ShowEventHandlerError(ex, MethodInfo.GetCurrentMethod());
            }
            finally
            {
                // Closes the reader and connection on the paths that throw between Open and the
                // explicit closes above, such as a category still in use.
                if (reader != null && reader.IsClosed == false) reader.Close();
                if (App.ResConnection.State == ConnectionState.Open)
                    App.ResConnection.Close();
            }
        }

        /// <summary>
        /// Enabled only when the view has a current item; the edit command uses the same rule.
        /// </summary>
        private bool CanExecute_CommandDeleteCategory(object args)
        {
            if (Categories.CurrentItem == null) return false;
            return true;
        }
        #endregion

        #region CommandEditCategory

        private void CommandEditCategory_Executed(object args)
        {
            try
            {
                Category change = Categories.CurrentItem as Category;
                if (change != null)
                {
                    // Edits go to an object rebuilt from the serialized current item, not to the
                    // listed item itself. Save later swaps this copy in by Key, and cancel just
                    // drops it.
                    Category changed = Util.DesserializeObject<Category>(Util.SerializeObject(change));
                    changed.BeginEdit();
                    CategoryInEdition = changed;
                }
                else Util.MessageBox("Selecione uma categoria da lista.",
                    App.AppTitle, MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                Util.ShowEventHandlerError(ex, MethodInfo.GetCurrentMethod());
            }
        }

        private bool CanExecute_CommandEditCategory(object args)
        {
            if (Categories.CurrentItem == null) return false;
            return true;
        }
        #endregion

        #region CommandNewCategory

        /// <summary>
        /// Starts an edit on a fresh Category built with false as its second argument, where loaded
        /// rows use true. BeginEdit is not called, so cancel simply clears it.
        /// </summary>
        private void CommandNewCategory_Executed(object args)
        {
            try { CategoryInEdition = new Category(null, false); }
            catch (Exception Ex) { Util.ShowEventHandlerError(Ex, MethodInfo.GetCurrentMethod()); }
        }

        private bool CanExecute_CommandNewCategory(object args)
        {
            return true;
        }
        #endregion
        #endregion

        private void MyInitializeThis()
        {
            try
            {
                // Base initialization runs first, then the commands are created, and only then are
                // the categories loaded. A failure in any step goes to Util.ThrowProcError.
                base.InitializeThis();
                commandCancelCategory = new RelayCommand(CommandCancelCategory_Executed, CanExecute_CommandCancelCategory);
                commandNewCategory = new RelayCommand(CommandNewCategory_Executed, CanExecute_CommandNewCategory);
                commandEditCategory = new RelayCommand(CommandEditCategory_Executed, CanExecute_CommandEditCategory);
                commandSaveCategory = new RelayCommand(CommandSaveCategory_Executed, CanExecute_CommandSaveCategory);
                commandDeleteCategory = new RelayCommand(CommandDeleteCategory_Executed, CanExecute_CommandDeleteCategory);
                LoadCategories();
            }
            catch (Exception Ex)
            {
                Util.ThrowProcError(Ex, MethodInfo.GetCurrentMethod());
            }
        }
    }
}
