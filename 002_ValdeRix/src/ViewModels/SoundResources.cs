/*
 * Root node of the sound resources tree, whose children are categories read from the resource
 * database. Both construction and deserialization set the node's Type to Sound. LoadChildren puts
 * that Type into its query so that only categories holding at least one resource of that type are
 * listed. After a load, additions to or removals from the child collection mark this node as
 * having changed children, and changes of the current child make WPF re-query command CanExecute
 * states.
 */
namespace ValdeRix.ViewModels
{
    using System.Data.OleDb;
    using System.Runtime.Serialization;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.Windows.Input;
    using System;
    using System.ComponentModel;

    /// <summary>
    /// A root element for all Sounds
    /// </summary>
    public class SoundResources : ResourceBase {

        /// <summary>
        /// The default constructor
        /// </summary>
        /// <param name="_parent">the parent element</param>
        /// <param name="lazyLoadChildren"></param>
        public SoundResources(ResourceBase _parent, Boolean lazyLoadChildren): base(_parent, lazyLoadChildren){
            MyInitializeThis();
        }

        /// <summary>
        /// Formatter deserialization does not run the constructor, so this callback sets Type
        /// again.
        /// </summary>
        [OnDeserialized()]
        private void OnDesserialized(StreamingContext context) {
            MyInitializeThis();
        }

        /// <summary>
        /// Sets the resource type of this node
        /// </summary>
        private void MyInitializeThis() {
            this.Type = ResourceType.Sound;
        }

        /// <summary>
        /// Load all of the direct children of this node (categoties)
        /// </summary>
        protected override void LoadChildren() {
            OleDbDataReader dr = null;
            try {
                using (new WpfHourGlass()) {
                    // A reload first drops the handlers and sort of the previous load.
                    ((ObservableCollection<ResourceBase>)this.Children.SourceCollection).CollectionChanged -= OnCollectionViewChanged;
                    this.Children.CurrentChanged -= this.OnCurrentChanged;
                    this.Children.SortDescriptions.Clear();
                    ((ObservableCollection<ResourceBase>)this.Children.SourceCollection).Clear();
                    App.ResConnection.Open();
                    // Distinct is needed because the join gives one row per matching resource; the
                    // numeric Type is written straight into the SQL text.
                    dr = Util.GetResDataReader("Select Distinct C.Id, C.Category " +
                        "From ResourceCategory As C " +
                        "Inner Join Resources As R ON (C.Id = R.CategoryId And R.Type = " + ((int)this.Type).ToString() + ") " +
                        " Order by C.Category", null);

                    while (dr.Read()) {
                        // Each category comes from stored data, so it is marked neither dirty nor
                        // new right after creation.
                        var cat = new Category(this, true);
                        cat.Id = dr.GetInt32(0);
                        cat.CategoryName = dr.GetString(1);
                        cat.Parent = this;
                        cat.MarkDirty(false);
                        cat.MarkNew(false);
                        ((ObservableCollection<ResourceBase>)this.Children.SourceCollection).Add(cat);
                    }
                    dr.Close();
                    App.ResConnection.Close();
                    ((ObservableCollection<ResourceBase>)this.Children.SourceCollection).CollectionChanged += OnCollectionViewChanged;
                    this.Children.CurrentChanged += this.OnCurrentChanged;
                    // The view sorts by CategoryName ascending, matching the query order and
                    // keeping categories added later in place.
                    this.Children.SortDescriptions.Add(new SortDescription("CategoryName",
                        ListSortDirection.Ascending));
                    OnPropertyChanged("Children");
                }
            }
            catch (Exception e) {
                // Errors are passed to Util.ThrowProcError together with this method for context.
                Util.ThrowProcError(e, System.Reflection.MethodBase.GetCurrentMethod());
            }
            finally {
                // Closes the reader and the application-wide App.ResConnection when an exception
                // left them open, so the next user of the connection can open it again.
                if (dr != null && dr.IsClosed == false) dr.Close();
                if (App.ResConnection.State == System.Data.ConnectionState.Open) {
                    App.ResConnection.Close();
                }
            }
        }

        void OnCollectionViewChanged(object sender, NotifyCollectionChangedEventArgs e) {
            MarkChildChanged(true);
        }

        void OnCurrentChanged(object sender, EventArgs e) {
            CommandManager.InvalidateRequerySuggested();
        }
    }
}
