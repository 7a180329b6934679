/*
 * Fills this root node's children from the resource database with the categories that hold at
 * least one resource of the composition type. The type is set both at construction and after
 * deserialization, because LoadChildren filters on it. Once loading is done, changes to the child
 * list mark the node's children as changed, and a change of current item makes WPF requery command
 * availability.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data.OleDb;
using System.Runtime.Serialization;

namespace ValdeRix.ViewModels
{
    /// <summary>
    /// The root of the composite resources: its children are the categories that hold at least
    /// one of them.
    /// </summary>
    [Serializable]
    public class CompositeResources : ResourceBase
    {
        public CompositeResources(ResourceBase _parent, bool lazyLoadChildren)
            : base(_parent, lazyLoadChildren)
        {
            MyInitializeThis();
        }

        [OnDeserialized]
        private void OnDesserialized(StreamingContext context)
        {
            MyInitializeThis();
        }

        private void MyInitializeThis()
        {
            // LoadChildren filters resources by this value's integer, so it must be set first;
            // deserialization skips the constructor, hence the second call.
            Type = ResourceType.Composition;
        }

        protected override void LoadChildren()
        {
            try
            {
                using (new WpfHourGlass())
                {
                    ObservableCollection<ResourceBase> children = (ObservableCollection<ResourceBase>)Children.SourceCollection;
                    children.Clear();
                    App.ResConnection.Open();
                    // The inner join drops categories without a matching resource, and Distinct
                    // keeps each category once however many resources it has.
                    OleDbDataReader dr = Util.GetResDataReader("Select Distinct C.Id, C.Category From ResourceCategory As C Inner Join Resources As R ON (C.Id = R.CategoryId And R.Type = " + ((int)Type).ToString() + ")  Order by C.Category", null);
                    while (dr.Read())
                    {
                        Category cat = new Category(this, true);
                        cat.Id = dr.GetInt32(0);
                        cat.CategoryName = dr.GetString(1);
                        cat.Parent = this;
                        cat.MarkDirty(false);
                        cat.MarkNew(false);
                        children.Add(cat);
                    }
                    dr.Close();
                    App.ResConnection.Close();
                    // The handlers are attached only after the Clear and Adds above, so loading
                    // itself does not call MarkChildChanged.
                    children.CollectionChanged += OnCollectionViewChanged;
                    Children.CurrentChanged += OnCurrentChanged;
                    Children.SortDescriptions.Add(new SortDescription("CategoryName", ListSortDirection.Ascending));
                    OnPropertyChanged("Children");
                }
            }
            catch (Exception err)
            {
                Util.ThrowProcError(err, System.Reflection.MethodBase.GetCurrentMethod());
            }
            finally
            {
                // This closes the connection when an exception left it open, for example if
                // reading failed partway through the loop.
                if (App.ResConnection.State == System.Data.ConnectionState.Open)
                    App.ResConnection.Close();
            }
        }

        private void OnCollectionViewChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            MarkChildChanged(true);
        }

        private void OnCurrentChanged(object sender, EventArgs e)
        {
            System.Windows.Input.CommandManager.InvalidateRequerySuggested();
        }
    }
}
