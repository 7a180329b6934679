/*
 * Represents one first-letter group under an IdiomList parent. Loading its children reads, in vv
 * order, each distinct vv value in the parent's data table whose trimmed text starts with Letter,
 * and adds one lower-cased IdiomEntry per value. It has no commands. After loading, any addition
 * to or removal from the children marks this node as having a changed child.
 */
using System;
using System.Collections.ObjectModel;
using System.Data.OleDb;
using System.Reflection;
using System.Runtime.Serialization;

namespace ValdeRix.ViewModels
{
    /// <summary>
    /// Used for storing a letter associated with a key.
    /// </summary>
    [Serializable()]
    public class FirstLetterIdiomList : ResourceBase
    {
        string letter;

        /// <summary>
        /// MyInitializeThis runs both here and after deserialization, so any per-instance setup
        /// placed there applies on both paths.
        /// </summary>
        public FirstLetterIdiomList(ResourceBase _parent, bool lazyLoadChildren)
            : base(_parent, lazyLoadChildren)
        {
            MyInitializeThis();
        }

        public string Letter
        {
            get { return letter; }
            set { if (value != letter) { letter = value; OnPropertyChanged("Letter"); } }
        }

        protected override void LoadChildren()
        {
            OleDbDataReader odr = null;
            using (new WpfHourGlass())
            {
                try
                {
                    App.ResConnection.Open();
                #region QUERYDATATABLE
                    string dataTableName = ((IdiomList)Parent).DataTableName;
                    // Doubling single quotes keeps a quote in Letter inside the SQL string
                    // literal; a null Letter becomes an empty comparison value.
                    string safeLetter = (Letter ?? string.Empty).Replace("'", "''");
                    // Distinct collapses repeated vv values, so several rows with the same vv
                    // produce a single entry.
                    odr = Util.GetResDataReader("Select Distinct vv From " + dataTableName + " WHERE Left(Trim(vv),1)='" + safeLetter +
                                                "' Order By vv", null);
                    while (odr.Read())
                    {
                        IdiomEntry rs = new IdiomEntry(this, true);
                        rs.Word = odr.GetString(0).ToLower();
                        rs.Parent = this;
                        // Clearing the dirty and new flags makes loaded entries count as
                        // unchanged, existing records.
                        rs.MarkDirty(false);
                        rs.MarkNew(false);
                        ((ObservableCollection<ResourceBase>)Children.SourceCollection).Add(rs);
                    }
                #endregion
                    odr.Close();
                    // An exception after opening leaves the reader and connection to the finally
                    // block below.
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
                    // The null check covers a query that failed before a reader existed; a reader
                    // left open by an exception inside the loop is closed here.
                    if (odr != null && !odr.IsClosed) odr.Close();
                    if (App.ResConnection.State == System.Data.ConnectionState.Open) App.ResConnection.Close();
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
        }

        void OnCollectionViewChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Any add or remove in the children flags this node as having a changed child.
            MarkChildChanged(true);
        }

        void OnCurrentChanged(object sender, EventArgs e)
        {
            System.Windows.Input.CommandManager.InvalidateRequerySuggested();
        }
    }
}
