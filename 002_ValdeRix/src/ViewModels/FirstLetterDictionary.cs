/*
 * Represents one first-letter group under a Dictionary parent. Loading its children reads each row
 * of the parent's data table whose trimmed vv starts with Letter and whose vv2 is not empty, and
 * turns each row into a DictionaryItemResource. DeleteCommand removes the current child from that
 * table and then from Children. Selection changes make WPF re-query the command, so delete is
 * enabled only while a DictionaryItemResource is current.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.OleDb;
using System.Reflection;
using System.Runtime.Serialization;
using ValdeRix.Commands;

namespace ValdeRix.ViewModels
{
    /// <summary>
    /// Used for storing a letter associated with a key.
    /// </summary>
    [Serializable()]
    public class FirstLetterDictionary : ResourceBase
    {
        /// <summary>
        /// Not serialized; OnDesserialized calls MyInitializeThis to rebuild it, so a deserialized
        /// instance still has a command.
        /// </summary>
        [NonSerialized()]
        RelayCommand deleteCommand;
        string letter;

        public FirstLetterDictionary(ResourceBase _parent, bool lazyLoadChildren):base(_parent, lazyLoadChildren)
        {
            MyInitializeThis();
        }

        public RelayCommand DeleteCommand
        {
            get { return deleteCommand; }
        }

        public string Letter
        {
            get { return letter; }
            set
            {
                // PropertyChanged is raised only on a real change, so assigning the same letter
                // again does not refresh bindings.
                if (value != letter)
                {
                    letter = value;
                    OnPropertyChanged("Letter");
                }
            }
        }

        [OnDeserialized()]
        void OnDesserialized(StreamingContext context)
        {
            MyInitializeThis();
        }

        void MyInitializeThis()
        {
            deleteCommand = new RelayCommand(DeleteCommand_Executed, CanDeleteCommand);
        }

        /// <summary>
        /// Does nothing when Children is null or the current child is not a DictionaryItemResource;
        /// otherwise deletes that row by Id and then drops it from Children.
        /// </summary>
        private void DeleteCommand_Executed(object args)
        {
            try
            {
                if (Children == null)
                    return;
                DictionaryItemResource di = null;

                di = Children.CurrentItem as DictionaryItemResource;
                if (di == null)
                    return;

                // With a table named Words and Id 42 this builds "Delete * From Words where
                // id=42"; if Parent is not a Dictionary the cast throws and the catch below takes
                // the exception.
                string sqlText = "Delete * From " + ((Dictionary)Parent).DataTableName + " where id=" + di.Id.ToString();

                App.ResConnection.Open();
                OleDbCommand cmd = new OleDbCommand(sqlText, App.ResConnection);
                cmd.CommandType = CommandType.Text;
                cmd.ExecuteNonQuery();
                // Removal comes after ExecuteNonQuery, so the list changes only when the database
                // delete did not throw.
                Children.Remove(Children.CurrentItem);
            }
            catch(Exception ex)
            {
                Util.ThrowProcError(ex, MethodBase.GetCurrentMethod());
            }
            finally
            {
                // The try block never closes the connection itself, so this closes it on both the
                // success and the error path.
                if (App.ResConnection.State == ConnectionState.Open)
                    App.ResConnection.Close();
            }
        }

        /// <summary>
        /// Any exception while reading Children.CurrentItem, for example when Children is null, is
        /// swallowed and the command reports false.
        /// </summary>
        private bool CanDeleteCommand(object args)
        {
            DictionaryItemResource di = null;
            
            try
            {
                di = Children.CurrentItem as DictionaryItemResource;
            }
            catch { }
            if(di != null)
                return true;
            else
                return false;
        }

        protected override void LoadChildren()
        {
            OleDbDataReader odr = null;
            // The hourglass lasts for the whole query and is disposed even when an exception
            // leaves the block.
            using (new WpfHourGlass())
            {
                try
                {
                    App.ResConnection.Open();
                #region QUERYDATATABLE
                    string dataTableName = ((Dictionary)Parent).DataTableName;
                    // Doubling single quotes keeps a quote in Letter inside the SQL string
                    // literal, so a letter ' becomes ''; a null Letter becomes an empty comparison
                    // value.
                    string safeLetter = (Letter ?? string.Empty).Replace("'", "''");
                    odr = Util.GetResDataReader("Select Id, vv, vv2, key, sys From " + dataTableName + " WHERE Left(Trim(vv),1)='" + safeLetter +
                                                "' and (Not vv2 is null and Len(vv2) > 0) Order By vv", null);
                    while (odr.Read())
                    {
                        DictionaryItemResource rsp = new DictionaryItemResource(this, false);
                        rsp.Id = odr.GetInt32(0);
                        rsp.Word = odr.GetString(1).ToLower();
                        // Column vv2 is read as long binary data, decrypted to UTF-8 text and
                        // lower-cased to become the translation.
                        rsp.Translation = Util.DecryptUTF8Bytes(Util.GetLongBinaryValue(odr, 2)).ToLower();
                        rsp.Key = odr.GetString(3);
                        rsp.Sys = odr.GetBoolean(4);
                        // Clearing the dirty and new flags makes the loaded rows count as
                        // unchanged records that already exist in the database.
                        rsp.MarkDirty(false);
                        rsp.MarkNew(false);
                        rsp.Parent = this;
                        ((ObservableCollection<ResourceBase>)Children.SourceCollection).Add(rsp);
                    }
                #endregion
                    odr.Close();
                    App.ResConnection.Close();
                    ((ObservableCollection<ResourceBase>)Children.SourceCollection).CollectionChanged += OnCollectionViewChanged;
                    Children.CurrentChanged += OnCurrentChanged;
                }
                catch (Exception pe)
                {
                    Util.ThrowProcError(pe, MethodBase.GetCurrentMethod());
                }
                finally
                {
                    if (App.ResConnection.State == ConnectionState.Open)
                        App.ResConnection.Close();
                }
            }
        }

        void OnCollectionViewChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Raises a change for Children so bindings on it refresh after any add or remove.
            OnPropertyChanged("Children");
        }

        void OnCurrentChanged(object sender, EventArgs e)
        {
            // Makes WPF re-query CanExecute for its commands, so DeleteCommand follows the new
            // current item.
            System.Windows.Input.CommandManager.InvalidateRequerySuggested();
        }
    }
}
