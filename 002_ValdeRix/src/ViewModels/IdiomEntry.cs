/*
 * Represents one idiom word whose grandparent in the resource tree is an IdiomList, and loads that
 * word's entries from the resource database. LoadChildren queries the grandparent's table for rows
 * matching Word, builds an IdiomListItemResource for each, and adds them to the Children view's
 * source collection before it subscribes to that view's events. DeleteCommand is built by
 * MyInitializeThis from DeleteCommand_Executed and CanDeleteCommand, and it removes the current
 * child from both the table and the view. Each database step opens the shared App.ResConnection
 * itself and closes it in a finally block, so the connection has to be closed when these methods
 * start.
 */
using System;
using System.Collections.Generic;
using System.Text;
using ValdeRix.Commands;
using System.Windows;
using System.Windows.Input;
using System.Runtime.Serialization;
using System.Data.OleDb;
using System.Data;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace ValdeRix.ViewModels
{
    /// <summary>
    /// Serializable, so Word is stored and deleteCommand is left out; the command is rebuilt after
    /// deserialization.
    /// </summary>
    [Serializable()]
    public class IdiomEntry : ResourceBase
    {
        #region "Private Members"
        /// <summary>
        /// Built in MyInitializeThis, which runs from the constructor and from the deserialization
        /// callback, because this field is not serialized and deserialization does not run
        /// constructors.
        /// </summary>
        [NonSerialized()]
        private RelayCommand deleteCommand;
        #region "Properties Storage"
        private string word;
        #endregion
        #endregion
        #region "Constructor"
        /// <summary>
        /// Passes both arguments to ResourceBase unchanged, then creates the delete command, so
        /// DeleteCommand is never null on a constructed instance.
        /// </summary>
        public IdiomEntry(ResourceBase _parent, bool lazyLoadChildren)
            : base(_parent, lazyLoadChildren)
        {
            this.MyInitializeThis();
        }
        #endregion
        #region "Publics"

        public RelayCommand DeleteCommand
        {
            get
            {
                return deleteCommand;
            }
        }

        #region "Word"

        public string Word
        {
            get
            {
                return word;
            }

            set
            {
                // An equal string raises no notification; the comparison is ordinal, so a change
                // in case alone still counts as a change.
                if (word != value)
                {
                    word = value;
                    OnPropertyChanged("Word");
                }
            }
        }
        #endregion
        #endregion

        #region "Privates"

        #region "DeleteCommand_Executed"
        /// <summary>
        /// Deletes the row whose id matches the current child's Id from the grandparent IdiomList's
        /// table. The child is removed from Children only after the statement runs, so a failed
        /// delete leaves the view unchanged. When there is no current item, the method returns
        /// before it touches the connection.
        /// </summary>
        private void DeleteCommand_Executed(object args)
        {
            try
            {
                IdiomListItemResource item = Children.CurrentItem as IdiomListItemResource;
                // Não existe nenhum item marcado, perceba que itens crianças são colocados apenas à medida em que vão sendo usados.
                if (item == null)
                {
                    return;
                }
                // O item em questão está sendo deletado.
                string sql = "Delete * From " + ((IdiomList)this.Parent.Parent).DataTableName + " where id=" + item.Id.ToString();
                // Abrir a conexão 'ResConnection'...
                App.ResConnection.Open();
                OleDbCommand cmd = new OleDbCommand(sql, App.ResConnection);
                cmd.CommandType = CommandType.Text;
                cmd.ExecuteNonQuery();
                Children.Remove(Children.CurrentItem);
            }
            catch (Exception exception)
            {
                // Any failure is passed to Util.ThrowProcError with this method's MethodInfo. This
                // includes a grandparent that is not an IdiomList, which makes the cast throw, and
                // an Open call on a connection that is already open.
                Util.ThrowProcError(exception, System.Reflection.MethodInfo.GetCurrentMethod());
            }
            finally
            {
                // Closes the connection only if it is still open. It is shared through App, so
                // leaving it open would make the next Open here or in LoadChildren throw.
                if (App.ResConnection.State == ConnectionState.Open)
                {
                    App.ResConnection.Close();
                }
            }
        }
        #endregion

        #region "CanDeleteCommand"
        /// <summary>
        /// Enables the command only when the current item is an IdiomListItemResource; any
        /// exception while reading CurrentItem is swallowed and disables the command.
        /// </summary>
        private bool CanDeleteCommand(object args)
        {
            IdiomListItemResource item = null;
            try
            {
                item = Children.CurrentItem as IdiomListItemResource;
            }
            catch
            {
            }
            return item != null;
        }
        #endregion

        #region "LoadChildren"
        /// <summary>
        /// Loads, in vv order, the rows whose vv equals Word and whose dd and dd2 are both
        /// non-null. A null Word is sent as an empty string. Each text is lowercased, so an entry
        /// stored as 'Break A Leg' is shown as 'break a leg'.
        /// </summary>
        protected override void LoadChildren()
        {
            try
            {
                using (WpfHourGlass hour = new WpfHourGlass())
                {
                    // Carregar todo o conteúdo a partir da seleção da palavra...
                    string sql = "Select Id, vv, dd, dd2, sys From " + ((IdiomList)this.Parent.Parent).DataTableName
                        + " Where vv=@Word And (Not dd is Null) And (Not dd2 is null) Order By vv";
                    App.ResConnection.Open();
                    OleDbCommand cmd = new OleDbCommand(sql, App.ResConnection);
                    // OleDb binds parameters by position, not by name, so this single value fills
                    // the one placeholder in the query.
                    cmd.Parameters.AddWithValue("@Word", Word ?? "");
                    OleDbDataReader r = cmd.ExecuteReader();
                    while (r.Read())
                    {
                        IdiomListItemResource res = new IdiomListItemResource(this, false);
                        // Cria cada novo child.
                        res.Id = r.GetInt32(0);
                        // GetString cannot meet a null here, because the Where clause requires vv
                        // to equal the parameter.
                        res.Word = r.GetString(1).ToLower();
                        // Columns 2 and 3 are read as long binary values, passed through
                        // Util.DecryptUTF8Bytes and lowercased; the query's filter keeps both
                        // non-null.
                        res.FirstText = Util.DecryptUTF8Bytes(Util.GetLongBinaryValue(r, 2)).ToLower();
                        res.SecondText = Util.DecryptUTF8Bytes(Util.GetLongBinaryValue(r, 3)).ToLower();
                        // Both language ids come from the grandparent IdiomList, so every loaded
                        // entry shares the list's language pair.
                        res.FirstLanguageId = ((IdiomList)this.Parent.Parent).FirstLanguageId;
                        res.SecondLanguageId = ((IdiomList)this.Parent.Parent).SecondLanguageId;
                        // Both flags are reset to false on the freshly loaded child, so it starts
                        // out matching its stored row.
                        res.MarkDirty(false);
                        res.MarkNew(false);
                        // Acrescenta o 'child' à coleção visível.
                        ((ObservableCollection<ResourceBase>)this.Children.SourceCollection).Add(res);
                    }
                    r.Close();

                    // Set up change notification event for the children collection only after this point. This is to prevent
                    // constant setting of IsDirty and IsValid whenever a child is added.
                    ((ObservableCollection<ResourceBase>)this.Children.SourceCollection).CollectionChanged
                        += new NotifyCollectionChangedEventHandler(OnCollectionViewChanged);
                    this.Children.CurrentChanged += new EventHandler(OnCurrentChanged);
                }
            }
            catch (Exception exception)
            {
                Util.ThrowProcError(exception, System.Reflection.MethodInfo.GetCurrentMethod());
            }
            finally
            {
                if (App.ResConnection.State == ConnectionState.Open)
                {
                    App.ResConnection.Close();
                }
            }
        }
        #endregion
        #region "OnCollectionViewChanged"
        private void OnCollectionViewChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
        }
        #endregion
        #region "OnCurrentChanged"

        private void OnCurrentChanged(object sender, EventArgs e)
        {
            // Asks WPF to re-query the CanExecute of every command, so the delete command's
            // enabled state follows the newly current child.
            CommandManager.InvalidateRequerySuggested();
        }
        #endregion
        #region "OnDesserialized" 
        /// <summary>
        /// deleteCommand is not serialized, so it is recreated here; without this, DeleteCommand
        /// would return null after deserialization.
        /// </summary>
        [OnDeserialized()]
        void OnDesserialized(StreamingContext context)
        {
            this.MyInitializeThis();
        }
        #endregion
        #region "MyInitializeThis"
        private void MyInitializeThis()
        {
            deleteCommand = new RelayCommand(new Action<Object>(DeleteCommand_Executed), new Predicate<Object>(CanDeleteCommand));
        }

        #endregion
        #endregion // Privates
    }
}
