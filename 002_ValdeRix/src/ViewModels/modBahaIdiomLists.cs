/*
 * Stores lists of associated expressions, and their items, in an OleDb database through
 * App.ResConnection. IdiomList.Save takes one of three paths based on the ResourceBase flags. It
 * inserts the iiwks row and reads back its Id, updates that row, or deletes it along with every
 * row of its data table for the language pair. The insert and update paths then walk the child
 * tree and save each IdiomListItemResource. LoadChildren builds the first child level from the
 * distinct first letters in that data table. Both classes rerun their setup after deserialization,
 * because constructors do not run then.
 */
using ValdeRix.Commands;
using ValdeRix.Controls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Windows;

namespace ValdeRix.ViewModels {
    #region Lista de expressões associadas

    [Serializable]
    public class IdiomList : ResourceBase {
        private string filterExpression; // Expressão de filtro para a coleção
        bool isTranslation = false; // Definição se é uma tradução
        private int firstLanguageId;
        private int secondLanguageId;

        public IdiomList(ResourceBase _parent, bool lazyLoadChildren)
            : base(_parent, lazyLoadChildren) {
            MyInitializeThis();
        }

        string FilterExpression {
            get { return filterExpression; }
            set {
                if (filterExpression != value) {
                    filterExpression = value;
                    OnPropertyChanged("FilterExpression");
                }
            }
        }

        public bool IsTranslation {
            get { return isTranslation; }
            set {
                if (isTranslation != value) {
                    isTranslation = value;
                    OnPropertyChanged("IsTranslation");
                }
            }
        }

        /// <summary>
        /// Builds the table name from the two language ids: FirstLanguageId 3 and SecondLanguageId
        /// 7 give "works3_7". Save's delete path and LoadChildren both query this table, so
        /// changing either id points them at a different table.
        /// </summary>
        public string DataTableName {
            get {
                return "works" + FirstLanguageId.ToString() + "_" + SecondLanguageId.ToString();
            }
        }

        public int FirstLanguageId {
            get { return firstLanguageId; }
            set {
                if (firstLanguageId != value) {
                    firstLanguageId = value;
                    OnPropertyChanged("FirstLanguageId");
                }
            }
        }

        public int SecondLanguageId {
            get { return secondLanguageId; }
            set {
                if (secondLanguageId != value) {
                    secondLanguageId = value;
                    OnPropertyChanged("SecondLanguageId");
                }
            }
        }

        /// <summary>
        /// Formatter deserialization skips constructors, so this repeats the constructor's setup.
        /// </summary>
        [OnDeserialized()]
        void OnDesserialized(StreamingContext context) {
            MyInitializeThis();
        }

        private void MyInitializeThis() {
        }

        // This needs to be overriden to save the child objects
        public override void Save(bool OnClosing = false) {
            // sqlTran stays non-null only while a transaction is open and not yet committed. The
            // finally block relies on that, together with an open connection, to decide whether to
            // roll back. OnClosing is not read in this method.
            OleDbTransaction sqlTran = null;
            OleDbCommand cmd;
            string commandString = null;
            try {
                // This branch is tested first, so a new list always takes the insert path,
                // whatever IsDirty or IsDeleted say.
                if (IsNew) {
                    if (!IsValid) throw new LocalHandledException("Lista de expressões apresenta informações inválidas para salvamento!");
                    commandString = "Insert Into iiwks (TT,IdL, IdR, [key]) Values (@TT,@IdL, @IdR, @key)";
                    App.ResConnection.Open();
                    sqlTran = App.ResConnection.BeginTransaction();

                    cmd = new OleDbCommand(commandString, App.ResConnection);
                    cmd.Transaction = sqlTran;
                    cmd.CommandType = CommandType.Text;
                    // OleDb binds parameters by position, not by name, so these AddWithValue calls
                    // must stay in the same order as the placeholders in the command text.
                    cmd.Parameters.AddWithValue("@TT", Title);
                    cmd.Parameters.AddWithValue("@IdL", FirstLanguageId);
                    cmd.Parameters.AddWithValue("@IdR", SecondLanguageId);
                    cmd.Parameters.AddWithValue("@key", Key);

                    if (cmd.ExecuteNonQuery() == 0) throw new LocalHandledException("Erro na inclusão de lista de expressões associadas.");

                    // Obter novo iiwks.Id
                    commandString = "Select Id From iiwks where [key]=@key";
                    // The new Id is read back by Key on the same connection and transaction, and
                    // the first row returned is taken. This relies on Key matching a single row.
                    cmd.CommandText = commandString;
                    cmd.Parameters.Clear();
                    cmd.Parameters.AddWithValue("@key", Key);

                    OleDbDataReader dr = cmd.ExecuteReader();
                    if (!dr.Read()) {
                        dr.Close();
                        throw new LocalHandledException("Erro no salvamento da lista de expressões.");
                    }

                    Id = dr.GetInt32(0);
                    dr.Close();

                    // The insert is committed and sqlTran cleared before the children are saved,
                    // so a failure among the children no longer rolls back this insert.
                    sqlTran.Commit();
                    sqlTran = null;

                    App.ResConnection.Close();

                    // MarkNew(false) runs after the commit, so if anything earlier throws, IsNew
                    // is still true and the finally block resets Id to 0.
                    MarkNew(false);

                    // Salvar as entradas associadas
                    if (Children != null) {
                        // Children form three levels: a FirstLetterIdiomList per initial letter,
                        // IdiomEntry items under it, and IdiomListItemResource items under those.
                        // Only the bottom level is saved here, and OfType skips children of any
                        // other type.
                        foreach (FirstLetterIdiomList fItem in Children.SourceCollection.OfType<FirstLetterIdiomList>()) {
                            if (fItem.Children != null) {
                                foreach (IdiomEntry rItem in fItem.Children.SourceCollection.OfType<IdiomEntry>()) {
                                    if (rItem.Children != null) {
                                        // ToList takes a snapshot, so removing deleted items from
                                        // rItem.Children does not disturb the loop.
                                        foreach (IdiomListItemResource m in rItem.Children.SourceCollection.OfType<IdiomListItemResource>().ToList()) {
                                            m.Save();
                                            if (m.IsDeleted) rItem.Children.Remove(m);
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // These flags are cleared only when the whole child loop finishes without
                    // throwing.
                    MarkChildChanged(false);
                    MarkDirty(false);
                } else if (IsDirty && !IsDeleted) {
                    if (!IsValid) throw new LocalHandledException("Lista de expressões apresenta informações inválidas para salvamento!");
                    // The update runs as a single statement with no transaction, and the
                    // connection is closed again before the children are saved.
                    commandString = "Update iiwks Set TT=@TT, IdL=@IdL, IdR=@IdR, [key]=@key WHERE Id = " + Id.ToString();

                    App.ResConnection.Open();
                    cmd = new OleDbCommand(commandString, App.ResConnection);
                    cmd.CommandType = CommandType.Text;
                    cmd.Parameters.AddWithValue("@TT", Title);
                    cmd.Parameters.AddWithValue("@IdL", FirstLanguageId);
                    cmd.Parameters.AddWithValue("@IdR", SecondLanguageId);
                    cmd.Parameters.AddWithValue("@key", Key);

                    // Zero affected rows means no iiwks row has this Id, and that is treated as an
                    // error.
                    if (cmd.ExecuteNonQuery() == 0) throw new LocalHandledException("Erro na atualização da lista de expressões associadas.");

                    App.ResConnection.Close();

                    if (Children != null) {
                        foreach (FirstLetterIdiomList fItem in Children.SourceCollection.OfType<FirstLetterIdiomList>()) {
                            if (fItem.Children != null) {
                                foreach (IdiomEntry rItem in fItem.Children.SourceCollection.OfType<IdiomEntry>()) {
                                    if (rItem.Children != null) {
                                        foreach (IdiomListItemResource m in rItem.Children.SourceCollection.OfType<IdiomListItemResource>().ToList()) {
                                            m.Save();
                                            if (m.IsDeleted) rItem.Children.Remove(m);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    MarkChildChanged(false);
                    MarkDirty(false);
                } else if (IsDeleted && !IsNew) {
                    // Deletes the iiwks row and then every row of DataTableName inside one
                    // transaction, and commits only after both deletions are checked.
                    commandString = "Delete * From iiwks where id=" + Id;
                    App.ResConnection.Open();
                    sqlTran = App.ResConnection.BeginTransaction();
                    cmd = new OleDbCommand(commandString, App.ResConnection);
                    cmd.Transaction = sqlTran;
                    cmd.CommandType = CommandType.Text;
                    // Zero affected rows counts as an error only if the row still exists. A row
                    // that is already gone is accepted, and the delete goes on.
                    if (cmd.ExecuteNonQuery() == 0) {
                        cmd.CommandText = "Select * From iiwks where id=" + Id.ToString();
                        OleDbDataReader dr = cmd.ExecuteReader();
                        // Significa que ainda existe a lista de palavras associadas
                        if (dr.Read()) {
                            dr.Close();
                            throw new LocalHandledException("Erro na exclusão da lista de expressões associadas.");
                        }
                        dr.Close();
                    }
                    // Apagar dados da lista de palavras associadas
                    cmd.CommandText = "Delete * From " + DataTableName;
                    // The number of rows removed is not checked; the Select that follows is what
                    // confirms the table is now empty.
                    cmd.ExecuteNonQuery();

                    // Verificar se realmente apagou todos
                    cmd.CommandText = "Select id from " + DataTableName;

                    OleDbDataReader dr2 = cmd.ExecuteReader();
                    if (dr2.Read()) {
                        dr2.Close();
                        throw new LocalHandledException("Erro na exclusão dos dados da lista de expressões.");
                    }
                    dr2.Close();
                    sqlTran.Commit();
                    sqlTran = null;
                    App.ResConnection.Close();

                    // In-memory children are cleared only after the commit. The cast assumes
                    // SourceCollection is an ObservableCollection<ResourceBase>.
                    if (Children != null) ((ObservableCollection<ResourceBase>)Children.SourceCollection).Clear();
                }
            } catch (Exception ex) {
                // Every failure, including the LocalHandledExceptions thrown above, is passed to
                // Util.ThrowProcError together with this method's identity.
                Util.ThrowProcError(ex, MethodInfo.GetCurrentMethod());
            } finally {
                // Each path closes the connection when it succeeds, so an open connection here
                // means a path threw before reaching Close. Any uncommitted transaction is then
                // rolled back, and a list still marked new has its Id reset to 0, dropping any Id
                // read before the failure.
                if (App.ResConnection.State == ConnectionState.Open) {
                    if (sqlTran != null) sqlTran.Rollback();
                    App.ResConnection.Close();
                    if (IsNew) Id = 0;
                }
            }
        }

        /// <summary>
        /// Rows are read only for saved lists: one FirstLetterIdiomList per distinct first
        /// character of column vv in DataTableName, in letter order, each built with
        /// lazyLoadChildren set to true. A new list gets no rows but still has both event handlers
        /// attached.
        /// </summary>
        protected override void LoadChildren() {
            try {
                using (new WpfHourGlass()) {
                    if (!IsNew) {
                        App.ResConnection.Open();
                        // Left(vv,1) is evaluated by the database. For example, rows "break",
                        // "bring" and "cut" give the letters "b" and "c".
                        OleDbDataReader dr = Util.GetResDataReader("Select Distinct Left(vv,1) as Letter From " + DataTableName + " Order By Left(vv,1)", null);
                        while (dr.Read()) {
                            FirstLetterIdiomList fItem = new FirstLetterIdiomList(this, true);
                            fItem.Letter = dr.GetString(0);
                            fItem.Parent = this;
                            ((ObservableCollection<ResourceBase>)Children.SourceCollection).Add(fItem);
                        }
                        dr.Close();
                        App.ResConnection.Close();
                    }
                    // Hook-up CollectionChanged and CurrentChanged event handlers
                    ((ObservableCollection<ResourceBase>)Children.SourceCollection).CollectionChanged +=
                        new System.Collections.Specialized.NotifyCollectionChangedEventHandler(OnCollectionViewChanged);
                    Children.CurrentChanged += new EventHandler(OnCurrentChanged);
                }
            } catch (Exception ex) {
                Util.ThrowProcError(ex, MethodInfo.GetCurrentMethod());
            } finally {
                // Closes the connection if the query threw while it was open.
                if (App.ResConnection.State == ConnectionState.Open) App.ResConnection.Close();
            }
        }

        void OnCollectionViewChanged(Object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) {
        }

        void OnCurrentChanged(Object sender, EventArgs e) {
        }
    }

    [Serializable]
    public class IdiomListItemResource : ResourceBase {
        private string word;
        private int firstLanguageId;
        private int secondLanguageId;
        private string firstText;
        private string secondText;

        public IdiomListItemResource(ResourceBase _parent, bool lazyLoadChildren)
            : base(_parent, lazyLoadChildren) {
            MyInitializeThis();
        }

        public string Word {
            get { return word; }
            set {
                if (word != value) {
                    word = value;
                    OnPropertyChanged("Word");
                }
            }
        }

        /// <summary>
        /// Uses the same naming rule as IdiomList.DataTableName, so an item with the same two
        /// language ids points at the same table.
        /// </summary>
        public string DataTableName {
            get {
                return "works" + FirstLanguageId.ToString() + "_" + SecondLanguageId.ToString();
            }
        }

        public int FirstLanguageId {
            get { return firstLanguageId; }
            set {
                if (firstLanguageId != value) {
                    firstLanguageId = value;
                    OnPropertyChanged("FirstLanguageId");
                }
            }
        }

        public int SecondLanguageId {
            get { return secondLanguageId; }
            set {
                if (secondLanguageId != value) {
                    secondLanguageId = value;
                    OnPropertyChanged("SecondLanguageId");
                }
            }
        }

        public string FirstText {
            get { return firstText; }
            set {
                if (firstText != value) {
                    firstText = value;
                    OnPropertyChanged("FirstText");
                }
            }
        }

        public string SecondText {
            get { return secondText; }
            set {
                if (secondText != value) {
                    secondText = value;
                    OnPropertyChanged("SecondText");
                }
            }
        }

        [OnDeserialized()]
        void OnDesserialized(StreamingContext context) {
            MyInitializeThis();
        }

        /// <summary>
        /// Sets the resource type. It runs from both the constructor and the deserialization hook,
        /// so Type is set either way.
        /// </summary>
        private void MyInitializeThis() {
            Type = ResourceType.IdiomListItem;
        }

        public override void Save(bool OnClosing = false) {
        }
    }
    #endregion
}
